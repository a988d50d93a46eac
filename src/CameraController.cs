/*
 * Drives the camera side of a scene viewer. It opens and closes doors during walkthrough using
 * floor-level raycasts, runs a gaze timer that swaps the walk and stop widgets, and deletes the
 * selection after pruning dependent items. It also shows or hides ceiling items by view mode,
 * turns and moves from arrow input, and switches VR on and off. Door state persists in
 * currentOpenDoor between calls, gaze state in isLookedAt, lookTimer and isStillLookedAtTimer, and
 * deletion works on selectedObjs. Entering VR from a non-walkthrough view moves the camera into a
 * room first and enables VR only from the move's completion callback; leaving VR restores the view
 * held in _previousModeStatus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using DG.Tweening;
using TMPro;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{

	#region Variables

	#region Selectable Objects and Modes
	public static string webAssets = "Assets/WebAssets/";
	public static string webThumbnails = "Assets/WebThumbnails/";
	public static string localWebSite = "Web/";
	/// <summary>
	/// Folder name built from a fixed version number, so it evaluates to "AssetsV7/".
	/// </summary>
	private static string assetsFolder = "AssetsV" + 7 + "/";
	#endregion

	#endregion

	public static CameraController self = null;

	public static string sceneExt = ".apex3d";
	public static string oldSceneExt = ".mdl";
	/// <summary>
	/// Comma-separated list of extensions accepted for loading, evaluating to ".apex3d,.mdl,.ifc".
	/// </summary>
	public static string loadableExts = sceneExt + "," + oldSceneExt + ",.ifc";

	#region Auto-Forward and Widgets Methods

	/// <summary>
	/// Casts horizontal rays both ways from the camera's x/z at storey elevation plus 0.1, so the
	/// camera's own height never changes what is hit.
	/// </summary>
	public void DetectDoor(Vector3 forwardMovement)
	{
		// Ignore y difference when detecting doors.
		forwardMovement = new Vector3(forwardMovement.x, 0.0f, forwardMovement.z);

		if (aerialMode)
		{
			// Not in walkthrough mode, no need to handle doors..
			return;
		}

		float floorElevation = GetStoreyElevation(null);
		RaycastHit hit;
		Transform cameraTransform = GetCameraTransform();
		Vector3 opForwardDirection = -forwardMovement;
		Vector3 rayOrigin = new Vector3(cameraTransform.position.x, floorElevation + 0.1f, cameraTransform.position.z);

		Debug.DrawRay(rayOrigin, forwardMovement, Color.green);
		Debug.DrawRay(rayOrigin, opForwardDirection, Color.blue);

		if (Physics.Raycast(rayOrigin, forwardMovement, out hit) && hit.collider.gameObject.CompareTag("Door"))
		{
			float hitDistance = hit.distance;
			Door tagObj = GetMainObject(hit.collider.gameObject).GetComponent<Door>();
			// A door ahead opens only when it is closed and nearer than openDistance; with
			// openDistance 2, a closed door 1.5 away opens and one 2.5 away is ignored.
			if (hitDistance < openDistance && tagObj.IsClose)
			{
				// Close any other open door..
				if (currentOpenDoor != null && currentOpenDoor != GetHitObject(hit))
				{
					Door currentDoor = GetMainObject(currentOpenDoor).GetComponent<Door>();
					if (currentDoor != null)
						currentDoor.Close();
				}

				SelectHit(hit, true, true, null);
				// The door's collider object is remembered so later calls can close it once the
				// camera moves away.
				currentOpenDoor = hit.collider.gameObject;
				Debug.Log("Door Opened!");
			}
		}

		// The backward ray closes a door already passed once it lies farther behind than
		// closeDistance.
		if (Physics.Raycast(rayOrigin, opForwardDirection, out hit) && hit.collider.gameObject.CompareTag("Door"))
		{
			float hitDistance = hit.distance;
			Door tagObj = GetMainObject(hit.collider.gameObject).GetComponent<Door>();
			if (hitDistance > closeDistance && tagObj.IsOpen)
			{
				SelectHit(hit, false, true, null);
				Debug.Log("Door Closed!");
			}
		}

		// Fallback close uses horizontal distance to the remembered door; with openDistance 2 it
		// closes and is forgotten beyond 4 units.
		if (currentOpenDoor != null)
		{
			Door tagObj = GetMainObject(currentOpenDoor).GetComponent<Door>();
			float dist = Vector2.Distance(new Vector2(cameraTransform.position.x, cameraTransform.position.z), new Vector2(currentOpenDoor.transform.position.x, currentOpenDoor.transform.position.z));
			if (dist > openDistance * 2 && tagObj.IsOpen)
			{
				SelectHit(hit, false, true, currentOpenDoor);
				currentOpenDoor = null;
			}
		}
	}
	#endregion

	/// <summary>
	/// Called each frame with the dwell time in seconds. Gaze on a Widget-tagged collider in
	/// WidgetLayerMask fills a cutoff on the widget's third material. Past timerDuration, looking
	/// at walkButton shows stopButton and starts auto-forward, while any other widget shows
	/// walkButton and stops it.
	/// </summary>
	public void WidgetLookedAt(float timerDuration)
	{
		// For the first second after a widget fires, the raycast is skipped entirely.
		if (isLookedAt)
		{
			isStillLookedAtTimer += Time.deltaTime;
			if (isStillLookedAtTimer < 1)
			{
				return;
			}
		}

		Transform cameraTransform = GetCameraTransform();
		Ray ray;
		ray = new Ray();
		ray.origin = cameraTransform.position;
		ray.direction = cameraTransform.forward;

		RaycastHit hit;
		GameObject obj = null;
		float widgetTimer;

		bool result = Physics.Raycast(cameraTransform.position, cameraTransform.TransformDirection(Vector3.forward), out hit, Mathf.Infinity, WidgetLayerMask);

		Debug.DrawRay(cameraTransform.position, ray.direction * 5, Color.green);

		if (result && hit.collider.gameObject.CompareTag("Widget") &&
			isLookedAt)
		{
			// Already Handled
			return;
		}

		if (result && !hit.collider.gameObject.CompareTag("Widget") &&
			isLookedAt)
		{
			// Closing due to cross-gaze
			isLookedAt = false;
		}


		if (result && hit.collider.gameObject.CompareTag("Widget") &&
			 !isLookedAt)
		{
			obj = hit.collider.gameObject;
			debugText.text = hit.collider.gameObject.name;
			Utils.Log("Viewing " + hit.collider.gameObject.name);
			widgetRenderer = obj.GetComponent<Renderer>();
			lookTimer += Time.deltaTime;
			// The cutoff falls from 1 to 0 as the gaze lasts; 0.5 s into a 2 s duration gives 1 -
			// 0.25 = 0.75.
			widgetTimer = 1 - (lookTimer / timerDuration);
			widgetRenderer.materials[2].SetFloat("_Cutoff", widgetTimer);


			if (lookTimer > timerDuration)
			{
				lookTimer = 0;

				if (hit.collider.gameObject == walkButton)
				{
					// Open forward/backward buttons
					stopButton.SetActive(true);
					isAutoForward = true;
				}
				else
				{
					// Open widget buttons
					walkButton.SetActive(true);
					isAutoForward = false;
				}

				// The fired widget hides itself, and isLookedAt blocks re-firing while the gaze
				// stays on a widget.
				obj.SetActive(false);
				isLookedAt = true;
				return;
			}
		}
		else if (widgetRenderer != null)
		{
			// Reached when nothing is hit or a non-widget is hit: resets the dwell, restores the
			// last widget's cutoff to 1 and clears the gaze state.
			lookTimer = 0;
			widgetRenderer.materials[2].SetFloat("_Cutoff", 1);

			isStillLookedAtTimer = 0;
			isLookedAt = false;
		}

	}

	/// <summary>
	/// Drops pending drags and prunes the selection, then removes items from a copy walked
	/// backward, so RemoveObject may change selectedObjs without disturbing the loop.
	/// </summary>
	public void DeleteSelectedObj()
	{
		// Drop all the selected drags..
		DropDraggable.DoDropAndResetMenu();

		CheckSelectedObjectsBeforeDeteletion();

		List<GameObject> selectedObjsClone = new List<GameObject>(selectedObjs);

		for (int i = selectedObjsClone.Count - 1; i >= 0; i--)
		{
			RemoveObject(selectedObjsClone[i], true);
		}
	}

	/// <summary>
	/// Before deleting the selecteditems, check for rules for items that might be afected by delection
	/// For example if a wall is deleted, then the skirtings on the wall should be deleted
	/// </summary>

	private void CheckSelectedObjectsBeforeDeteletion()
	{
		// Iterates a copy because items are removed from selectedObjs inside the loop.
		List<GameObject> selectedObjsClone = new List<GameObject>(selectedObjs);

		List<GameObject> wallSides = selectedObjs.FindAll(x => x.GetComponent<WallSide>() != null);
		List<GameObject> skirtingObjs = selectedObjs.FindAll(x => x.GetComponent<SkirtingObj>() != null);

		//If a wall is selected, all skirtings on that wall should also be deleted
		for (int i = 0; i < selectedObjsClone.Count; i++)
		{
			Opening opening = GetOpening(selectedObjsClone[i], false);
			if (opening != null)
			{
				for (int j = 0; j < wallSides.Count; j++)
				{
					// An opening whose wall has a selected side is taken out of the selection.
					if (opening.wall == wallSides[j].GetComponent<WallSide>().wall)
					{
						selectedObjs.Remove(selectedObjsClone[i]);
					}
				}
				for (int j = 0; j < skirtingObjs.Count; j++)
				{
					// Skirtings on any selected opening are taken out of the selection as well.
					if (skirtingObjs[j].GetComponent<SkirtingObj>().skirting.opening == opening)
					{
						selectedObjs.Remove(skirtingObjs[j]);
					}
				}
			}
		}
	}

	private bool ObjInBuilding(Vector3 objPos)
	{
		// Throws if currentStorey is null.
		return currentStorey.ContainsPoint(objPos);
	}

	public delegate void TapImageFunc(GameObject obj);
	public delegate bool ActOnFileFunc(string path);

	#region Customization (Show / Hide)

	/// <summary>
	/// Determine if we should show the ceiling in our current position/state.
	/// </summary>
	public bool ShouldShowCeiling()
	{
		if (walkThroughMode || vrMode)
		{
			return true;
		}

		if (currentStorey == null)
		{
			return false;
		}

		// If we're in aerial mode, we can see the ceiling if we're below it.
		// Any other mode, except vr, is a walkthrough type where the elevation
		// is relative to a specific storey, and not to zero.
		return transform.localPosition.y < currentStorey.GetCeilingElevation();
	}
	/// <summary>
	/// Walkthrough and VR always show fixtures and other non-aerial modes hide them; aerial shows
	/// them when below the ceiling or when the selection is on the ceiling.
	/// </summary>
	public bool ShouldShowCeilingFixtures()
	{
		if (walkThroughMode || vrMode)
		{
			return true;
		}

		if (!aerialMode)
		{
			return false;
		}

		if (ShouldShowCeiling())
		{
			return true;
		}

		return IsOnCeiling(selectedObj);
	}
	/// <summary>
	/// Same rules as ceiling fixtures, except that aerial also shows cornices when a Cornice-tagged
	/// object is selected.
	/// </summary>
	public bool ShouldShowCornices()
	{
		if (walkThroughMode || vrMode)
		{
			return true;
		}

		if (!aerialMode)
		{
			return false;
		}

		if (ShouldShowCeiling())
		{
			return true;
		}

		return selectedObj != null && selectedObj.CompareTag("Cornice");
	}
	public void ShowDownlights(bool show)
	{
		ArchRoom room = null;
		// ForEachRoom is stepped with the previous room and returns null to end the loop.
		while ((room = ForEachRoom(room)) != null)
		{
			room.ShowDownlights(show);
		}
	}
	public void TurnOnLight(bool show)
	{
		ArchRoom room = null;
		while((room = ForEachRoom(room)) != null)
		{
			room.TurnOnLight(show);
		}
	}
	public void ShowCeilingFixtures(bool show)
	{
		ObjectInfo objInfo = null;

		// Only objects on the ceiling are toggled, and downlights follow the same flag.
		while ((objInfo = ForEachObject(objInfo)) != null)
		{
			if (IsOnCeiling(objInfo.gameObject))
				objInfo.gameObject.SetActive(show);
		}

		ShowDownlights(show);
	}
	public void ShowCornices(bool show)
	{
		ArchRoom room = null;

		while ((room = ForEachRoom(room)) != null)
		{
			room.ShowCornices(show);
		}
	}
	/// <summary>
	/// Profile types without a matching apply type fall back to VARIANT.
	/// </summary>
	public ApplyType ConvertToApplyType(ProfileType type)
	{
		if (type == ProfileType.SKIRTING)
			return ApplyType.SKIRTING;
		if (type == ProfileType.CORNICE)
			return ApplyType.CORNICE;
		if (type == ProfileType.DOOR_ARCH)
			return ApplyType.DOOR_ARCH;
		if (type == ProfileType.WINDOW_ARCH)
			return ApplyType.WINDOW_ARCH;
		if (type == ProfileType.SILL)
			return ApplyType.SILL;
		if (type == ProfileType.APRON)
			return ApplyType.APRON;

		return ApplyType.VARIANT;
	}
	#endregion
	public bool IsSceneLocal()
	{
		// A scene counts as local when its escaped file name does not parse as a URI.
		bool isURI = Uri.IsWellFormedUriString(Utils.EscapeForWWW(sceneFileName), UriKind.RelativeOrAbsolute);
		Debug.Log("is URI " + isURI + " sceneFileName " + sceneFileName);
		return !isURI;
	}
	public Wall GetSelectedWall(GameObject obj = null)
	{
		if (obj == null)
		{
			obj = selectedObj;
		}
		if (obj == null)
			return null;

		// A WallSide resolves to its owning wall; otherwise the object itself must carry a Wall.
		WallSide wallSide = obj.GetComponent<WallSide>();
		if (wallSide != null)
			return wallSide.wall;

		return obj.GetComponent<Wall>();
	}
	public Wall GetSelectedWallAllModes(GameObject obj = null)
	{
		bool Unused = sketchMode;
		return GetSelectedWall(obj);
	}
	public Skirting GetSelectedSkirting()
	{
		if (selectedObj == null)
			return null;

		return selectedObj.GetComponent<Skirting>();
	}
	public ArchRoom GetSelectedRoom(GameObject obj = null, bool allowCeiling = true)
	{
		if (obj == null)
			obj = selectedObj;

		if (obj == null)
			return null;

		ArchRoom room = obj.GetComponent<ArchRoom>();
		// A Ceiling-tagged object maps to the ArchRoom on its parent when allowCeiling is set.
		if (room == null && allowCeiling && obj.CompareTag("Ceiling"))
			room = obj.transform.parent.GetComponent<ArchRoom>();
		return room;
	}

	#region Key Controls and Streaming
	// These used to be key presses, but now they are triggered by the up/down/left/right arrows instead.
	public void OnLeftPressed()
	{
		// The turn amount is scaled by frame time, so angleTurnSpeed acts per second.
		CamTurn(Time.deltaTime * settings.angleTurnSpeed.FloatValue, true);
	}
	public void OnRightPressed()
	{
		CamTurn(Time.deltaTime * settings.angleTurnSpeed.FloatValue, false);
	}
	public void OnForwardPressed()
	{
		// Backward movement uses the same speed with its sign flipped.
		CamForward(Time.deltaTime * ForwardSpd);
	}
	public void OnDownwardPressed()
	{
		CamForward(Time.deltaTime * -ForwardSpd);
	}
	#endregion


	public void SetVR(bool on)
	{
		if (on)
		{
			// Walkthrough enters VR at once; the other views close themselves and move the camera
			// into a room first.
			switch (modeStatus)
			{
				case Views.AERIAL:
				case Views.SKETCH:
					{
						SetSketchActive(false);
						SetVRCameraAnimation();
					}
					break;
				case Views.WALKTHROUGH:
					{
						vrRef.SetVR(true);
					}
					break;
				case Views.PREVIEW:
					{
						SetPreviewActive(false);
						SetVRCameraAnimation();
					}
					break;
				case Views.AREA:
					{
						SetAreaActive(false);
						SetVRCameraAnimation();
					}
					break;
			}
		}

		else
		{
			vrRef.SetVR(false);
			switch (_previousModeStatus)
			{
				case Views.AERIAL:
					{
						AerialMode();
					}
					break;
				case Views.SKETCH:
					{
						SetSketchActive(true);
					}
					break;
				case Views.WALKTHROUGH:
					{
						OnWalkthroughMode();
					}
					break;
				case Views.PREVIEW:
					{
						SetPreviewActive(true);
					}
					break;
				case Views.AREA:
					{
						SetAreaActive(true);
					}
					break;
			}


		}
	}
	private void SetVRCameraAnimation()
	{
		if (previousRoom == null)
		{
			// With no remembered room, the first room from ForEachRoom is used; if there are none,
			// the camera goes to the origin raised by head height.
			previousRoom = ForEachRoom(null);
		}

		Vector3 previousRoomPosition = previousRoom != null ? previousRoom.GetPtInRoom() : Vector3.zero;
		previousRoomPosition.y += settings.vrHeadHeight.GetBaseUnitValue();
		Vector3 currentAng = transform.eulerAngles;

		StandAtLite(
			previousRoomPosition,
			0.0f,
			currentAng.y,
			cameraJumpTime,
			() => {
				Utils.CallMethodNextFrame(() => {
					vrRef.SetVR(true);
				});
			}
		);
	}
	public void OnSetVR(bool on)
	{
		if (on != VR.IsVR())
		{
			// Records the yaw only when the VR state actually changes.
			cameraStartAngle = transform.eulerAngles.y; //current camera Y-angle
		}

		if (on)
		{
			modeStatus = Views.VR;
		}
		// VR forces landscape, and leaving it restores auto-rotation.
		Screen.orientation = on ? ScreenOrientation.LandscapeLeft : ScreenOrientation.AutoRotation;
		movingArrowWidgets.SetActive(false);
		turningArrowWidgets.SetActive(false);
		newCanvas.SetActive(!on);
		_bottomUIController.gameObject.SetActive(!on);
		walkButton.SetActive(on);
		stopButton.SetActive(false);
		// Auto-forward always starts off, and walkButton is shown only in VR.
		isAutoForward = false;
	}

	public void TagAsAutoSave(bool _isAutoSave)
	{
		isAutoSave = _isAutoSave;

		if (_isAutoSave)
		{
			originalSceneFileName = sceneName;
		}
	}

	/// <summary>
	/// Applies a queued forward velocity on one physics step and clears it, so each request is used
	/// once.
	/// </summary>
	private void FixedUpdate()
	{
		if (forwardForce != null)
		{
			SetTargetVelocity((Vector3)forwardForce);
			forwardForce = null;
		}
	}

}
