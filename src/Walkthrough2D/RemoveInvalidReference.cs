/*
 * Each Update sweeps the structure's entity lists and tears down entries whose scene objects are
 * gone or stale. Each entity kind has one EntityAction subclass. Its IsValid returns true when the
 * entry should be removed, and its OnAction tears the entry down. OnEntities walks a list from its
 * end and runs the teardown on every entry the test flags. Walls come first and only from the
 * removedWalls queue, which is then cleared. Openings, doors, windows, rooms, labels, widgets,
 * stairs and 2D objects are rechecked in full on every call.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using Walkthrough2D.AreaModule;
using Walkthrough2D.Minimap;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class RemoveInvalidReference : IUpdateWalkthrough2D
	{
		private bool hasDeletedSomething;
		private W2DStructure structure;
		private SketchStructure sketcher;
		/// <summary>
		/// The removers are created on first use inside Update and reused afterwards, so each keeps
		/// the structure it was given on that first call.
		/// </summary>
		private Object2DRemover object2DRemover;
		private StairRemover stairRemover;
		private WidgetRemove widgetRemover;
		private RoomRemover roomRemover;
		private RoomLabelRemover roomLabelRemover;
		private WallRemove wallRemover;
		private OpeningRemover openingRemover;
		private DoorRemover doorRemover;
		private WindowRemover windowRemover;

		public void Update(W2DStructure structure)
		{
			this.structure = structure;
			sketcher = structure as SketchStructure;

			// Only walls queued in removedWalls are checked, not the whole walls list. The queue
			// is copied to an array before checking. It is then cleared whether or not each queued
			// wall passed the test.
			if(structure.removedWalls.Count > 0)
			{
				wallRemover = wallRemover ?? EntityAction<WallReference>.Create<WallRemove>(structure);
				OnEntities(wallRemover, structure.removedWalls.ToArray());
				structure.removedWalls.Clear();
			}

			// Openings, doors and windows are checked after walls within the same call.
			openingRemover = openingRemover ?? EntityAction<EmptyOpeningReference>.Create<OpeningRemover>(structure);
			OnEntities(openingRemover, structure.openings);

			doorRemover = doorRemover ?? EntityAction<DoorReference>.Create<DoorRemover>(structure);
			OnEntities(doorRemover, structure.doors);

			windowRemover = windowRemover ?? EntityAction<WindowReference>.Create<WindowRemover>(structure);
			OnEntities(windowRemover, structure.windows);

			roomRemover = roomRemover ?? EntityAction<RoomReference>.Create<RoomRemover>(structure);
			OnEntities(roomRemover, structure.rooms);

			roomLabelRemover = roomLabelRemover ?? EntityAction<RoomLabel>.Create<RoomLabelRemover>(structure);
			OnEntities(roomLabelRemover, structure.roomLabels);

			widgetRemover = widgetRemover ?? EntityAction<Sketch.Widget>.Create<WidgetRemove>(structure);
			OnEntities(widgetRemover, structure.widgets);

			stairRemover = stairRemover ?? EntityAction<Stairs2D>.Create<StairRemover>(structure);
			OnEntities(stairRemover, structure.stairs);

			object2DRemover = object2DRemover ?? EntityAction<Object2D>.Create<Object2DRemover>(structure);
			OnEntities(object2DRemover, structure.object2D);
		}

		private class StairRemover : EntityAction<Stairs2D>
		{
			public override bool IsValid(Stairs2D stairs)
			{
				// The checks short-circuit left to right, so GetObjectInfo and gameObject are only
				// read when stairs3D is non-null. A destroyed Unity GameObject compares equal to
				// null, which makes the last check catch stairs whose 3D object was destroyed.
				return stairs.stairs3D == null || stairs.stairs3D.GetObjectInfo() == null || stairs.stairs3D.gameObject == null;
			}
			public override void OnAction(Stairs2D stairs)
			{
				// Teardown only runs when Remove finds the entry, so an entry already taken out of
				// the list is not destroyed a second time.
				if(structure.stairs.Remove(stairs))
				{
					stairs.RemoveSelectables(structure);
					stairs.view.destroyer.Destroy();
					BaseEntity.DestroyEntity(stairs.entity);
					
					Debug.Log("Destroyed Sketcher Stairs!");
				}
			}
		}

		private class Object2DRemover : EntityAction<Object2D>
		{
			public override bool IsValid(Object2D obj2D)
			{
				return obj2D.objectInfo == null || obj2D.objectInfo.gameObject == null;
			}
			public override void OnAction(Object2D obj2D)
			{
				if(structure.object2D.Remove(obj2D))
				{
					obj2D.RemoveSelectables(structure);
					// The highlight is hidden while the selectable still exists, before the view
					// and entity are destroyed.
					obj2D.GetSelectable().highlight.Hide();
					obj2D.view.destroyer.Destroy();
					BaseEntity.DestroyEntity(obj2D.entity);
					
					Debug.Log("Destroyed Sketcher 2D object!");
				}
			}
		}

		private class WidgetRemove : EntityAction<Sketch.Widget>
		{
			/// <summary>
			/// A widget counts as stale once its core game object is destroyed.
			/// </summary>
			public override bool IsValid(Sketch.Widget widget){ return widget.entity.core.gameObject == null; }
			public override void OnAction(Sketch.Widget widget)
			{
				if(structure.widgets.Remove(widget))
				{
					widget.RemoveSelectables(structure);
					BaseEntity.DestroyEntity(widget.entity);
				}
			}
		}
		
		private class RoomRemover : EntityAction<RoomReference>
		{
			/// <summary>
			/// A room is torn down when its arch room is missing, when its area is flagged as
			/// changed, or when its game object is destroyed. A room whose area changed is
			/// therefore removed even though its object still exists.
			/// </summary>
			public override bool IsValid(RoomReference entity){ return entity.archRoom == null || entity.IsRoomAreaChanged || entity.archRoom.gameObject == null; }

			public override void OnAction(RoomReference roomReference) 
			{
				if(structure.rooms.Remove(roomReference))
				{
					roomReference.RemoveSelectables(structure);
					RoomReference.DestroyEntity(roomReference);

					// Not every room reference has a 2D view, so the view's core object is only
					// destroyed when one is present.
					if(roomReference.view2D != null)
					{
						DestroyCoreGameobject(roomReference.view2D.entity);
					}
				}
			}
		}

		private class RoomLabelRemover : EntityAction<RoomLabel>
		{
			public override bool IsValid(RoomLabel roomName)
			{
				// A label with no room is always stale; this also keeps the area comparison below
				// from reading a null room.
				if(roomName.room == null)
					return true;
			
				// The label is stale when Utils.AlmostZero rejects the gap between its recorded
				// area and the room's current area at a 0.001 tolerance, or when the room's object
				// is destroyed.
				return !Utils.AlmostZero(roomName.recordedArea - roomName.room.area, 0.001f) || roomName.room.gameObject == null;
			}

			public override void OnAction(RoomLabel roomName)
			{
				// Membership is checked with Contains rather than Remove, so this method leaves
				// roomLabels as it is.
				if(structure.roomLabels.Contains(roomName))
				{
					RoomLabel.DestroyEntity(roomName);
				}
			}
		}

		private class WallRemove : EntityAction<WallReference>
		{
			public override bool IsValid(WallReference wallRef) 
			{ 
				// A wall whose object is gone or has no parent transform is stale straight away.
				if(wallRef.wall == null || wallRef.wall.transform.parent == null)
					return true;
				
				// Otherwise a wall is stale only when it has a core whose game object was
				// destroyed; a wall with no core is kept.
				return wallRef.entity.core != null && wallRef.entity.core.gameObject == null;
			}
			public override void OnAction(WallReference wall) 
			{
				if(structure.walls.Remove(wall))
				{
					wall.RemoveSelectables(structure);
					wall.Destroy();
				}
			}
		}

		#region OPENINGS
		private class OpeningRemover : EntityAction<EmptyOpeningReference>
		{
			/// <summary>
			/// An opening is stale when it has no opening object, the opening has lost its wall, or
			/// its game object is gone.
			/// </summary>
			public override bool IsValid(EmptyOpeningReference entity){ return entity.opening == null || entity.opening.wall == null || entity.opening.GetGameObject() == null; }

			public override void OnAction(EmptyOpeningReference opening) 
			{
				if(structure.openings.Remove(opening))
				{
					GetOpening(opening).RemoveCacheAndTrack();
					VectorLine.Destroy(ref opening.line);
					DestroyCoreGameobject(opening.entity);
				}
			}
		}

		private class DoorRemover : EntityAction<DoorReference>
		{
			/// <summary>
			/// Doors and windows are only tested for a missing door or window reference.
			/// </summary>
			public override bool IsValid(DoorReference entity){ return entity.door == null; }
			public override void OnAction(DoorReference door) 
			{
				if(structure.doors.Remove(door))
				{
					GetOpening(door).RemoveCacheAndTrack();
					door.DestroyLines();
					DestroyCoreGameobject(door.entity);
				}
			}
		}

		private class WindowRemover : EntityAction<WindowReference>
		{
			public override bool IsValid(WindowReference entity){ return entity.window == null; }
			public override void OnAction(WindowReference window) 
			{
				if(structure.windows.Remove(window))
				{
					GetOpening(window).RemoveCacheAndTrack();
					window.builder2D.Destroy();
					DestroyCoreGameobject(window.entity);
				}
			}
		}

		/// <summary>
		/// Reads the raw opening cached on the component's entity; the opening, door and window
		/// removers use it to drop cache and tracker data.
		/// </summary>
		private static RawOpening GetOpening(BaseComponent component)
		{
			return component.entity.cached.rawOpening2D;
		}

		/// <summary>
		/// entity.core is read after DestroyEntity, so this order relies on that call leaving core
		/// reachable.
		/// </summary>
		private static void DestroyCoreGameobject(BaseEntity entity)
		{
			BaseEntity.DestroyEntity(entity);
			Utils.DestroyObject(entity.core.gameObject, false, false);
		}
		#endregion

		private void OnEntities<T>(EntityAction<T> action, IList<T> entities) where T : BaseComponent
		{
			// Iterating from the end means an OnAction that removes the current item does not
			// shift items still to be visited. For [A, B, C], removing C at index 2 leaves B at
			// index 1 for the next step.
			for(int i = entities.Count - 1; i >= 0; i--)
			{
				T entity = entities[i];
				
				if(action.IsValid(entity))
				{
					action.OnAction(entity);
				}
			}
		}

		/// <summary>
		/// IsValid returning true means "remove this entry".
		/// </summary>
		private abstract class EntityAction<T> where T : BaseComponent
		{
			protected W2DStructure structure;
			public abstract bool IsValid(T component);
			public abstract void OnAction(T component);

			/// <summary>
			/// Create is the only place structure is assigned. The object initializer can set the
			/// protected field because Create is declared inside EntityAction&lt;T&gt;. K needs a
			/// parameterless constructor.
			/// </summary>
			public static K Create<K>(W2DStructure structure) where K : EntityAction<T>, new()
			{
				return new K{ structure = structure };
			}
		}
	}
}
