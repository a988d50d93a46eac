/*
 * Gathers the GameObjects an apply action should affect, starting from the chosen object and an
 * ApplyTo scope. Find empties the shared list and handles the given object or the camera's
 * selection. In multi-select mode it then handles every selected object, so all results merge into
 * one list without duplicates. ExtractDataAndFind classifies each object by its BaseObject
 * component into an ApplyType and narrows ROOM scope for rooms and ceilings. It then adds the
 * object alone, walks its room's contents or skirtings, or hands a parent, storey or the whole
 * building to RecursiveFind. The fields target and tag carry the current object from
 * ExtractDataAndFind to RecursiveFind, so RecursiveFind only works once they are set.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class FindSimilarGameobject
{
	/// <summary>
	/// Shared result list. It is cleared at the start of each Find and returned by reference, so a
	/// list from an earlier call is emptied and refilled by the next one. Every add is guarded by
	/// Contains, so entries stay unique.
	/// </summary>
	private List<GameObject> similarObjects = new List<GameObject>();
	/// <summary>
	/// Object currently being matched. ExtractDataAndFind sets it, and RecursiveFind reads it when
	/// comparing wall sides.
	/// </summary>
	GameObject target;
	/// <summary>
	/// Tag of target; RecursiveFind only considers objects carrying this tag.
	/// </summary>
	string tag;

	public List<GameObject> Find(ApplyTo applyTo, GameObject go = null)
	{
		similarObjects.Clear();
		CameraController _camCtrl = CameraController.self;
		// An explicit object takes precedence over the camera's current selection.
		GameObject selectedObj = (go != null) ? go : _camCtrl.selectedObj;
		ExtractDataAndFind(selectedObj, applyTo);

		// Each multi-selected object is processed into the same list. An object met twice, for
		// example the main selection also in selectedObjs, is kept once thanks to the Contains
		// guards.
		if (_camCtrl.multiSelectMode)
		{
			for (int i = 0; i < _camCtrl.selectedObjs.Count; i++)
				ExtractDataAndFind(_camCtrl.selectedObjs[i], applyTo);
		}

		return similarObjects;
	}
	void ExtractDataAndFind(GameObject obj, ApplyTo applyTo)
	{
		target = obj;
		if (target == null)
			return;

		// Captured here because RecursiveFind matches every visited node against it.
		tag = target.tag;
		/*************************
		Get info of the gameobject
		*************************/
		BaseObject component = target.GetComponent<BaseObject>();
		SkirtingObj skirtingObj = component as SkirtingObj;
        Wall wall = component as Wall;
        WallSide wallSide = component as WallSide;
        ArchRoom archRoom = component as ArchRoom;
		Door door = component as Door;
		Ceiling ceiling = component as Ceiling;
		ObjectInfo objInfo = component as ObjectInfo;
		// Kitchen benches and stairs are reached only through ObjectInfo, so both stay null for
		// any other component.
		KitchenBench kitchenBench = null;
		Stairs stairs = null;
		if (objInfo != null)
		{
			kitchenBench = objInfo.GetKitchenBench();
			stairs = objInfo.GetStairs();
		}

        // Default search root is the target's parent. The target must have a parent, because a
        // scene-root object makes this access throw.
        GameObject parent = target.transform.parent.gameObject;
        CameraController _camCtrl = CameraController.self;
        ApplyType applyType = ApplyType.NONE;

        // The first matching component decides, in this order: skirting (its type converted by the
        // camera controller), room, wall side, wall, door, ceiling, kitchen bench, stairs, then
        // any other ObjectInfo. Rooms, wall sides, ceilings and plain objects all get MATERIAL.
        if (skirtingObj != null) {
            applyType = _camCtrl.ConvertToApplyType(skirtingObj.skirting.type);
        } else if (archRoom != null) {
            applyType = ApplyType.MATERIAL;
        } else if (wallSide != null) {
            applyType = ApplyType.MATERIAL;
        } else if (wall != null) {
			applyType = ApplyType.WALL_HEIGHT;
		} else if (door != null) {
			// Doors search their whole storey instead of their parent.
			parent = _camCtrl.GetStoreyOfObj(target).gameObject;
			applyType = ApplyType.DOOR;
		} else if (ceiling != null) {
			applyType = ApplyType.MATERIAL;
		} else if (kitchenBench != null) {
			applyType = ApplyType.BENCH_TOP;
		} else if (stairs != null) {
			applyType = ApplyType.STAIR_STEP;
		} else if (objInfo != null) {
			applyType = ApplyType.MATERIAL;
		} else {
			// Objects with no recognised component are selected alone, whatever the scope.
			if (!similarObjects.Contains(target))
				similarObjects.Add(target);
			return;
		}

        // Convert type from Room to single
        if (archRoom != null || ceiling != null) {
			// A room or ceiling is itself the room, so ROOM scope reduces to selecting just that
			// object.
			if (applyTo == ApplyTo.ROOM) {
				applyTo = ApplyTo.SINGLE;
			}
		}

		/*********************************
		Apply color to the similar object
		********************************/
		if (applyTo == ApplyTo.SINGLE) {
			if (!similarObjects.Contains(target))
				similarObjects.Add(target);
		} else if (applyTo == ApplyTo.ROOM) {
			if (objInfo != null) {
				ArchRoom room = objInfo.GetRoom();
				ObjectInfo curObjInfo = null;
				// ForEachObject works as a cursor: passing null starts the walk, each call returns
				// the next object, and null ends it. Only objects that IsSameType reports as
				// matching the target are kept.
				while ((curObjInfo = room.ForEachObject(curObjInfo)) != null) {
					if (curObjInfo.IsSameType(target) && !similarObjects.Contains(curObjInfo.gameObject))
						similarObjects.Add(curObjInfo.gameObject);
				}
			} else if(skirtingObj != null && skirtingObj.skirting != null) {
				ArchRoom room =skirtingObj.skirting.GetRoom();
				if(room != null) {
					WallSide curWallSide = null;
					Skirting foundSkirting = null;
					// Same cursor pattern over the room's skirtings of the target's skirting type.
					// curWallSide is carried by reference between calls to track the current wall
					// side.
					while ((foundSkirting = room.ForEachSkirting(foundSkirting, skirtingObj.skirting.type, ref curWallSide)) != null) {
						if(!similarObjects.Contains(foundSkirting.skirtingObject))
							similarObjects.Add(foundSkirting.skirtingObject);
					};
				}
				// Returning here skips the skirting re-highlight at the end of the method.
				return;
			} else {
				//Select the whole wall instead of its wallside
				if (target.CompareTag("Wall")) {
					GameObject selected = CameraController.self.selectedObj;
					if (selected != null) {
						// When a Wall is matched for height while a WallSide is the camera's
						// selection, matching switches to that wall side and its tag.
						if (applyType == ApplyType.WALL_HEIGHT && selected.CompareTag("WallSide")) {
							target = selected;
							tag = selected.tag;
						}
					}
				}
				
				if (target.CompareTag("WallSide")) {
					// Wall sides are searched under the storey's wallSides container rather than
					// under the target's parent.
					parent = _camCtrl.GetStorey(target).wallSides.gameObject;
				}
				// The original obj is passed as the reference for the Swapped type check, even if
				// target was switched above.
				RecursiveFind(parent, applyType, obj);
			}
		} else if (applyTo == ApplyTo.STOREY) {
			Storey storey = _camCtrl.GetStorey(target);
			RecursiveFind(storey.gameObject, applyType, obj);
		} else if (applyTo == ApplyTo.BUILDING) {
			RecursiveFind(_camCtrl.building, applyType, obj);
		}

		// Update the skirting object in case the wallsides data has been updated
		if (skirtingObj != null) {
			skirtingObj.skirting.HighlightObjects(true);
		}
	}

	/// <summary>
	/// Depth-first search from obj. A node needs the same tag as target and must pass the rule for
	/// type. A matching node is added and its children are not searched, while any other node falls
	/// through to search its children.
	/// </summary>
	void RecursiveFind(GameObject obj, ApplyType type, GameObject selObj)
	{
		CameraController _camCtrl = CameraController.self;
		if (obj.CompareTag(tag))
		{
			if (type == ApplyType.APRON || type == ApplyType.CORNICE ||
				type == ApplyType.DOOR_ARCH || type == ApplyType.SILL ||
				type == ApplyType.SKIRTING || type == ApplyType.WINDOW_ARCH)
			{
				SkirtingObj skirtingObj = obj.GetComponent<SkirtingObj>();
				// Skirting-like types match only pieces whose own skirting type converts to the
				// same apply type, so a SILL search passes over SKIRTING pieces.
				if (skirtingObj != null && _camCtrl.ConvertToApplyType(skirtingObj.skirting.type) == type)
				{
					if (!similarObjects.Contains(obj))
						similarObjects.Add(obj);
					return;
				}
			}
			else if (type == ApplyType.BENCH_TOP || type == ApplyType.BENCH_FRONT)
			{
				// Any object the controller resolves to a kitchen bench matches; BENCH_TOP and
				// BENCH_FRONT are not told apart here.
				KitchenBench kitchenBench = CameraController.GetKitchenBench(obj);
				if (kitchenBench != null)
				{
					if (!similarObjects.Contains(obj))
						similarObjects.Add(obj);
					return;
				}
			}
			else if (ApplyData.IsStairRelated(type))
			{
				Stairs stairs = CameraController.GetStairs(obj);
				if (stairs != null)
				{
					if (!similarObjects.Contains(obj))
						similarObjects.Add(obj);
					return;
				}
			}
			else if (type == ApplyType.MATERIAL || type == ApplyType.DOOR || type == ApplyType.WALL_HEIGHT)
			{
				// At ROOM scope a door must belong to the camera's selected room. This reads the
				// controller's mApplyTo, not the scope passed to Find. At other scopes doors fall
				// to the last branch and are all added.
				if (tag.Equals("Door") && _camCtrl.mApplyTo == ApplyTo.ROOM)
				{
					Door door = obj.GetComponent<Door>();
					ArchRoom room = _camCtrl._selectedRoom;
					if (door != null && room != null && room.IsDoorInRoom(door))
					{
						if (!similarObjects.Contains(obj))
							similarObjects.Add(obj);
						return;
					}
				}
				else if (tag.Equals("WallSide"))
				{
					WallSide _wallSide = target.GetComponent<WallSide>();
					WallSide wallSide = obj.GetComponent<WallSide>();
					// Wall sides match when they face the same way (interior or exterior) as
					// target. At ROOM scope they must also belong to the same room.
					if (_wallSide != null && wallSide != null && _wallSide.IsInterior() == wallSide.IsInterior()
						&& (_camCtrl.mApplyTo != ApplyTo.ROOM || _wallSide.room == wallSide.room))
					{
                        if (!similarObjects.Contains(obj))
                            similarObjects.Add(obj);
						return;
					}
				}
				else
				{
					if (tag.Equals("Floor"))
					{
						ArchRoom archRoom = obj.GetComponent<ArchRoom>();
						// Floors count only when their ArchRoom exists and is interior.
						if (archRoom == null || archRoom.isInterior == false)
							return;
					}

					if (tag.Equals("Swapped"))
					{
						ObjectInfo objInfo = obj.GetComponent<ObjectInfo>();
						// Swapped objects must be the same type as the original selected object;
						// ones without ObjectInfo still match.
						if (objInfo != null && objInfo.IsSameType(selObj) == false)
							return;
					}

					if (!similarObjects.Contains(obj))
						similarObjects.Add(obj);
					return;
				}
			}

			if (target.CompareTag("Wall") && type == ApplyType.WALL_HEIGHT)
			{
				if (!similarObjects.Contains(obj))
					similarObjects.Add(obj);
				return;
			}
		}
		
		foreach (Transform child in obj.transform)
			RecursiveFind(child.gameObject, type, selObj);
	}
}
