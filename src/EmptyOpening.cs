/*
 * Scene component for a wall opening with no door or window in it, linked to an Opening model. It
 * places the opening in the wall and builds four box colliders around it. It maps apply operations
 * to per-part lock flags kept in lockMask. It is saved through ApexFormat: Write emits an object
 * header and then calls Opening.Write, and Read first gets or creates the GameObject (under the
 * current wall when flag 2048 is set) and then lets Opening.Read fill it.
 */
using System;

using UnityEngine;


public class EmptyOpening: BaseObject, ISelectionObject
{
	public GameObject wallRim;
	
	[NonSerialized]
	public Opening opening;
	
	public bool isDoorOpening;
	public bool isWindowOpening { get {return !isDoorOpening; } }
	
	/// <summary>
	/// Each flag is a separate bit, so any mix of locks fits in one mask. GetLockBit only ever
	/// returns MainMaterial, Style, a Side0 flag or None.
	/// </summary>
	[Flags] public enum LockMask
	{
		None = 0,
		MainMaterial = 1<<0,
		Style = 1<<1,
		ArchMaterialSide0 = 1<<2,
		ArchMaterialSide1 = 1<<3,
		ApronMaterialSide0 = 1<<4,
		ApronMaterialSide1 = 1<<5,
		SillMaterialSide0 = 1<<6,
		SillMaterialSide1 = 1<<7,
		ArchShapeSide0 = 1<<8,
		ArchShapeSide1 = 1<<9,
		ApronShapeSide0 = 1<<10,
		ApronShapeSide1 = 1<<11,
		SillShapeSide0 = 1<<12,
		SillShapeSide1 = 1<<13
	}
	public LockMask lockMask;

	/// <summary>
	/// Centres the door or window in the wall with zero offset, then rebuilds the colliders for the
	/// new geometry.
	/// </summary>
	public void UpdateTransform()
	{
		opening.PutWindowOrDoorInOpening(WallAlign.Centre, 0);
		CreateColliders();
	}

	public void CreateColliders()
	{
		// An opening that holds a door or window gets no colliders here.
		if (opening.door != null || opening.window != null)
			return;
			
		// Inform the camera controller of a new opening
		CameraController.self.InformNewOpening(opening);
		
		// Reuses the BoxColliders already on the object if there are any; otherwise it adds four.
		// The code below reads indexes 0 to 3.
		BoxCollider[] boxColliders = new BoxCollider[4];
		if (GetComponent<BoxCollider>() != null)
		{
			boxColliders = GetComponents<BoxCollider>();
		}
		else
		{
			for (int i = 0; i < 4; ++i)
			{
				boxColliders[i] = gameObject.AddComponent<BoxCollider>();
			}
		}
		// Thickness of each collider bar.
		float width = 0.2f;

		if (opening == null)
			return;

		opening.GetWorldEndPoints(out Vector3 lsPos, out Vector3 leftEndPos);
		float height = opening.top - opening.bottom;
		float length = (leftEndPos - lsPos).magnitude;
		float depth = opening.wall.thickness;
		// The centre and both endpoints are moved into this object's local space, because collider
		// centres are local to the transform.
		var centre = transform.InverseTransformPoint(opening.GetCenter());
		lsPos = transform.InverseTransformPoint(lsPos);
		leftEndPos = transform.InverseTransformPoint(leftEndPos);
		
		// Example: for a 2 m high, 1 m long opening, this bar is 0.2 x 2 x twice the wall depth,
		// centred at (0, 1, 0). The next bar is 0.2 x 2 x 0.2, centred at (1, 1, 0).
		var left = boxColliders[0];
		left.size = new Vector3(width, height, depth*2);
		left.center = new Vector3(0, height/2, 0);
		
		var right = boxColliders[1];
		right.size = new Vector3(width, height, width);
		right.center = new Vector3(length, height/2, 0);
		
		// The two horizontal bars span the full length and are centred at length/2. One sits at
		// the centre's y and the other at that y plus height.
		var top = boxColliders[2];
		top.size = new Vector3(length, width, depth*2);
		top.center = new Vector3(length/2, centre.y, 0);
		
		var bottom = boxColliders[3];
		bottom.size = new Vector3(length, width, width);
		bottom.center = new Vector3(length/2, centre.y + height, 0);
	}

	// Check if applyType is locked.  To do this we must first convert applyType into one of our own
	// lock flags, the main purpose of this is to check for arch, apron, sill, door or material lock
	//
	LockMask GetLockBit(BaseObject subObj, ApplyType applyType)
	{
		// skObj is non-null only when the sub-object is a SkirtingObj.
		var skObj = subObj as SkirtingObj;
		// Material, or material with door, locks the main material only for a non-skirting
		// sub-object. A skirting sub-object falls through to the per-profile checks below.
		if (applyType == ApplyType.MATERIAL || applyType == (ApplyType.MATERIAL|ApplyType.DOOR))
		{
			if (skObj == null) 
				return LockMask.MainMaterial;
			// Materials for arch, apron and/or sill are set individually below
		}

		if (applyType == ApplyType.DOOR)
			return LockMask.Style;

		if (applyType == ApplyType.WINDOW_ARCH || applyType == ApplyType.DOOR_ARCH)
			return LockMask.ArchShapeSide0;
			
		if (applyType == ApplyType.APRON)
			return LockMask.ApronShapeSide0;
			
		if (applyType == ApplyType.SILL)
			return LockMask.SillShapeSide0;
		
		// For a skirting sub-object whose applyType has the 1 bit, the profile type picks the
		// material flag. The 256 bit selects the apron flag whatever the profile type is.
		if (Utils.HasBit((int) applyType, 1) && skObj != null)
		{
			if (Utils.HasBit((int) applyType, 256) || skObj.skirting.type == ProfileType.APRON)
				return LockMask.ApronMaterialSide0;
			
			if (skObj.skirting.type == ProfileType.WINDOW_ARCH || skObj.skirting.type == ProfileType.DOOR_ARCH)
				return LockMask.ArchMaterialSide0;
			
			if (skObj.skirting.type == ProfileType.SILL)
				return LockMask.SillMaterialSide0;
		}
		
		return LockMask.None;
	}

	/// <summary>
	/// An operation that maps to None is never reported as locked.
	/// </summary>
	public override bool HasLockBit(BaseObject subObj, ApplyType applyType)
	{
		LockMask bit = GetLockBit(subObj, applyType);
		if (bit == LockMask.None)
			return false;
		return Utils.HasBit((int) lockMask, (int) bit);
	}

	/// <summary>
	/// Only the mapped flag is set. An operation that maps to None leaves the mask unchanged.
	/// </summary>
	public override void SetLockBit(BaseObject subObj, ApplyType applyType)
	{
		LockMask bit = GetLockBit(subObj, applyType);
		if (bit == LockMask.None)
			return;
		lockMask = (LockMask) Utils.SetBits((int) lockMask, (int) bit);
	}

	public GameObject selectionObjectGO {
		get {
			return this.gameObject;
		}
	}

	/// <summary>
	/// Flag 2048 is the default. With a null opening the error is logged and nothing is written.
	/// </summary>
	public void Write(ApexFormat io, short flags = 2048)
	{
		if (opening == null)
		{
			Utils.LogError("EmptyOpening.Write(): null opening");
			return;
		}
		io.WriteObjectHeader(Token.EmptyOpening, flags, gameObject);
		opening.Write(io);
	}
	
	/// <summary>
	/// With flag 2048 and a current wall, the GameObject from the header is replaced by a new
	/// prefab instance under io.wall, which takes the network id read from the header. Without a
	/// wall, the error is logged and the header's object is used.
	/// </summary>
	public static GameObject Read(ApexFormat io, short flags = 2048)
	{
		if (Utils.HasBit(flags, 2048) && io.wall == null)
			Utils.LogError("EmptyOpening.Read(): not called within a Token.CurrentWall group");
		
		string fileName;
		int netId;
		var go = io.ReadObjectHeader(flags, out fileName, out netId);

		if (Utils.HasBit(flags, 2048)
			&& io.wall != null)
		{
			var wallTf = io.wall.transform;
			go = Multiplayer.Instantiate(ReadIFC.self.emptyOpeningPrefab, fileName, wallTf, -1);
			Multiplayer.SetNetId(go, netId);
		}

		EmptyOpening o = null;
		if (go != null)
			o = go.GetComponent<EmptyOpening>();
		// With no EmptyOpening component, null is returned and the opening data is left unread.
		if (o == null)
			return null;
		
		Opening.Read(io, flags, o);
		return go;
	}
}
