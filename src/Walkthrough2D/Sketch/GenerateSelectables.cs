/*
 * Rebuilds the structure's selectables list and attaches touch, highlight, move and info
 * behaviours to every door, window, empty opening, room, wall and label of a sketch. Generate
 * walks each element list in turn. All three opening kinds end in SetOpeningSelectable, which
 * links the selectable to its scene element, gives it screen bounds from the structure camera,
 * adds a move behaviour tied to the walls and registers it with the structure. The structure is
 * held in a field only for the length of Generate. The opening helpers are static and take the
 * structure as a parameter.
 */
using Walkthrough2D;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
	public class GenerateSelectables : IGenerateWalkthrough2D
	{
		/// <summary>
		/// Set at the start of Generate and cleared at its end, so it holds nothing between calls.
		/// </summary>
		private SketchStructure _sketchStructure;


		public void Generate(W2DStructure structure)
		{
			// The incoming structure must be a SketchStructure, since every list below is read
			// through this cast.
			_sketchStructure = structure as SketchStructure;

			// Emptied first so that running Generate again rebuilds the list rather than appending
			// a second copy of each selectable.
			structure.selectables.Clear();

			foreach(DoorReference door in _sketchStructure.doors)
			{
				AddDoorSelectableComponent(door, _sketchStructure);
			}

			foreach(WindowReference window in _sketchStructure.windows)
			{
				AddWindowSelectableComponent(window, _sketchStructure);
			}

			foreach (EmptyOpeningReference opening in _sketchStructure.openings)
			{
				AddEmptyOpeningSelectableComponent(opening, _sketchStructure);
			}

			var camera = structure.camera.unityCamera;

			// Stored on the structure before the room loop, so every room's selectable receives
			// the same sketch highlight material.
			structure.roomhighlightMaterial = HighlightFinalize.sketchHighlightMaterial;

			foreach(var room in _sketchStructure.rooms)
			{
				// Each room is given the full wall list before its selectable is added with the 2D
				// camera and the highlight material.
				room.SetRelatedWalls(_sketchStructure.walls);

				room.AddSelectable(_sketchStructure.selectables, camera, structure.roomhighlightMaterial);
			}

			foreach(WallReference wallReference in _sketchStructure.walls)
			{
				wallReference.AddSelectableWallOnStructure(_sketchStructure);
				wallReference.AddMeasureView(_sketchStructure);

				// Each wall entity gets three behaviours: selection, dragging against the other
				// walls and selectables, and accordion info in the SKETCHWALL group.
				wallReference.entity.AddSelectable(new SelectWall(_sketchStructure, wallReference));
				MoveWallObject moveWallObject = new MoveWallObject(wallReference.wall, _sketchStructure.walls, _sketchStructure.selectables);
				wallReference.entity.AddSelectable(moveWallObject);
				wallReference.entity.AddSelectable(new ObjectAccordionInfo("Wall", SelectionGroupType.SKETCHWALL));
			}

			foreach (RoomLabel roomLabel in _sketchStructure.roomLabels)
			{
				// A room label's main selectable pairs a touch test with a label highlight. A
				// separate select behaviour is then added; its selectable is excluded from
				// multi-select and is added to the list only when not already present.
				roomLabel.entity.AddSelectable(new TouchLabel(roomLabel), new HighlightRoomLabel(roomLabel));
				var selectable = roomLabel.entity.AddSelectable(new SelectRoomLabel(_sketchStructure, roomLabel));
				selectable.AllowMultiselect(false);

				if(!_sketchStructure.selectables.Contains(selectable))
				{
					_sketchStructure.selectables.Add(selectable);
				}
			}

			// Metric and imperial labels follow the same pattern with the default highlight,
			// registering through TryAddSelectable.
			foreach (MetricLabel label in _sketchStructure.metricLabels)
			{
				label.entity.AddSelectable(new TouchLabel(label), Selectable.defaultHighlight);
				var selectable = label.entity.AddSelectable(new SelectRoomLabel(_sketchStructure, label));
				selectable.AllowMultiselect(false);
				_sketchStructure.TryAddSelectable(selectable);
			}

			foreach (ImperialLabel label in _sketchStructure.imperialLabels)
			{
				label.entity.AddSelectable(new TouchLabel(label), Selectable.defaultHighlight);
				var selectable = label.entity.AddSelectable(new SelectRoomLabel(_sketchStructure, label));
				selectable.AllowMultiselect(false);
				_sketchStructure.TryAddSelectable(selectable);
			}

			_sketchStructure = null;
		}
		/// <summary>
		/// Builds the door's main selectable from a bounds touch test on the door's core GameObject
		/// and a door highlight that uses initialCam. It adds SKETCHDOOR accordion info, finishes
		/// through SetOpeningSelectable with the door's scene element, and returns the main
		/// selectable.
		/// </summary>
		public static Selectable AddDoorSelectableComponent(DoorReference doorReference, W2DStructure sketchStructure)
		{
			BaseEntity entity = doorReference.entity;
			GameObject boundSource = doorReference.entity.core.gameObject;
			Selectable selectable = entity.AddSelectable(new TouchBounds(boundSource),
				new HighlightDoor(doorReference, sketchStructure.initialCam.unityCamera)
			);

			entity.AddSelectable(new ObjectAccordionInfo("Door", SelectionGroupType.SKETCHDOOR));

			SetOpeningSelectable(selectable, sketchStructure, boundSource, SceneTrackers.GetDoor(doorReference.door));

			return selectable;
		}

		/// <summary>
		/// Same steps as the door path, but the touch test is window specific and uses the
		/// structure camera, and the highlight and bounds come from W2DUtils.GetGameObject.
		/// </summary>
		public static Selectable AddWindowSelectableComponent(WindowReference windowReference, W2DStructure sketchStructure)
		{
			BaseEntity entity = windowReference.entity;
			GameObject boundSource = W2DUtils.GetGameObject(windowReference);
			Selectable selectable = entity.AddSelectable(new TouchWindow(windowReference, sketchStructure.camera.unityCamera),
				new HighlightGameobject(boundSource));

			entity.AddSelectable(new ObjectAccordionInfo("Window", SelectionGroupType.SKETCHWINDOW));

			SetOpeningSelectable(selectable, sketchStructure, W2DUtils.GetGameObject(windowReference), SceneTrackers.GetWindow(windowReference.window));

			return selectable;
		}

		/// <summary>
		/// The touch test uses the core GameObject's bounds, while the highlight and screen bounds
		/// use the object from W2DUtils.GetGameObject.
		/// </summary>
		public static Selectable AddEmptyOpeningSelectableComponent(EmptyOpeningReference emptyOpeningReference, W2DStructure sketchStructure)
		{
			BaseEntity entity = emptyOpeningReference.entity;
			GameObject boundSource = W2DUtils.GetGameObject(emptyOpeningReference);
			Selectable selectable = entity.AddSelectable(new TouchBounds(emptyOpeningReference.entity.core.gameObject),
				new HighlightGameobject(boundSource));

			entity.AddSelectable(new ObjectAccordionInfo("Window", SelectionGroupType.SKETCH_EMPTY_OPENING));

			SetOpeningSelectable(selectable, sketchStructure, boundSource, SceneTrackers.GetOpening(emptyOpeningReference.opening));

			return selectable;
		}

		/// <summary>
		/// Final step shared by all opening kinds. The scene element is attached first, and its
		/// opening2D is then read back from selectable.sceneElement to build the move behaviour.
		/// </summary>
		private static void SetOpeningSelectable(Selectable selectable, W2DStructure structure, GameObject boundSource, SceneElement element)
		{
			selectable.SetOpeningSceneElement(element)
				.SetScreenBoundable(new GameObjectBounds(structure.camera.unityCamera, boundSource));

			RawOpening rawOpening = selectable.sceneElement.opening2D;
			// MoveOpeningObject receives the selectable, the raw opening and the structure's
			// walls; afterwards the selectable is registered with the structure.
			selectable.entity.AddSelectable(new MoveOpeningObject(selectable, rawOpening.opening, structure.walls));
			structure.TryAddSelectable(selectable);
		}
	}
}
