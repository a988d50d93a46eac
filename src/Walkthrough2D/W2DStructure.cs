/*
 * Shared state that one controller and its generators and runners all read and write. It holds the
 * lists of built 2D references, the per-frame sets of newly added scene objects, the holder
 * objects that new views are parented under, and the camera, input and selection state. The
 * constructor allocates the reference lists, the per-frame sets and the trackers, so callers can
 * add to them straight away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Walkthrough2D.Sketch;
using WallReference = Walkthrough2D.WallReference;
using RoomReference = Walkthrough2D.RoomReference;
using UnityEngine;

namespace Walkthrough2D
{
	public class W2DStructure
	{
		// Roots
		public W2DController controller;
		public UnityEngine.Transform target;
		public bool isActive;
		public int assignedLayer;

		public Camera mainCamera => camera.unityCamera;
		/// <summary>
		/// Builds a new array on every access. placeableRoomLabels is not part of it.
		/// </summary>
		public IComponentTracker[] componentTrackers => new IComponentTracker[]
		{
			selectedTracker, resizedTracker, movedTracker, openingTracker
		};

		// Lists
		public List<WallReference> walls;
		/// <summary>
		/// These are sets, so adding the same wall or reference twice in a frame still queues it
		/// once.
		/// </summary>
		public HashSet<Wall> addedWalls;
		public HashSet<WallReference> removedWalls;
		public HashSet<WallReference> modifiedWalls;

		public List<RoomReference> rooms;
		public HashSet<ArchRoom> addedRooms;
		internal Material roomhighlightMaterial;

		public List<DoorReference> doors;
		internal List<WindowReference> windows;
		public List<EmptyOpeningReference> openings;
		internal List<RoomLabel> roomLabels;
		internal List<MetricLabel> metricLabels;
		internal List<ImperialLabel> imperialLabels;
		public List<Widget> widgets;
		public List<LineWidget> lineWidgets;
		public List<Stairs2D> stairs;
		public List<SceneElement> sceneElements;
		public HashSet<Stairs> addedStairs;
		/// <summary>
		/// The controller fills this through AddNewOpening and empties it at the end of each of its
		/// Updates.
		/// </summary>
		public HashSet<Opening> addedOpening;

		public StoreyReference storey;

		public List<Object2D> object2D;
		public HashSet<ObjectInfo> addedObject2D;

		internal List<RoomLabel> roomLabels3D;
		public List<StoreyReference> storeys;
		internal HashSet<GameObject> modified3Ds;

		// Ground & drawing
		public List<GameObject> holders;
		public GameObject globalHolder;
		public GameObject roomHolder;
		public GameObject wallHolder;
		public GameObject wallGhostsHolder;
		public GameObject doorHolder;
		public GameObject windowHolder;
		public GameObject openingHolder;
		public GameObject roomLabelHolder;
		public GameObject floorNameHolder;
		public GameObject widgetHolder;
		public GameObject measurementHolder;
		public GameObject alignmentHolder;
		public GameObject roomLabel3DHolder;

		/// <summary>
		/// Static, so one value is shared by every structure.
		/// </summary>
		public static float alignmentY;

		internal MmCamera initialCam;
		internal MmCamera camera;
		public ZoomPanState zoomPanState;
		public InputState input;
		public float scaleFactor;
		internal Bounds storey3DBounds;

		//--- Selection handling
		public int currentSelection;

		public bool isSelectedObjectDirty;

		public bool isDeleteSelectedObjectDirty;

		public bool isDimensionsDirty;

		public List<Selectable> selectables;
		public ComponentTracker<Selectable> selectedTracker;
		public List<Selectable> selectedObjects;
		public bool cancelSelection;


		public ComponentTracker<ResizableEdges> resizedTracker;
		public ComponentTracker<Selectable> movedTracker;
		public ComponentTracker<RawOpening> openingTracker;
		public ComponentTracker<PlaceableRoomLabel> placeableRoomLabels;

		public Selectable inputClickStartSelectable;
		public Selectable inputClickDownSelectable;
		public Selectable inputClickUpSelectable;

		/// <summary>
		/// Emptied at the end of each controller Update, so an event is visible for a single frame.
		/// </summary>
		public HashSet<string> events;

		public W2DStructure()
		{
			events = new HashSet<string>();
			zoomPanState = new ZoomPanState();
			input = new InputState();

			walls = new List<WallReference>();
			rooms = new List<RoomReference>();
			doors = new List<DoorReference>();
			windows = new List<WindowReference>();
			openings = new List<EmptyOpeningReference>();
			roomLabels = new List<RoomLabel>();
			metricLabels = new List<MetricLabel>();
			imperialLabels = new List<ImperialLabel>();
			widgets = new List<Widget>();
			stairs = new List<Stairs2D>();
			sceneElements = new List<SceneElement>();
			object2D = new List<Object2D>();

			selectedObjects = new List<Selectable>();
			selectables = new List<Selectable>();
			roomLabels3D = new List<RoomLabel>();
			storeys = new List<StoreyReference>();

			modified3Ds = new HashSet<GameObject>();
			addedStairs = new HashSet<Stairs>();
			addedObject2D = new HashSet<ObjectInfo>();
			addedRooms = new HashSet<ArchRoom>();
			addedWalls = new HashSet<Wall>();
			addedOpening = new HashSet<Opening>();
			removedWalls = new HashSet<WallReference>();
			modifiedWalls = new HashSet<WallReference>();

			resizedTracker = new ComponentTracker<ResizableEdges>();
			selectedTracker = new ComponentTracker<Selectable>();
			movedTracker = new ComponentTracker<Selectable>();
			openingTracker = new ComponentTracker<RawOpening>();

			placeableRoomLabels = new ComponentTracker<PlaceableRoomLabel>();
		}

		/// <summary>
		/// Works only on the argument and never on this instance. On failure, result is null and
		/// the method returns false.
		/// </summary>
		public bool TryCast<T>(W2DStructure structure, out T result) where T : W2DStructure
		{
			T walkingStruct = structure as T;
			var isSuccess = walkingStruct != null;
			result = isSuccess ? walkingStruct : null;
			return isSuccess;
		}

		/// <summary>
		/// Uses a linear Contains check, so the list keeps at most one of each item.
		/// </summary>
		public void TryAddSelectable(Selectable item)
		{
			if (selectables.Contains(item))
				return;
			selectables.Add(item);
		}

		public string GetSelectionDescription()
		{
			// The count includes null entries, but these are skipped in the listing while the
			// indices stay. For two items where the second is null, it lists only the line for
			// index 0.
			var message = selectedObjects.Count + " selected objects:";
			for (var i = 0; i < selectedObjects.Count; i++)
			{
				var item = selectedObjects[i];
				if (item != null)
				{
					message = message + "\n " + i + ": " + item.name;
				}
			}

			return message;
		}

		public void ParentToWallHolder(GameObject go)
		{
			ParentToHolder(go.transform, wallHolder);
		}

		public void ParentToGlobalHolder(GameObject go)
		{
			ParentToGlobalHolder(go.transform);
		}

		public void ParentToGlobalHolder(Transform transform)
		{
			ParentToHolder(transform, globalHolder);
		}

		public void ParentToHolder(Transform transform, GameObject holder)
		{
			// Passing false keeps the local position, rotation and scale values, so the object is
			// placed relative to the holder instead of keeping its world pose.
			transform.SetParent(holder.transform, false);
		}
	}
}
