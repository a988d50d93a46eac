/*
 * Static hub that creates and exposes the app's per-session controllers and holds a per-frame
 * event map for views. Initialize attaches several controllers as components on the
 * CameraController's object, builds the head capsule and loads user preferences. Until it has run,
 * the accessors that read userPrefs or those added controllers return null. Views post events with
 * AddViewEvent and others poll them with HasViewEvent. OnLateUpdate clears the map, so an event is
 * visible only until the next late update.
 */
using Walkthrough2D.AreaModule;
using UnityEngine;
using System.Collections.Generic;
using AccordionUI;

public static class MainSystem {
	private static Dictionary<ViewInstance, string> viewEvents = new Dictionary<ViewInstance, string>();
	public static RecentUpdatedArea recentUpdatedArea = new RecentUpdatedArea();
	/// <summary>
	/// Static field initializers run in textual order, so recentUpdatedArea already exists when it
	/// is passed here.
	/// </summary>
	public static AreaGroupController areaGroups = new AreaGroupController(recentUpdatedArea);

	public const float lineOffset2D = 3f;

	/// <summary>
	/// This and the other expression-bodied properties below read through CameraController.self on
	/// every access, so they follow whichever camera controller is current.
	/// </summary>
	public static CameraController shared => CameraController.self;

	public static SVGObjectController svgsObjects => shared.svgObject;
	public static ScaleWidget scaleWidget => shared.scaleWidget;

	public static AddressPropertyController addressProperty { get; private set; }
	public static SceneTrackerController sceneHandle { get; private set; }
	public static CopyPasteController copyPaste => shared.copyPasteController;
	public static BayFloorOutLineInject bayOutlineInject { get; private set; }
	public static InBayObjectsController inBayObjects { get; private set; }
	public static Walkthrough2D.Sketch.SketchController sketch => shared.sketch;
	public static LoginController login { get; private set; }
	public static UserPreference userPrefs { get; private set; }

	public static float unusableAreaThreshold => userPrefs.unusableAreaThreshold;
	public static float lowHeadHeight => userPrefs.lowHeadHeightDistance;

	public static Walkthrough2D.AreaModule.AreaModuleController area2D { get; private set; }

	public static void Initialize () {
		var mainObject = shared.gameObject;
		addressProperty = mainObject.AddComponent<AddressPropertyController>();
		login = mainObject.AddComponent<LoginController>();
		sceneHandle = new SceneTrackerController();
		bayOutlineInject = new BayFloorOutLineInject();
		inBayObjects = mainObject.AddComponent<InBayObjectsController>();
		area2D = mainObject.AddComponent<Walkthrough2D.AreaModule.AreaModuleController>();
		GenerateHeadCapsule(CameraController.self);
		// userPrefs must be created before LoadUserPrefs, which calls LoadJSON on it.
		userPrefs = new UserPreference();
		LoadUserPrefs();
	}

	public static void LoadUserPrefs(){
		userPrefs.LoadJSON();
	}

	public static void AddViewEvent(this ViewInstance instance, string evt) {
		if (instance == null) {
			Utils.LogWarning("There should be NO case that the view is generating event, but already destroyed");
			return;
		}
		// A view gets at most one event per frame; a second one is dropped with a warning rather
		// than overwriting the first.
		if (viewEvents.ContainsKey(instance)) {
			Utils.LogWarning("Unknown Support for Multi-event on single frame instance");
			return;
		}
		viewEvents.Add(instance, evt);
	}

	private static void GenerateHeadCapsule(CameraController cc) {
		var headCapsuleObject = new GameObject();
		headCapsuleObject.transform.SetParent(cc.transform);
		cc.headCapsule = headCapsuleObject.AddComponent<HeadCapsule>();
		cc.headCapsule.UpdatePosition(cc.GetComponent<CapsuleCollider>());
	}

	public static bool HasViewEvent(this ViewInstance instance, string evt) {
		string temp;
		if (viewEvents.TryGetValue(instance, out temp) == false)
			return false;
		return evt == temp;
	}

	public static void OnDebugDraw(Storey storey) {
	}

	public static void OnLateUpdate() {
		// Bay actions run before the clear, so they still see this frame's view events.
		inBayObjects.OnLateBayActions();
		viewEvents.Clear();
		areaGroups.OnLateUpdate();
		recentUpdatedArea.OnLateUpdate();
	}
}
