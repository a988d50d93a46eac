/*
 * Routes edits from the apply UI to scene objects: skirting and trim visibility, wall heights,
 * materials, colours, variants, door styles, profiles and stair options. GetSelectedObjectSpecific
 * turns a GameObject (by default the selectedObj field) into the component an ApplyType acts on.
 * GetSelectedObjectMaterialSpecific and GetSelectedObjectID read the current state from that
 * component, and ApplyMaterial writes new state to it. GetMaterialReference maps an object to the
 * MaterialReference that owns its material. CopyMaterialReference, ApplyMaterialReference and
 * CopyMaterial build on that lookup. The methods share controller state: mApplyTo, building,
 * currentRoom, selectedObj and highlighter.
 */
using System.Collections.Generic;
using UnityEngine;
public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
	/// <summary>
	/// The scope comes from the mApplyTo field, not from a parameter. SINGLE changes only the given
	/// skirting, and ROOM walks that skirting's room. STOREY and BUILDING search child components,
	/// and data.type chooses between opening trims and wall-side skirting or cornice. Any other
	/// ApplyTo value changes nothing.
	/// </summary>
	public void EnableSkirting(ApplyData data, Skirting skirting, bool enable)
	{
		switch(mApplyTo)
		{
			case ApplyTo.SINGLE:
				skirting.EnableSkirting(enable);
				break;
			case ApplyTo.ROOM:
			{
				ArchRoom room = skirting.GetRoom();
				// A skirting with no room changes nothing in ROOM scope.
				if(room != null)
				{
					WallSide lastWallSide = null;
					Skirting s = null;
					// ForEachSkirting works like an iterator: it takes the previous result (null
					// to start) and lastWallSide by ref to keep its place. The loop stops when it
					// returns null. Only skirtings of the same type as the given one are visited.
					while((s = room.ForEachSkirting(s, skirting.type, ref lastWallSide)) != null)
					{
						s.EnableSkirting(enable);
					}
				}
				break;
			}
			case ApplyTo.STOREY:
			{
				if(data.IsArchitrave())
				{
					// Passing true to GetComponentsInChildren includes inactive objects, so hidden
					// openings are switched too.
					EmptyOpening[] openings = skirting.GetWallSide().GetStorey().GetComponentsInChildren<EmptyOpening>(true);
					// A door-arch type touches only door openings. Every other architrave type
					// touches only window openings.
					if(data.type == ApplyType.DOOR_ARCH)
					{
						for(int i = 0; i < openings.Length;i++)
						{
							EmptyOpening opening = openings[i];
							if(!opening.isDoorOpening)
								continue;
							opening.opening.EnableAllArchs(enable);
						}
					}
					else
					{
						for(int i = 0; i < openings.Length;i++)
						{
							EmptyOpening opening = openings[i];
							if(!opening.isWindowOpening)
								continue;
							// Within window openings, data.type picks which trim to toggle. Any
							// other type leaves the window unchanged.
							switch(data.type)
							{
								case ApplyType.WINDOW_ARCH:
									opening.opening.EnableAllArchs(enable);
									break;
								case ApplyType.SILL:
									opening.opening.EnableAllSills(enable);
									break;
								case ApplyType.APRON:
									opening.opening.EnableAllAprons(enable);
									break;
							}
						}
					}
				}
				else if(data.IsSkirtOrCornice())
				{
					// Any skirt-or-cornice type other than CORNICE toggles the skirting member.
					bool isCornice = data.type == ApplyType.CORNICE;
					WallSide skirtingSide = skirting.GetWallSide();
					// When the skirting has no wall side, the storey is found from its object's
					// GameObject instead.
					Storey storey = skirtingSide != null ? skirtingSide.GetStorey() : GetStorey(skirting.objectInfo.gameObject);
					WallSide[] wallSides = storey.GetComponentsInChildren<WallSide>(true);
					for(int i = 0; i < wallSides.Length; i++)
					{
						// Every wall side under the storey is toggled, not only those on the given
						// skirting's wall.
						Skirting s = (isCornice) ? wallSides[i].cornice : wallSides[i].skirting;
						s.EnableSkirting(enable);
					}
				}
				break;
			}
			case ApplyTo.BUILDING:
			{
				if(data.IsArchitrave())
				{
					// Same logic as STOREY, but it searches everything under the building field.
					EmptyOpening[] openings = building.GetComponentsInChildren<EmptyOpening>(true);
					if(data.type == ApplyType.DOOR_ARCH)
					{
						for(int i = 0; i < openings.Length;i++)
						{
							EmptyOpening opening = openings[i];
							if(!opening.isDoorOpening)
								continue;
							opening.opening.EnableAllArchs(enable);
						}
					}
					else
					{
						for(int i = 0; i < openings.Length;i++)
						{
							EmptyOpening opening = openings[i];
							if(!opening.isWindowOpening)
								continue;
							Opening op = opening.opening;
							switch(data.type)
							{
								case ApplyType.WINDOW_ARCH:
									op.EnableAllArchs(enable);
									break;
								case ApplyType.SILL:
									op.EnableAllSills(enable);
									break;
								case ApplyType.APRON:
									op.EnableAllAprons(enable);
									break;
							}
						}
					}
				}
				else if(data.IsSkirtOrCornice())
				{
					// Every wall side in the building gets its cornice or skirting toggled.
					WallSide[] wallSides = building.GetComponentsInChildren<WallSide>(true);
					bool isCornice = data.type == ApplyType.CORNICE;
					for(int i = 0; i < wallSides.Length; i++)
					{
						Skirting s = (isCornice) ? wallSides[i].cornice : wallSides[i].skirting;
						s.EnableSkirting(enable);
					}
				}
				break;
			}
		}
	}
	/// <summary>
	/// Sets the internal height on every object FindSimilarGameobject returns for the scope,
	/// searched from the selected wall. A result may carry a WallSide, whose owning wall is
	/// changed, or a Wall directly.
	/// </summary>
	public void ApplyToWallHeight(ApplyTo applyTo, Wall selectedWall, float height)
	{
		FindSimilarGameobject find = new FindSimilarGameobject();
		if(applyTo == ApplyTo.SINGLE)
		{
			// For SINGLE, the controller's own scope is set back to SINGLE and prevApplyTo is
			// cleared before applying.
			SetApplyTo(ApplyTo.SINGLE);
			prevApplyTo = ApplyTo.UNDEFINED;
		}
		foreach(GameObject obj in find.Find(applyTo, selectedWall.gameObject))
		{
			WallSide wSide = obj.GetComponent<WallSide>();
			if(wSide != null)
			{
				// Both sides of one wall lead to the same Wall, so such a wall is set twice with
				// the same height.
				wSide.wall.SetInternalHeight(height);
			}
			else
			{
				Wall wall = obj.GetComponent<Wall>();
				wall.SetInternalHeight(height);
			}
		}
	}
	/// <summary>
	/// Searches by scope alone, without the selected wall. Every result is expected to carry a Wall
	/// component.
	/// </summary>
	public void ApplyToStartHeight(ApplyTo applyTo, Wall selectedWall, float height)
	{
		FindSimilarGameobject find = new FindSimilarGameobject();
		foreach(GameObject obj in find.Find(applyTo))
		{
			Wall wSide = obj.GetComponent<Wall>();
			wSide.SetStartHeight(height);
		}
	}
	/// <summary>
	/// End-height counterpart of ApplyToStartHeight, with the same search and the same expectation
	/// that each result has a Wall.
	/// </summary>
	public void ApplyToEndHeight(ApplyTo applyTo, Wall selectedWall, float height)
	{
		FindSimilarGameobject find = new FindSimilarGameobject();
		foreach(GameObject obj in find.Find(applyTo))
		{
			Wall wSide = obj.GetComponent<Wall>();
			wSide.SetEndHeight(height);
		}
	}
	/// <summary>
	/// Forwards data.type to the ApplyType overload.
	/// </summary>
	public object GetSelectedObjectSpecific(ApplyData data, GameObject obj = null)
	{
		return this.GetSelectedObjectSpecific(data.type, obj);
	}
	/// <summary>
	/// Checks run in a fixed order: door, variant (ObjectInfo), skirting-related, kitchen bench,
	/// stairs. The first match wins, and the GameObject itself is returned when none matches. For
	/// example, a type with both DOOR and VARIANT on an object holding a Door returns the Door, and
	/// ObjectInfo is never read.
	/// </summary>
	public object GetSelectedObjectSpecific(ApplyType applyType, GameObject obj = null)
	{
		if(obj == null)
			obj = selectedObj;
		if(obj == null)
			return null;
		if(ApplyData.ApplyTypeHas(applyType, ApplyType.DOOR))
		{
			Door door = obj.GetComponent<Door>();
			if(door != null)
				return door;
		}
		if(ApplyData.ApplyTypeHas(applyType, ApplyType.VARIANT))
		{
			ObjectInfo info = obj.GetComponent<ObjectInfo>();
			if(info != null)
				return info;
		}
		if(ApplyData.IsSkirtingObjRelated(applyType))
		{
			// A clicked skirting mesh resolves straight to its Skirting.
			SkirtingObj sObj = obj.GetComponent<SkirtingObj>();
			if(sObj != null)
				return sObj.skirting;
			// A clicked wall side returns its cornice or skirting, depending on the flags. Cornice
			// is checked first.
			if(ApplyData.ApplyTypeHas(applyType, ApplyType.CORNICE))
			{
				WallSide wSide = obj.GetComponent<WallSide>();
				if(wSide != null)
					return wSide.cornice;
			}
			if(ApplyData.ApplyTypeHas(applyType, ApplyType.SKIRTING))
			{
				WallSide wSide = obj.GetComponent<WallSide>();
				if(wSide != null)
					return wSide.skirting;
			}
			// Doors and windows resolve through their Opening to the skirting for the current
			// room.
			Opening opening = null;
			Door door = obj.GetComponent<Door>();
			if(door != null)
				opening = door.opening;
			else
			{
				Window w = obj.GetComponent<Window>();
				if(w != null)
					opening = w.opening;
			}
			if(opening != null)
			{
				// The type is passed after Utils.ClearBits with 1, and the room is the currentRoom
				// field. The result therefore depends on which room is current.
				return opening.GetSkirtingOfRoom((ApplyType)Utils.ClearBits((int)applyType, 1), currentRoom);
			}
		}
		if(ApplyData.IsKitchenBenchRelated(applyType))
		{
			// Benches and stairs are found through helpers that take the object, so a child part
			// can resolve to its owner.
			KitchenBench bench = GetKitchenBench(obj);
			if(bench != null)
				return bench;
		}
		if(ApplyData.IsStairRelated(applyType))
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null)
				return stairs;
		}
		return obj;
	}
	public Material GetSelectedObjectMaterialSpecific(ApplyData data, object specificObj = null)
	{
		return this.GetSelectedObjectMaterialSpecific(data.type, specificObj);
	}
	/// <summary>
	/// Reads the current material of the resolved target. Pass specificObj to skip resolving again
	/// from selectedObj. Each cast relies on GetSelectedObjectSpecific having returned the matching
	/// type for the same apply type.
	/// </summary>
	public Material GetSelectedObjectMaterialSpecific(ApplyType applyType, object specificObj = null)
	{
		if(specificObj == null)
			specificObj = this.GetSelectedObjectSpecific(applyType);
		if(specificObj == null)
			return null;
		if(ApplyData.ApplyTypeHas(applyType, ApplyType.DOOR))
		{
			Door d = specificObj as Door;
			return d.GetMaterial();
		}
		if(ApplyData.IsSkirtingObjRelated(applyType))
		{
			Skirting s = specificObj as Skirting;
			return s.GetMaterial();
		}
		if(ApplyData.ApplyTypeHas(applyType, ApplyType.BENCH_TOP))
		{
			KitchenBench bench = specificObj as KitchenBench;
			// A bench type whose target is not a KitchenBench yields null rather than falling
			// through.
			if(bench == null)
				return null;
			// Bench top and front map to the Top and Side material slots.
			return bench.GetMaterialRef(KitchenBench.MaterialIndex.Top).GetMaterial();
		}
		else if(ApplyData.ApplyTypeHas(applyType, ApplyType.BENCH_FRONT))
		{
			KitchenBench bench = specificObj as KitchenBench;
			if(bench == null)
				return null;
			return bench.GetMaterialRef(KitchenBench.MaterialIndex.Side).GetMaterial();
		}
		else if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_STEP))
		{
			Stairs bench = specificObj as Stairs;
			if(bench == null)
				return null;
			// Stair step, riser and support map to their own material slots.
			return bench.GetMaterialRef(Stairs.MaterialIndex.Step).GetMaterial();
		}
		else if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_RISER))
		{
			Stairs bench = specificObj as Stairs;
			if(bench == null)
				return null;
			return bench.GetMaterialRef(Stairs.MaterialIndex.Riser).GetMaterial();
		}
		else if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_SUPPORT))
		{
			Stairs bench = specificObj as Stairs;
			if(bench == null)
				return null;
			return bench.GetMaterialRef(Stairs.MaterialIndex.Support).GetMaterial();
		}
		// In the fallback, only a GameObject target has its material read directly. Any other
		// object returns null.
		GameObject obj = specificObj as GameObject;
		if(obj == null)
			return null;
		// A Floor-tagged room object is redirected to the room's floorObj, so the floor mesh's
		// material is read instead of the root's.
		if(obj.CompareTag("Floor"))
		{
			ArchRoom archRoom = obj.GetComponent<ArchRoom>();
			if(archRoom != null)
				obj = archRoom.floorObj;
		}
		return Utils.GetObjectMaterial(obj);
	}
	/// <summary>
	/// Builds a string that names the current choice for the apply type. It is null when there is
	/// no target or the type has no identifier.
	/// </summary>
	public string GetSelectedObjectID(ApplyData data, object specificObj = null)
	{
		if(specificObj == null)
			specificObj = this.GetSelectedObjectSpecific(data);
		if(specificObj == null)
			return null;

		// Material types are checked first, so they take precedence over the later checks. The "
		// (Instance)" suffix Unity adds to instanced materials is stripped; for example, "Oak
		// (Instance)" becomes "Oak".
		if(data.IsMaterialRelated())
		{
			Material mat = GetSelectedObjectMaterialSpecific(data, specificObj);
			return mat != null ? mat.name.Replace(" (Instance)", "") : null;
		}
		// Variant types give the current variant number as text.
		if(data.HasAny(ApplyType.VARIANT))
			return (specificObj as ObjectInfo).currentVariant.ToString();

		if(data.HasAny(ApplyType.DOOR))
			return (specificObj as Door).geomPrefabPath;
		if(data.IsSkirtingObjRelated())
			return (specificObj as Skirting).profileAssetPath;

		if(data.HasAny(ApplyType.BENCH_TOP))
		{
			KitchenBench bench = specificObj as KitchenBench;
			if(bench == null)
				return null;
			return bench.edgeShape.profileAssetPath;
		}
		else if(data.HasAny(ApplyType.BENCH_FRONT))
		{
			// Bench front has no identifier of its own.
			return null;
		}
		else if(data.HasAny(ApplyType.STAIR_SUPPORT_TYPE))
		{
			return (specificObj as Stairs).supportType.ToString();
		}
		else if(data.HasAny(ApplyType.STAIR_BENEATH_TYPE))
		{
			return (specificObj as Stairs).underType.ToString();
		}
		else if(data.HasAny(ApplyType.STAIR_RISER_PRESENCE))
		{
			// bool.ToString gives "True" or "False".
			return (specificObj as Stairs).hasRisers.ToString();
		}
		else if(data.HasAny(ApplyType.STAIR_REVERSE))
		{
			// Reversal holds no state, so a fixed string is returned.
			return "Reverse";
		}
		else if(data.HasAny(ApplyType.STAIR_WINDER_STYLE))
		{
			return (specificObj as Stairs).curve.modifier.ToString();
		}
		return null;
	}

	/// <summary>
	/// Maps an object to the child that holds the material slot named by the apply type. It tries
	/// stairs, benches, columns and beams in that order and returns anything else unchanged. Stairs
	/// default to Step and benches to Top when the type names none of their parts. Columns and
	/// beams always use Main.
	/// </summary>
	public static GameObject GetMaterialObject(GameObject obj, ApplyType applyType)
	{
		Stairs stairs = GetStairs(obj);
		if(stairs != null)
		{
			Stairs.MaterialIndex matIndex = Stairs.MaterialIndex.Step;
			if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_STEP))
				matIndex = Stairs.MaterialIndex.Step;
			else if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_RISER))
				matIndex = Stairs.MaterialIndex.Riser;
			else if(ApplyData.ApplyTypeHas(applyType, ApplyType.STAIR_SUPPORT))
				matIndex = Stairs.MaterialIndex.Support;
			return stairs.GetObject(matIndex);
		}

		KitchenBench bench = GetKitchenBench(obj);
		if(bench != null)
		{
			KitchenBench.MaterialIndex matIndex = KitchenBench.MaterialIndex.Top;
			if(ApplyData.ApplyTypeHas(applyType, ApplyType.BENCH_TOP))
				matIndex = KitchenBench.MaterialIndex.Top;
			else if(ApplyData.ApplyTypeHas(applyType, ApplyType.BENCH_FRONT))
				matIndex = KitchenBench.MaterialIndex.Side;
			return bench.GetObject(matIndex);
		}
		
		Column column = GetColumn(obj);
		if(column != null)
		{
			Column.MaterialIndex matIndex = Column.MaterialIndex.Main;
			return column.GetObject(matIndex);
		}
		
		Beam beam = GetBeam(obj);
		if(beam != null)
		{
			Beam.MaterialIndex matIndex = Beam.MaterialIndex.Main;
			return beam.GetObject(matIndex);
		}

		return obj;
	}
	
	
	/// <summary>
	/// Tags are tried first. Other tags, or a fall-through from the switch, then try stairs, bench,
	/// column, beam and finally SkirtingObj. The result is null when nothing matches.
	/// </summary>
	public static MaterialReference GetMaterialReference(GameObject obj, ApplyType applyType = ApplyType.NONE)
	{
		if(obj == null)
			return null;
		switch(obj.tag)
		{
			case "WallSide":
				WallSide wallSide = obj.GetComponent<WallSide>();
				if(wallSide == null)
					return null;
				WallVec wallVec = wallSide.GetWallVec();
				if(wallVec == null)
					return null;
				// A non-cap side uses the shared WallSide slot. A cap uses StartCap when it is the
				// prevInRoom of the vec's wall side, and EndCap otherwise.
				if(!wallSide.isCap)
				{
					return wallVec.GetMaterialRef(WallVec.MaterialIndex.WallSide);
				}
				else if(wallVec.wallSide != null)
				{
					if(wallSide == wallVec.wallSide.prevInRoom)
					{
						return wallVec.GetMaterialRef(WallVec.MaterialIndex.StartCap);
					}
					else
					{
						return wallVec.GetMaterialRef(WallVec.MaterialIndex.EndCap);
					}
				}
				// A cap whose WallVec has no wallSide leaves the switch and goes on to the
				// component checks below.
				break;
			case "Wall":
				Wall wall = obj.GetComponent<Wall>();
				if(wall == null)
					return null;
				return wall.GetMaterialRef(Wall.MaterialIndex.WallTop);
			case "WallPart":
				// Wall parts are expected under a Wall. Only its floorStrips and ceilingStrips
				// objects have a slot; any other part gives null.
				Wall parWall = obj.transform.parent.GetComponent<Wall>();
				if(parWall == null)
					return null;
				if(obj == parWall.floorStrips)
					return parWall.GetMaterialRef(Wall.MaterialIndex.FloorStrip);
				else if(obj == parWall.ceilingStrips)
					return parWall.GetMaterialRef(Wall.MaterialIndex.CeilingStrip);
				return null;
			case "FloorMesh":
			case "Ceiling":
			case "Floor":
				// The room may sit on the parent (a mesh child) or on the object itself. FloorMesh
				// and Floor use the Floor slot, and Ceiling uses the Ceiling slot.
				ArchRoom room = obj.transform.parent.GetComponent<ArchRoom>();
				if(room == null)
					room = obj.transform.GetComponent<ArchRoom>();
				if(room == null)
					return null;
				ArchRoom.MaterialIndex roomMatIndex;
				if(obj.tag == "FloorMesh" || obj.tag == "Floor")
					roomMatIndex = ArchRoom.MaterialIndex.Floor;
				else
					roomMatIndex = ArchRoom.MaterialIndex.Ceiling;
				return room.GetMaterialRef(roomMatIndex);
			case "Door":
				// A door part is first mapped to its main object, and then the opening's Panel
				// slot is used.
				obj = GetMainObject(obj);
				Door door = obj.GetComponent<Door>();
				if(door == null || door.opening == null)
					return null;
				return door.opening.GetMaterialRef(Opening.MaterialIndex.Panel);
			case "WallRim":
				EmptyOpening wallRim = obj.transform.parent.GetComponent<EmptyOpening>();
				if(wallRim == null || wallRim.opening == null)
					return null;
				return wallRim.opening.GetMaterialRef(Opening.MaterialIndex.WallRim);
		}
		
		Stairs stairs = GetStairs(obj);
		if(stairs != null)
		{
			// The object is swapped for the slot child so that GetMaterialIndex sees the part
			// named by applyType.
			obj = GetMaterialObject(obj, applyType);
			return stairs.GetMaterialRef(stairs.GetMaterialIndex(obj));
		}
		
		KitchenBench bench = GetKitchenBench(obj);
		if(bench != null)
		{
			obj = GetMaterialObject(obj, applyType);
			return bench.GetMaterialRef(bench.GetMaterialIndex(obj));
		}
		
		Column column = GetColumn(obj);
		if(column != null)
		{
			obj = GetMaterialObject(obj, applyType);
			return column.GetMaterialRef(column.GetMaterialIndex(obj));
		}
		
		Beam beam = GetBeam(obj);
		if(beam != null)
		{
			obj = GetMaterialObject(obj, applyType);
			return beam.GetMaterialRef(beam.GetMaterialIndex(obj));
		}

		SkirtingObj sObj = obj.GetComponent<SkirtingObj>();
		if(sObj != null && sObj.skirting != null)
		{
			return sObj.skirting.GetMaterialRef();
		}

		return null;
	}

	/// <summary>
	/// Returns a separate MaterialReference instance filled by Set from the found one, or null when
	/// none is found.
	/// </summary>
	public static MaterialReference CopyMaterialReference(GameObject obj, ApplyType applyType = ApplyType.NONE)
	{
		MaterialReference matRef = GetMaterialReference(obj, applyType);
		if(matRef == null)
			return null;
		
		MaterialReference copy = new MaterialReference();
		copy.Set(matRef);
		return copy;
	}
	
	/// <summary>
	/// The apply type comes from the current view handler when it is a
	/// SelectElementApplyToViewHandler: mcApplyType, or sc1ApplyType when that is NONE. Otherwise
	/// it is NONE. The colour is set on a copied reference, then routed through ApplyMaterial with
	/// useLatestColor set.
	/// </summary>
	public void ChangeColorOfSelectedObject(Color color)
	{
		Debug.Log("ChangeSelectedObjMaterialRefColor called");

		GameObject obj = this.selectedObj;
		if(obj == null)
			return;
		SelectElementApplyToViewHandler vHand = SelectionMenuManager.Instance.currentViewHandler as SelectElementApplyToViewHandler;
		ApplyType applyType = ApplyType.NONE;
		if(vHand != null)
		{
			applyType = vHand.mcApplyType;
			if(applyType == ApplyType.NONE)
				applyType = vHand.sc1ApplyType;
		}

		// A long undo action starts only when closing is not already being delayed.
		if(!UndoAction.delayClosingUndo)
			UndoAction.StartLongAction();

		MaterialReference matRef = CopyMaterialReference(obj, applyType);
		// With no reference, the method returns after the long action has been started.
		if(matRef == null)
			return;

		matRef.color = color;
		matRef.UpdateReference();

		ApplyData data = new ApplyData(matRef.GetMaterial(), applyType);
		latestColorSelected = color;
		data.useLatestColor = true;
		this.ApplyMaterial(data, obj);

		// Skirting meshes have their highlight removed after the change.
		SkirtingObj sObj = obj.GetComponent<SkirtingObj>();
		if(sObj != null)
			highlighter.RemoveHighlight(obj);
	}
	
	/// <summary>
	/// When no reference is passed, the object's own is looked up with NONE, whatever applyType is.
	/// Skirting meshes write to their Skirting. Door-tagged objects write to their main Door.
	/// Anything else applies to the slot child chosen by applyType.
	/// </summary>
	public static void ApplyMaterialReference(GameObject obj, MaterialReference matRef = null, ApplyType applyType = ApplyType.NONE)
	{
		if(matRef == null)
			matRef = GetMaterialReference(obj, ApplyType.NONE);
		if(matRef != null)
		{
			SkirtingObj sObj = obj.GetComponent<SkirtingObj>();
			if(sObj != null && sObj.skirting != null)
			{
				sObj.skirting.SetMaterial(matRef);
				return;
			}
			
			if(obj.CompareTag("Door"))
			{
				obj = GetMainObject(obj);
				Door door = obj.GetComponent<Door>();
				if(door != null)
					door.ApplyMaterial(matRef);
			}
			else
			{
				obj = GetMaterialObject(obj, applyType);
				matRef.ApplyMaterial(obj);
			}
		}
	}	

	/// <summary>
	/// A reference-level copy is preferred when both objects have references; a skirting target
	/// takes it through SetMaterial. Otherwise shader properties are copied between the objects'
	/// materials. That copy is skipped when both are the same Material instance.
	/// </summary>
	public static void CopyMaterial(GameObject fromObj, GameObject toObj)
	{
		MaterialReference fromMatRef = GetMaterialReference(fromObj);
		MaterialReference toMatRef = GetMaterialReference(toObj);
		if(fromMatRef != null && toMatRef != null)
		{
			SkirtingObj sObj = toObj.GetComponent<SkirtingObj>();
			if(sObj != null && sObj.skirting != null)
			{
				sObj.skirting.SetMaterial(fromMatRef);
				return;
			}
			toMatRef.Set(fromMatRef, toObj);
			return;
		}
		
		Material fromMaterial = Utils.GetObjectMaterial(fromObj);
		Material toMaterial = Utils.GetObjectMaterial(toObj);
		if(fromMaterial != null && toMaterial != null && toMaterial != fromMaterial)
			toMaterial.CopyPropertiesFromMaterial(fromMaterial);
	}

	/// <summary>
	/// Copies onto each list entry in order. An empty list does nothing.
	/// </summary>
	public static void CopyMaterials(GameObject fromObj, List<GameObject> toObjects)
	{
		for(int i = 0; i < toObjects.Count; i++)
		{
			CameraController.CopyMaterial(fromObj, toObjects[i]);
		}
	}
	
	/// <summary>
	/// Removes the highlight, then branches on data.type to change the door style, material,
	/// variant, bench top profile, stair options or skirting profile. undoable decides whether an
	/// undo entry is recorded before the change. A branch whose target lacks the expected component
	/// does nothing.
	/// </summary>
	public void ApplyMaterial(GameObject obj, Material objMaterial, ApplyData data, bool undoable = false)
	{
		if(obj == null || data == null)
			return;
		highlighter.RemoveHighlight(obj);

		UndoType undoType = UndoType.Unknown;
		if(data.type == ApplyType.STAIR_STEP
		|| data.type == ApplyType.STAIR_RISER
		|| data.type == ApplyType.STAIR_SUPPORT
		|| data.type == ApplyType.BENCH_FRONT)
		{
			// This ORs MATERIAL into the caller's data, so the type is still changed after the
			// call. For example, STAIR_RISER becomes STAIR_RISER|MATERIAL and takes the material
			// branch, where HasAny still finds STAIR_RISER.
			data.type |= ApplyType.MATERIAL;
		}

		if(data.type == ApplyType.DOOR)
		{
			Door door = obj.GetComponent<Door>();
			if(data.resourcePath != null && door != null)
			{
				// An undo entry is added only when the new style path differs from the current
				// one.
				if(undoable && !door.IsSameGeomPrefabPath(data.resourcePath))
					UndoAction.Add(UndoType.DoorStyle, door.gameObject);
				door.ChangeDoorStyle(data.resourcePath);
				return;
			}
		}
		else if(data.HasAny(ApplyType.MATERIAL))
		{
			// data.material wins. Otherwise the material is loaded from Resources at resourcePath
			// and passed through Utils.GetSafeMaterial.
			Material sharedMaterial = data.material ?? Utils.GetSafeMaterial(Resources.Load<Material>(data.resourcePath));
			if(sharedMaterial == null)
			{
				Debug.Log("Apply Material Failed. No Material on ApplyData");
				return;
			}

			// The target is resolved from obj, not from the current selection.
			object specificObj = this.GetSelectedObjectSpecific(data, obj);
			KitchenBench bench = specificObj as KitchenBench;
			if(bench != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeMaterial, obj);
				// The shared material is mapped to a MaterialVariant. A BENCH_TOP flag sets the
				// top, and anything else sets the side.
				MaterialVariant mat = BasicMaterial.Find(sharedMaterial);
				if(data.HasAny(ApplyType.BENCH_TOP))
					bench.SetTopMaterial(mat);
				else
					bench.SetSideMaterial(mat);
				return;
			}

			Stairs stairs = specificObj as Stairs;
			// Unlike the bench branch, this does not return. Execution continues to the
			// material-reference path below, which can record another undo entry.
			if(stairs != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeMaterial, obj);
				MaterialVariant mat = BasicMaterial.Find(sharedMaterial);
				if(data.HasAny(ApplyType.STAIR_STEP))
					stairs.SetStepMaterial(mat);
				else if(data.HasAny(ApplyType.STAIR_RISER))
					stairs.SetRiserMaterial(mat);
				else
					stairs.SetSupportMaterial(mat);
			}

			// General path: the geometry object's reference is set and reapplied. For skirting,
			// undo is recorded on the skirting's owner object.
			GameObject geomObj = GetGeometryObject(obj);
			MaterialReference matRef = GetMaterialReference(geomObj, data.type);
			if(matRef != null)
			{
				if(undoable)
				{
					GameObject uObj = obj;
					Skirting skirt = specificObj as Skirting;
					if(skirt != null)
						uObj = skirt.GetOwnerGameObject();
					UndoAction.Add(UndoType.ChangeMaterial, uObj);
				}
				MaterialVariant mat = BasicMaterial.Find(sharedMaterial);
				matRef.Set(mat);
				ApplyMaterialReference(geomObj, matRef, data.type);
				return;
			}
			else
			{
				// A door with no reference takes the material directly.
				Door door = specificObj as Door;
				if(door != null)
				{
					if(undoable)
						UndoAction.Add(UndoType.ChangeMaterial, obj);
					door.SetMaterial(sharedMaterial);
					return;
				}
			}
			// Last resort: the shared material's properties are copied into the current material,
			// which is renamed to match. This is skipped when CompareMaterialProperties reports
			// them equal.
			if(objMaterial == null)
			{
				objMaterial = this.GetSelectedObjectMaterialSpecific(data, specificObj);
			}
			if(objMaterial != null && !Utils.CompareMaterialProperties(objMaterial, sharedMaterial, false, true))
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeMaterial, obj);
				objMaterial.CopyPropertiesFromMaterial(sharedMaterial);
				objMaterial.name = sharedMaterial.name;
				return;
			}
		}
		else if(data.type == ApplyType.VARIANT)
		{
			// A negative intValue selects nothing. A variant equal to the current one is not
			// reapplied.
			if(data.intValue < 0)
				return;
			ObjectInfo objInfo = obj.GetComponent<ObjectInfo>();
			if(objInfo != null)
			{
				if(objInfo.currentVariant != data.intValue)
					objInfo.ApplyVariant(data.intValue, undoable);
				return;
			}
		}
		else if(data.type == ApplyType.BENCH_TOP)
		{
			KitchenBench bench = GetKitchenBench(obj);
			if(bench != null)
			{
				// The undo type goes to SetProfile instead of being added here. A geometry update
				// is then requested.
				if(undoable)
					undoType = UndoType.BenchTopShape;
				bench.edgeShape.SetProfile(data.resourcePath, ReadIFC.self.profileScale, undoType, obj);
				bench.RequestGeometryUpdate();
				return;
			}
		}
		else if(data.type == ApplyType.BENCH_FRONT)
		{
			// do nothing
		}
		else if(data.type == ApplyType.STAIR_SUPPORT_TYPE)
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeStairs, obj);
				// intValue is cast to the StairSupport enum.
				stairs.supportType = (StairSupport) data.intValue;
				return;
			}
		}
		else if(data.type == ApplyType.STAIR_BENEATH_TYPE)
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeStairs, obj);
				// intValue is cast to the UnderStairs enum.
				stairs.underType = (UnderStairs) data.intValue;
				return;
			}
		}
		else if(data.type == ApplyType.STAIR_RISER_PRESENCE)
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeStairs, obj);
				// Any non-zero intValue turns risers on.
				stairs.hasRisers = data.intValue != 0;
				return;
			}
		}
		else if(data.type == ApplyType.STAIR_REVERSE)
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null)
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeStairs, obj);
				stairs.Reverse();
				return;
			}
		}
		else if(data.type == ApplyType.STAIR_WINDER_STYLE)
		{
			Stairs stairs = GetStairs(obj);
			if(stairs != null && stairs.IsWinder())
			{
				if(undoable)
					UndoAction.Add(UndoType.ChangeStairs, obj);
				// Only winder stairs are changed. 0 selects the unmodified curve, and any other
				// value makes it cornered.
				if(data.intValue == 0)
				{
					stairs.SetCurveUnmodified();
				}
				else
				{
					stairs.SetCornered();
				}
				return;
			}
		}
		else
		{
			// Every remaining type is treated as a skirting profile change. A profile is set only
			// when the path differs. The object is highlighted again afterwards, even when it has
			// no skirting.
			Skirting skirt = null;
			SkirtingObj sObj = obj.GetComponent<SkirtingObj>();
			if(sObj != null)
				skirt = sObj.skirting;
			if(skirt != null && skirt.profileAssetPath != data.resourcePath)
			{
				GameObject undoObj = null;
				if(undoable)
				{
					undoType = UndoType.SkirtingShape;
					undoObj = skirt.GetOwnerGameObject();
				}
				skirt.SetProfile(data.resourcePath, -1f, undoType, undoObj);
			}
			highlighter.Highlight(obj, true);
		}
	}
}
