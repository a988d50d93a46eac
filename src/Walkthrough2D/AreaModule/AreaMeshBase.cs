/*
 * Supplies the geometry behind each kind of area mesh. AreaMeshBase returns null for the mesh,
 * storey and room, and each subclass overrides these for one element: a column footprint, the top
 * face of one wall side, an opening side, or the low part of a room's ceiling. The 2D outlines are
 * built as linked polygon lists and turned into a mesh by Utils.CreatePolygons, or by a
 * triangulated PolyMesh for wall sides.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System;

namespace Walkthrough2D.AreaModule
{
	public class AreaMeshBase
	{
		public virtual Mesh CreateMesh()
		{
			return null;
		}
		
		public virtual Storey GetStorey()
		{
			return null;
		}
		
		public virtual ArchRoom GetRoom()
		{
			return null;
		}
	}
	
	public sealed class ColumnAreaMesh : AreaMeshBase
	{
		public ObjectInfo objectInfo;
		
		public Column column => objectInfo.GetColumn();
		
		public override Mesh CreateMesh()
		{
			const float clipOffeset = 0f;

			var outline = column.Get2DOutline(true, clipOffeset).ToList();
			var linklist = new List<LinkedList<PolygonPt>>();
			linklist.Add(Utils.ToPolygonPtLinkedList(outline, null));
			
			// For a column sunk into a snapped wall, the wall's outline is reversed and inserted
			// as a hole, so that wall's footprint is cut out of the column area.
			if (objectInfo.IsSunk() && objectInfo.snappedWall != null)
			{
				var wallOutline = objectInfo.snappedWall.wall.GetOutline(false, false, -1);
				wallOutline.Reverse();
				Utils.InsertHole(linklist, Utils.ToPolygonPtArray(wallOutline.ToArray(), null), false, false);
				var sharedVec = objectInfo.snappedWall.GetWallVec();
				WallVec connectedSharedVec = null;
				if (objectInfo.snappedWall2 != null)
				{
					connectedSharedVec = objectInfo.snappedWall2.GetWallVec();
				}

				WallJoint joint = null;
				if (sharedVec != null && connectedSharedVec != null)
				{
					joint = sharedVec.FindSharedJoint(connectedSharedVec);
				}

				// When a second snapped wall shares a joint with the first, every other wall at
				// that joint is cut out the same way. ForEachWallVec takes the previous vector and
				// yields the next one, ending the loop with null.
				if (joint != null) {
					WallVec iter = null;
					while ((iter = joint.ForEachWallVec(iter)) != null) {
						if (iter != sharedVec) {
							wallOutline = iter.wall.GetOutline(false, false, -1);
							wallOutline.Reverse();
							Utils.InsertHole(linklist, Utils.ToPolygonPtArray(wallOutline.ToArray(), null), false, false);
						}
					}
				}
			}

			var mesh = Utils.CreatePolygons(linklist);
			if(mesh != null) mesh.name = "Column";
			return mesh;
		}
		
		public override Storey GetStorey()
		{
			if(objectInfo == null) return null;
			return objectInfo.storey;
		}
		
		public override ArchRoom GetRoom()
		{
			if(objectInfo == null) return null;
			return objectInfo.GetRoom();
		}
	}
	
	public sealed class WallSideAreaMesh : AreaMeshBase
	{
		public WallSide wallSide;
		
		public override Mesh CreateMesh()
		{
			if(wallSide == null || wallSide.wall == null) return null;
			PolyMesh polyMesh = new PolyMesh("WallSide", -1);
			// The top mesh is built for this side's index only and passed through LocalTransform
			// with the wall's transform before triangulation.
			wallSide.wall.CreateWallTopMesh(polyMesh, 0f, true, true, false, true, wallSide.GetSideIndex());
			polyMesh.LocalTransform(wallSide.wall.transform);
			return polyMesh.Triangulate(null);
		}
		
		public override Storey GetStorey()
		{
			if(wallSide == null) return null;
			// Only wallSide is checked, so wallSide.wall must be set for this to return.
			return wallSide.wall.storey;
		}
		
		public override ArchRoom GetRoom()
		{
			if(wallSide == null) return null;
			return wallSide.room;
		}
	}
	
	public sealed class OpeningSideAreaMesh : AreaMeshBase
	{
		public OpeningSide openingSide;
		public override Mesh CreateMesh()
		{
			return openingSide.GenerateXZMesh();
		}
		
		public override Storey GetStorey()
		{
			if(openingSide == null || openingSide.opening == null) return null;
			// The storey comes from the wall that holds the opening.
			return openingSide.opening.wall.storey;
		}
		
		public override ArchRoom GetRoom()
		{
			if(openingSide == null || openingSide.side == null) return null;
			return openingSide.side.room;
		}
	}
	
	public sealed class CeilingAreaMesh : AreaMeshBase
	{
		public ArchRoom room;
		
		public override Mesh CreateMesh()
		{
			var linklist = new List<LinkedList<PolygonPt>>();
			
			// Only ceiling parts below MainSystem.lowHeadHeight are taken. Each polygon is
			// reversed and flattened to y 0, and then the floor mesh's routine cuts out object
			// footprints on the storey.
			var lowpolys = room.CreateLowCeilingPolygons(MainSystem.lowHeadHeight, true, false, false);
			if(lowpolys != null){
				foreach (var lowpoly in lowpolys)
				{
					lowpoly.Reverse();
					Utils.BatchSetY(lowpoly, 0);
					linklist.Add(Utils.ToPolygonPtLinkedList(lowpoly, null));
				}
			}
			FloorAreaMesh.CutOutObjectAreas(linklist, GetStorey());

			var mesh = Utils.CreatePolygons(linklist);
			if(mesh != null) mesh.name = "LowCeiling";
			return mesh;
		}
		
		public override Storey GetStorey()
		{
			if(room == null) return null;
			return room.storey;
		}
		
		public override ArchRoom GetRoom()
		{
			return room;
		}
	}
}
