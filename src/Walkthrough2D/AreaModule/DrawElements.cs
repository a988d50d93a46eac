/*
 * Builds, refreshes and tears down the static 2D area view of the current storey. Generate
 * collects wall-top and opening outlines into Vectrosity discrete lines. It also adds mesh
 * colliders for walls, opening sides, floating bays, columns, stairs, room floors, ceilings and
 * unusable space, registering each in the structure's lookup tables and recording every copied
 * mesh in createdMesh. Update redraws the lines and resizes room labels while zooming, and Clean
 * destroys the lines, stair meshes and created meshes. Wall and opening lines live in the
 * structure; column lines live only in this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
	public class DrawElements : IGenerateWalkthrough2D, IUpdateWalkthrough2D, ICleanWalkthrough2D
	{
		AreaModuleStructure area;
		/// <summary>
		/// Reads and writes go through the structure so other steps can reach the lines; the getter
		/// returns null until Generate or Update has set area.
		/// </summary>
		VectorLine wallLines
		{
			get
			{
				if (area == null)
				{
					return null;
				}

				return area.wallLines;
			}
			set
			{
				area.wallLines = value;
			}
		}

		VectorLine columnLines;

		VectorLine openingLines
		{
			get
			{
				if (area == null)
				{
					return null;
				}

				return area.openingLines;
			}
			set
			{
				area.openingLines = value;
			}
		}

	    /// <summary>
	    /// The wallLines and openingLines properties read the area field last set by Generate or
	    /// Update, not the local variable declared here.
	    /// </summary>
	    void ICleanWalkthrough2D.Clean(W2DStructure structure)
		{
			var area = structure as AreaModuleStructure;
			if (area == null)
			{
				return;
			}

			// Clean wall lines
			var walls = wallLines;
			VectorLine.Destroy(ref walls);

			// Clean opening lines
			var openings = openingLines;
			VectorLine.Destroy(ref openings);

			// Clean column lines
			VectorLine.Destroy(ref columnLines);

			if (area.highlighter2D != null)
			{
				area.highlighter2D.Clean();
			}

			// Drops the per-opening side holder arrays that Generate creates.
			if(area.rawOpenings != null)
			{
				foreach (var o in area.rawOpenings)
				{
	                o.opening.sides = null;
	            }
	        }

			// Stair meshes cached by DrawStairMeshes are destroyed and their reference cleared so
			// nothing keeps pointing at a destroyed mesh.
			if(structure.stairs != null)
	        {
	            foreach (var stairs in structure.stairs)
	            {
	                if (stairs.cachedMesh != null)
	                {
	                    UnityEngine.Object.Destroy(stairs.cachedMesh);
						stairs.cachedMesh = null;
	                }
	            }
	        }

			if (area.createdMesh != null)
			{
				// Destroys every mesh recorded during generation, then empties the list.
				for (int i = area.createdMesh.Count - 1; i >= 0; i--)
	            {
					var m = area.createdMesh[i];
					UnityEngine.Object.Destroy(m);
	            }
				area.createdMesh.Clear();
			}
		}

	    /// <summary>
	    /// Runs in this order: wall lines and colliders, opening lines and colliders, the
	    /// highlighter plane, stairs, columns, rooms, and finally the legend flags. The two
	    /// collections are created first because every helper below adds to them.
	    /// </summary>
	    void IGenerateWalkthrough2D.Generate(W2DStructure structure)
		{
			area = structure as AreaModuleStructure;

			var joints = MainSystem.shared.currentStorey.joints;

			area.createdMesh = new List<Mesh>();
			area.raycastableMeshColliders = new Dictionary<Collider, AreaMesh>();

			VectorLine.SetCamera3D(structure.mainCamera);

			List<Vector3> wallPoints = new List<Vector3>();
			HashSet<Wall> allWalls = new HashSet<Wall>();
			foreach (WallJoint joint in joints)
			{
				WallVec wv = null;
				// Passing the previous WallVec returns the next one; starting from null and
				// stopping at null visits each wall at this joint.
				while ((wv = joint.ForEachWallVec(wv)) != null)
				{
					Wall wall = wv.wall;
					// Void walls get neither outline nor collider.
					if (!wall.isVoid)
					{
						WallSide rightSide = wall.GetSide(0);
	                    AddSidePoints(rightSide, ref wallPoints);

						WallSide leftSide = wall.GetSide(1);
						AddSidePoints(leftSide, ref wallPoints);
	                    allWalls.Add(wall);
					}

				}
			}

			// Create the wall lines
			Utils.BatchSetY(wallPoints, 3f);
	        // Discrete lines draw each consecutive pair of points as one segment, so all helpers
	        // add points in pairs; all points were raised to y = 3 just above.
	        wallLines = new VectorLine("WallLines", wallPoints, 1, LineType.Discrete);
			wallLines.color = Color.black;
			wallLines.Draw3D();
			structure.ParentToGlobalHolder(wallLines.rectTransform);

			#region Opening
			var listOfDoors = area.doors;
			var listOfWindows = area.windows;
			var listOfEmptyOpenings = area.openings;

	        #region REMOVE 2D VIEW

	        // we need to disable the representations,they'll be recreated at a later time
	        foreach (var doorRef in listOfDoors)
	        {
				if (doorRef.openingView2D != null)
					doorRef.openingView2D.active = false;
	        }

	        foreach (var windowRef in listOfWindows)
	        {
	            var opening = windowRef.opening;
	            // Bay windows stay visible; a bay without a floor gets its own floating-bay
	            // collider below.
	            if (!opening.isBay)
	                windowRef.GetGameObject().SetActive(false);
	        }

	        foreach (var emptyOpening in listOfEmptyOpenings)
	        {
	            emptyOpening.GetGameObject().SetActive(false);
	        }


	        #endregion

			List<Vector3> openingPts = new List<Vector3>();

	        var listOfRawOpeningRefs = area.rawOpenings;
			foreach(RawOpening o in listOfRawOpeningRefs)
			{
				var opening = o.opening;

				// A fresh two-element holder array is made on every generation; Clean sets it back
				// to null.
				opening.sides = new GameObject[2];
				
				// Generate the 1st opening side
				OpeningSide.UpdateSides(opening);
	            // oSides is read only after OpeningSide.UpdateSides has run on this opening.
	            GenerateOpeningSidePoints(opening.oSides[0], ref openingPts);
				opening.sides[0] = new GameObject();
				structure.ParentToGlobalHolder(opening.sides[0]);

	            // Generate the 2nd opening side
	            GenerateOpeningSidePoints(opening.oSides[1], ref openingPts);
	            opening.sides[1] = new GameObject();
				structure.ParentToGlobalHolder(opening.sides[1]);

	            // Colliders are added once both side holders exist and are parented.
	            AddOpeningSideCollider(opening.oSides[0], opening.sides[0]);
				AddOpeningSideCollider(opening.oSides[1], opening.sides[1]);

	            // A bay window without a bay floor gets a View2D raised by 1 unit, whose collider
	            // uses a copy of the floating bay mesh; the copy is recorded for cleanup and the
	            // collider is mapped to the floating bay.
	            if (opening.isBay && !opening.HasBayFloor)
	            {
	                var view2D = View2D.CreateNew(structure.globalHolder.transform, SceneTrackers.GetWindow(opening.window).entity);
	                var GO = view2D.GetGameObject();
	                var collider = GO.AddComponent<MeshCollider>();
	                var floatBay = MainSystem.areaGroups.GetOrAddFloatBay(opening);
	                floatBay.GenerateMesh();
	                var mesh = UnityEngine.Object.Instantiate(floatBay.mesh);
	                collider.sharedMesh = mesh;
	                view2D.GetTransform().Translate(0, 1, 0);
	                area.createdMesh.Add(mesh);
	                area.raycastableMeshColliders.Add(collider, floatBay);
	            }
	        }

	        // Create the Opening lines
	        Utils.BatchSetY(openingPts, 3f);
			// Opening outlines are drawn 2 pixels wide with welded joins; unlike walls and
			// columns, no closing segment is added.
			openingLines = new VectorLine("OpeningLines", openingPts, 2, LineType.Discrete);
			openingLines.color = Color.black;
			openingLines.joins = Joins.Weld;
			openingLines.Draw3D();
			structure.ParentToGlobalHolder(openingLines.rectTransform);
			#endregion
			GameObject plane = area.highlighter2D.Initialize();
			structure.ParentToGlobalHolder(plane);
	        DrawStairMeshes();
	        DrawColumns(area);
	        // The two flags decide which legend entries are shown.
	        DrawRoomMeshes(structure, out bool hasLowCeling, out bool hasUnusableSpace);
	        MainSystem.area2D.legends.EnableLowCeiling(hasLowCeling);
			MainSystem.area2D.legends.EnableUnusableSpace(hasUnusableSpace);
	    }

		/// <summary>
		/// Needs the area field and its collections already set by Generate; the collider gets its
		/// own mesh copy, which is recorded for cleanup.
		/// </summary>
		void AddOpeningSideCollider(OpeningSide openingSide, GameObject side2DHolder)
		{
	        var areaMesh = openingSide.areaMesh;
	        areaMesh.GenerateMesh();
	        var collider = side2DHolder.AddComponent<MeshCollider>();
	        area.raycastableMeshColliders.Add(collider, areaMesh);
	        var openingMesh = collider.sharedMesh = UnityEngine.Object.Instantiate(areaMesh.mesh);
	        area.createdMesh.Add(openingMesh);
	    }

	    void DrawColumns(AreaModuleStructure structure)
	    {
	        List<Vector3> columnPoints = new List<Vector3>();
	        var allColumns = SceneTrackers.GetAllColumns();
	        // Both dictionaries are recreated here, so DrawRoomMeshes, which fills
	        // unusableAreaCollider, has to run after this method.
	        area.columnColliders = new Dictionary<Collider, ObjectInfo>();
	        area.unusableAreaCollider = new Dictionary<Collider, ArchRoom>();
	        foreach (var column in allColumns)
	        {
	            if (column.GetObjectInfo().storey != MainSystem.shared.currentStorey)
	            {
	                continue;
	            }

	            Vector3[] outline2D = column.Get2DOutline(true);
	            int outline2DCount = outline2D.Length;
				// Each outline is drawn as a closed loop; with 4 points this gives segments 0-1,
				// 1-2, 2-3 plus 0-3, for 8 points. The outline must have at least one point.
				for (int i = 1; i < outline2DCount; i++)
				{
	                columnPoints.Add(outline2D[i - 1]);
	                columnPoints.Add(outline2D[i]);
	            }

	            columnPoints.Add(outline2D[0]);
	            columnPoints.Add(outline2D[outline2DCount - 1]);
	            var sceneElement = SceneTrackers.GetColumn(column);
	            var view2D = View2D.CreateNew(structure.globalHolder.transform, sceneElement.entity);
	            var GO = view2D.GetGameObject();
	            var collider = GO.AddComponent<MeshCollider>();
	            column.areaMesh.GenerateMesh();
	            var Mesh = UnityEngine.Object.Instantiate(column.areaMesh.mesh);
	            collider.sharedMesh = Mesh;
	            // The column's collider object is raised 1 unit, as with floating bays.
	            view2D.GetTransform().Translate(0, 1, 0);
	            area.createdMesh.Add(Mesh);
				area.columnColliders.Add(collider, column.GetObjectInfo());
	        }

	        // Create the Column lines
	        Utils.BatchSetY(columnPoints, 3f);
	        columnLines = new VectorLine("ColumnLines", columnPoints, 2, LineType.Discrete);
	        columnLines.color = Color.black;
	        columnLines.joins = Joins.Weld;
	        columnLines.Draw3D();
	        structure.ParentToGlobalHolder(columnLines.rectTransform);
	    }


		/// <summary>
		/// Each staircase object gets a collider, filter and renderer. An upward stair uses its
		/// floor hole mapped to stairs3D.areaMesh, and a downward stair its ceiling hole mapped to
		/// holeMesh.
		/// </summary>
		void DrawStairMeshes()
	    {
	        foreach (var staircase in area.stairs)
	        {
	            var go = staircase.GetGameObject();
	            var collider = go.AddComponent<MeshCollider>();
	            go.AddComponent<MeshFilter>();
	            go.AddComponent<MeshRenderer>();
	            if (staircase.upStairs != null)
	            {
	                // Kept in cachedMesh so Clean can destroy it.
	                staircase.cachedMesh = collider.sharedMesh = staircase.upStairs.GenerateFloorHole();
	                var mesh = staircase.stairs3D.areaMesh;
	                area.raycastableMeshColliders.Add(collider, mesh);
	                area.drawableAreaMesh.Add(mesh);
	            }

	            if (staircase.downStairs != null)
	            {
	                staircase.cachedMesh = collider.sharedMesh = staircase.downStairs.GenerateCeilingHole();
	                var mesh = staircase.stairs3D.holeMesh;
	                area.raycastableMeshColliders.Add(collider, mesh);
	                area.drawableAreaMesh.Add(mesh);
	            }
	        }
	    }

		/// <summary>
		/// Creates three objects per room: the floor collider on the room, a low-ceiling overlay
		/// and an unusable-space overlay. Each registers its collider and records its mesh for
		/// cleanup.
		/// </summary>
		void DrawRoomMeshes(W2DStructure structure, out bool hasLowCeling, out bool hasUnusableSpace)
	    {
	        hasLowCeling = false;
	        hasUnusableSpace = false;
	        var build = MainSystem.shared;
	        var tr = structure.roomHolder.transform;
	        foreach (RoomReference room in structure.rooms)
	        {
	            ArchRoom archRoom = room.archRoom;
	            var areaMesh = archRoom.floorAreaMesh.areaDependency;
	            archRoom.floorAreaMesh.GenerateMesh();
	            // The floor AreaMesh is generated first, then the collider mesh is built from its
	            // dependency.
	            var mesh = areaMesh.CreateMesh();
	            area.createdMesh.Add(mesh);
	            RoomReference.Create2DRoom(tr, room, mesh);
	            room.collider.sharedMesh = mesh;
	            area.raycastableMeshColliders.Add(room.collider, archRoom.floorAreaMesh);
	            area.drawableAreaMesh.Add(archRoom.floorAreaMesh);

	            var ceilingMesh = archRoom.ceilingAreamesh;
				ceilingMesh.GenerateMesh();
	            var ceilingGO = new GameObject();
				var filter = ceilingGO.AddComponent<MeshFilter>();
				var rend = ceilingGO.AddComponent<MeshRenderer>();
				rend.sharedMaterial = HighlightFinalize.lowCeilingMaterial;
				structure.ParentToGlobalHolder(ceilingGO);
	            var ceilingCollider = ceilingGO.AddComponent<MeshCollider>();
	            var ceilingAreaMesh = ceilingMesh.areaDependency.CreateMesh();
	            // The flag turns true once any room's ceiling mesh has more than 3 vertices (a
	            // quad with 4 qualifies, a single triangle does not), and it never turns false
	            // again.
	            hasLowCeling = hasLowCeling || ceilingAreaMesh != null && ceilingAreaMesh.vertexCount > 3;
	            filter.sharedMesh = ceilingCollider.sharedMesh = ceilingAreaMesh;
	            area.createdMesh.Add(ceilingAreaMesh);
	            area.raycastableMeshColliders.Add(ceilingCollider, ceilingMesh);
	            area.drawableAreaMesh.Add(ceilingMesh);

	            var unusable = new GameObject(archRoom.roomName + " -UnusableSpace");
	            var coll = unusable.AddComponent<MeshCollider>();
	            archRoom.unusableAreaMesh.GenerateMesh();
				structure.ParentToGlobalHolder(unusable);
	            var unusableMesh = UnityEngine.Object.Instantiate(archRoom.unusableAreaMesh.mesh);
	            // Same rule as for low ceilings: more than 3 vertices in any room sets the flag.
	            hasUnusableSpace = hasUnusableSpace || unusableMesh.vertexCount > 3;
	            unusable.AddComponent<MeshFilter>().sharedMesh = coll.sharedMesh = unusableMesh;
	            var rendUn = unusable.AddComponent<MeshRenderer>();
	            rendUn.sharedMaterial = HighlightFinalize.unusableMaterial;
	            area.createdMesh.Add(unusableMesh);
				// Unusable-space colliders map to the room itself, not to an AreaMesh.
				area.unusableAreaCollider.Add(coll, archRoom);
	        }
	    }

		static void AddLineOnPts(StraightXZLine line, ref List<Vector3> openingPts)
		{
			openingPts.Add(line.startPt);
			openingPts.Add(line.endPt);
		}

		/// <summary>
		/// For adding line on wall.
		/// </summary>
		void AddSidePoints(WallSide side, ref List<Vector3> points)
		{
			// A missing side or wall adds neither points nor a collider.
			if (side == null)
			{
				return;
			}

			if (side.wall == null)
			{
				return;
			}

			// Top polygons for this side only, broken at openings, in the wall's local space;
			// LocalTransformPt converts each point through the wall transform.
			var polygons = side.wall.CreateWallTopPolygons(0f, false, wantCutDown: true, useCeilingHeight: false, alwaysBreakForOpenings: true, whichSide: side.GetSideIndex());
			Transform target = side.wall.transform;
			foreach (var polygon in polygons)
			{
				int pointCount = polygon.Count;
				// Polygons with fewer than 3 points cannot form an outline and are skipped.
				if (pointCount < 3)
				{
					continue;
				}

				// Each polygon becomes a closed loop: for a, b, c this adds a-b, b-c and the
				// closing a-c, 6 points in all.
				for (int i = 1; i < pointCount; i++)
				{
					points.Add(Utils.LocalTransformPt(target, polygon[i - 1]));
					points.Add(Utils.LocalTransformPt(target, polygon[i]));
				}

				points.Add(Utils.LocalTransformPt(target, polygon[0]));
				points.Add(Utils.LocalTransformPt(target, polygon[pointCount - 1]));
			}

			// Every side also gets its own collider object under the wall holder, using a recorded
			// copy of the side's mesh.
			var wallMesh = side.areaMesh;
			wallMesh.GenerateMesh();
			var sharedMesh = UnityEngine.Object.Instantiate(wallMesh.mesh);
			var collider = new GameObject(side.ShortName() + "_Collider").AddComponent<MeshCollider>();
			collider.sharedMesh = sharedMesh;
			area.createdMesh.Add(sharedMesh);
			area.raycastableMeshColliders.Add(collider, wallMesh);
			area.ParentToWallHolder(collider.gameObject);
		}

		/// <summary>
		/// Draws an open polyline: n points give 2(n−1) entries and no closing segment.
		/// </summary>
		void GenerateOpeningSidePoints(OpeningSide side, ref List<Vector3> points)
		{
			Vector3[] pts = side.GenerateMeshPoints();
			for (int i_pt = 1; i_pt < pts.Length; i_pt++)
			{
				points.Add(pts[i_pt - 1]);
				points.Add(pts[i_pt]);
			}
		}
	    /// <summary>
	    /// Refreshes the area field on every update so the line properties point at the current
	    /// structure. Only while zooming are label font sizes reset and all three line sets
	    /// redrawn.
	    /// </summary>
	    void IUpdateWalkthrough2D.Update(W2DStructure structure)
		{
			area = structure as AreaModuleStructure;
			//Keep the labels' font size constant
			if (structure.zoomPanState.isZooming)
			{
				foreach (RoomLabel roomLabel in structure.roomLabels)
				{
	                roomLabel.SetFontSize();
				}
				
				if (wallLines != null)
				{
					wallLines.Draw3D();
				}
				
				if (openingLines != null)
				{
					openingLines.Draw3D();
				}
				
				if (columnLines != null)
				{
					columnLines.Draw3D();
				}
			}
		}
	}
}
