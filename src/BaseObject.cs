/*
 * Gives scene objects a shared set of flag bits, a readable label and a way to find the object
 * that owns them. Every bit helper converts the flags to int, lets Utils do the work, and writes
 * the result back to baseFlags. The lock-bit methods are virtual hooks for subclasses. GetOwner
 * maps parts such as wall sides, skirting objects and ceilings to the object they belong to.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

[System.Serializable]
public class BaseObject : MonoBehaviour
{
	public BaseFlags baseFlags;

	/// <summary>
	/// Tests the runtime type against the subclasses in this fixed order and returns on the first
	/// match, prefixed with a short label. For example, a Ceiling yields "Ceiling " plus its room's
	/// description. Any other type falls back to the path of its game object.
	/// </summary>
	public string desc
	{
		get
		{
			var asRoom = this as ArchRoom;
			if (asRoom) { return "Room " + asRoom.description; }
			var asObj = this as ObjectInfo;
			if (asObj) { return "Object " + asObj.description; }
			var asOpening = this as EmptyOpening;
			if (asOpening) { return "Opening " + asOpening.opening.description; }
			var asWall = this as Wall;
			if (asWall) { return "Wall " + asWall.description; }
			var asWallSide = this as WallSide;
			if (asWallSide) { return "WallSide " + asWallSide.description; }
			var asCeiling = this as Ceiling;
			if (asCeiling) { return "Ceiling " + asCeiling.room.description; }
			var asSkirtingObj = this as SkirtingObj;
			if (asSkirtingObj) { return "Skirt " + asSkirtingObj.skirting.type + " " + asSkirtingObj.gameObject.GetObjectPath(); }
			var asKitchenBench = this as KitchenBench;
			if (asKitchenBench) { return "Bench " + asKitchenBench.GetObjectInfo().description; }
			var asStairs = this as Stairs;
			if (asStairs) { return "Stairs " + asStairs.GetObjectInfo().description; }
			var asColumn = this as Column;
			if (asColumn) { return "Column " + asColumn.GetObjectInfo().description; }
			var asBeam = this as Beam;
			if (asBeam) { return "Beam " + asBeam.GetObjectInfo().description; }
			return gameObject.GetObjectPath();
		}
	}

	public bool HasBit(BaseFlags bit) { return Utils.HasBit((int)baseFlags, (int)bit); }
	public bool HasAnyBit(BaseFlags bit) { return Utils.HasAnyBit((int)baseFlags, (int)bit); }
	public void ClearBit(BaseFlags bit) { baseFlags = (BaseFlags)Utils.ClearBits((int)baseFlags, (int)bit); }
	public void SetBit(BaseFlags bit) { baseFlags = (BaseFlags)Utils.SetBits((int)baseFlags, (int)bit); }
	public void SetBitTo(BaseFlags bit, bool on) { baseFlags = (BaseFlags)Utils.SetBitsTo((int)baseFlags, (int)bit, on); }

	/// <summary>
	/// The base class reports no locks and ignores requests to set them; subclasses override both.
	/// </summary>
	public virtual bool HasLockBit(BaseObject subObj, ApplyType applyType) { return false; }
	public virtual void SetLockBit(BaseObject subObj, ApplyType applyType) { }
	/// <summary>
	/// A wall side resolves to its wall and a ceiling to its room. A skirting object asks its
	/// skirting for the owner. Anything else owns itself.
	/// </summary>
	public BaseObject GetOwner()
	{
		var baseObj = this as WallSide;
		if (baseObj != null)
		{
			return baseObj.wall;
		}
		var asSkirtObj = this as SkirtingObj;
		if (asSkirtObj)
		{
			return asSkirtObj.skirting.GetOwner();
		}
		var asCeiling = this as Ceiling;
		if (asCeiling)
		{
			return asCeiling.room;
		}
		return this;
	}

}
