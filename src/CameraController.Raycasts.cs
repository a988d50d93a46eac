using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using DG.Tweening;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    public delegate void StandingAtCallback();

	public bool HasProfile(GameObject obj)
    {
        if (obj == null) { return false; }
        return HasProfile(obj.tag);
    }

    /// <summary>
    /// Return true if the object can be given a different material/texture
    /// </summary>
    public bool CanChangeMaterial(GameObject obj)
    {
        if (obj == null) { return false; }
        string tag = obj.tag;
        return (tag == "Wall" || tag == "WallSide" || tag == "Ceiling" || tag == "Door"
            || IsObject(tag) || HasProfile(tag) || CanStandOn(obj) || HasProfile(obj));
    }

    //Move the camera to pos, with a pitch to the x angle and the given heading
    public void StandAtLite(Vector3 pos, float pitch, float heading, float jumpTime, StandingAtCallback finishedCallback = null)
    {

        // Provide the current camera's transform
        camPosAnim.UpdateCurrentVec(transform.localPosition);
        camRotAnim.UpdateCurrentVec(transform.localEulerAngles);

        // Euler angles arrive in 0..360. Folding e.g. 350 to -10 lets the animation pass through 0
        // instead of sweeping down from 350.
        if (pitch > 180f) { pitch -= 360.0f; }
        // The heading is adjusted against the current animated heading so the turn is measured
        // from where the camera is now.
        heading = Utils.BringAngleWithinRange(heading, camRotAnim.mValues[1].mCurrentValue);

        // Declare a target vector using the pitch and heading
        Vector3 targetCamRot = new Vector3(pitch, heading);

        // Set the animations with the new targets and jump time
        camPosAnim.SetTarget(pos, jumpTime);
        camRotAnim.SetTarget(targetCamRot, jumpTime);

        _onStandingAtFinished = finishedCallback;
        _isStandingAt = true;

    }

    public void StandAt(Vector3 pos, float pitch = 0f, bool angleOnly = false, float jumpTime = -1f, bool isAerial = false, bool autoDeselect = true, StandingAtCallback finishedCallback = null)
    {
        // A negative jumpTime means the default cameraJumpTime.
        if (jumpTime < 0f)
            jumpTime = cameraJumpTime;

        if (isAerial)
            OnAerialMode();
        else
            OnWalkthroughMode();

        // Standing on the marker's own spot hides the marker.
        if (pos == markerWidget.transform.position)
        {
            markerWidget.SetActive(false);
        }

        // Velocity is cleared so physics does not move the camera while the animation drives it.
        this.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Vector3 targetCamRot = transform.eulerAngles;

        camPosAnim.UpdateCurrentVec(transform.localPosition);

        // Same fold as the pitch: the current rotation must be in -180..180 before it becomes the
        // animation's start, matching the target.
        if (targetCamRot.x > 180.0f)
            targetCamRot.x -= 360.0f;

        camRotAnim.UpdateCurrentVec(targetCamRot);

        // Raise the position to head height on non-aerial levels
        if (!aerialMode)
            pos.y += HeadHeight;

        if (pitch > 180f) { pitch -= 360.0f; }
        targetCamRot.x = pitch;

        if (!angleOnly)
            camPosAnim.SetTarget(pos, jumpTime);

        // When a door opens or a wall is faced, the DORotate below drives the rotation instead.
        // Aerial moves always use the animation.
        if (isAerial || (!hotSpotHandler.willOpenDoors && !hotSpotHandler.willFaceWall))
            camRotAnim.SetTarget(targetCamRot, jumpTime);

        if (!(angleOnly || isAerial))
        {
            // Only the DORotate calls below see this heading. Vector3 is a struct, so
            // camRotAnim.SetTarget above already got its own copy with the old heading.
            targetCamRot.y = hotSpotHandler.finalRotation.y;

            if (hotSpotHandler.willFaceWall)
            {
                // The turn starts halfway through the jump, e.g. jumpTime 1 gives a 0.5 s delay,
                // then 1.5 s of rotation.
                transform.DORotate(targetCamRot, 1.5f).SetDelay(jumpTime * 0.5f).SetEase(Ease.OutExpo);
                hotSpotHandler.ResetWillFaceWallValues();

            }
            else if (hotSpotHandler.willOpenDoors)
            {
                transform.DORotate(targetCamRot, jumpTime).SetEase(Ease.OutExpo);
                hotSpotHandler.OpenDoors();
            }

        }

        ArchRoom newRoom = FindRoom();
        SetCurrentRoom(newRoom);

        if (autoDeselect)
        {
            DeselectNonWidgetSelectable();
        }

        // A new StandAt replaces any pending callback without calling it.
        _onStandingAtFinished = finishedCallback;
        _isStandingAt = true;
    }



    public void LookInDirection(Vector3 dir, float duration = 0.0f)
    {
        Quaternion rot = Quaternion.LookRotation(dir);
        Vector3 eulerAngles = this.transform.eulerAngles;
        // Only the heading comes from dir; pitch is reset to level.
        eulerAngles.x = 0.0f;
        eulerAngles.y = rot.eulerAngles.y;
        camRotAnim.SetTarget(eulerAngles, cameraJumpTime);
        var camRotTargetValue = eulerAngles;

        // With the default duration of 0 the heading snaps after a delay of half the jump time.
        transform.DORotate(camRotTargetValue, duration).SetDelay(cameraJumpTime * 0.5f).SetEase(Ease.OutExpo);
    }

    void OnStandAtFinished()
    {
        // The callback runs once; the flag and callback are then cleared.
        if (_onStandingAtFinished != null)
            _onStandingAtFinished();
        _isStandingAt = false;
        _onStandingAtFinished = null;
    }

    public void PlaceMarkerAt(Vector3 pos)
    {
        markerWidget.SetActive(true);
        // The marker sits 0.01 above the given height so it is drawn over the floor surface.
        pos.y += 0.01f;

        var t = markerWidget.transform;
        t.localPosition = pos;

        Vector3 e = t.localEulerAngles;
        // The marker faces the heading the camera will end at when a wall is faced or doors open.
        // Otherwise it faces the current heading.
        e.y = (hotSpotHandler.willFaceWall || hotSpotHandler.willOpenDoors) ?
            hotSpotHandler.finalRotation.y : transform.localEulerAngles.y;
        t.localEulerAngles = e;
    }

    public static GameObject GetHitObject(RaycastHit hit)
    {
        // Some skirting or cornice meshes can be slightly bigger due to a roundoff
        // effect and the fact that top and bottom face are generated independently
        GameObject obj = hit.collider.gameObject;
        // Skirting and cornice keep their own collider object. For anything else hit.transform is
        // the rigidbody's transform when there is one, so the owning object is used.
        if (!(obj.CompareTag("Skirting") || obj.CompareTag("Cornice")))
            obj = hit.transform.gameObject;
        return obj;
    }

    public static GameObject GetMainHitObject(RaycastHit hit)
    {
        return GetMainObject(GetHitObject(hit));
    }

    void SelectHit(RaycastHit hit, bool dontClose = false, bool isDoorAutoOpen = false, GameObject doorObj = null)
    {

        // This point will be then used to determine if you can't put something there.
        // Floor position limit does that for now.
        touchPosition = hit.point;



        Debug.Log("SelectObject");


        GameObject obj;

        if (doorObj == null)
        {
            obj = GetMainHitObject(hit);

            debugText.text = obj.name;

            var wallSide = obj.GetComponent<WallSide>();
            var wall = obj.GetComponent<Wall>();
            WallVec wallVec = null;
            if (wallSide != null)
                wallVec = wallSide.GetWallVec();
            else if (wall != null)
                wallVec = wall.wallVecs[0];

            if (wallVec != null)
                debugText.text += " " + $"{wallVec.ShortName()}, side {wallVec.sideIndex}";

            int viewid = -1;
            int ownerid = -1;

            var pView = obj.GetComponent<PhotonView>();
            if (pView != null)
            {
                viewid = pView.viewID;
                ownerid = pView.ownerId;
            }

            // Without a PhotonView the ID shown is for -1.
            debugText.text += ", ID " + Multiplayer.NetIdToString(viewid);

            // When we select a wallside, also show its wall's ID
            if (wallSide != null && wallSide.wall != null)
            {
                PhotonView wPView = wallSide.wall.GetComponent<PhotonView>();
                if (wPView != null)
                {
                    debugText.text += ", wallID " + Multiplayer.NetIdToString(wPView.viewID);
                }
            }

            // Show object's owner info
            if (pView != null && Multiplayer.isInRoom)
            {
                debugText.text += ", owner " + pView.ownerId;
            }

            Debug.Log(debugText.text);

            Utils.Log($" Select {obj.name} at {hit.point}, tri {hit.triangleIndex}, id {Multiplayer.NetIdToString(viewid)}, owner {ownerid}");
            if (wallSide != null)
            {
                Utils.Log($" Cornice {wallSide.cornice}");
                Utils.Log($" WallSide {(wallSide.cornice != null ? wallSide.cornice.wallSide.Name("f3") : "null")}");
            }

            var skirtingObj = obj.GetComponent<SkirtingObj>();
            if (skirtingObj != null)
            {
                Utils.Log($" Skirting {skirtingObj.skirting}");
                Utils.Log($" WallSide {skirtingObj.skirting.wallSide}");
            }
        }
        else
        {
            obj = doorObj;
        }


        // In VR every click is handled as an automatic door open, which skips the
        // opening-dimension handling below.
        if (vrRef.IsVR())
            isDoorAutoOpen = true;

        if (!isDoorAutoOpen)
        {
            if (obj.CompareTag("Door") || obj.CompareTag("Window") || obj.CompareTag("EmptyOpening"))
            {
                // The previous opening's dimensions are hidden only when a different object is
                // being selected.
                if (prevOpeningSelected != null && selectedObj != obj)
                {
                    ShowSelectedOpeningDimension(false);
                }

                prevOpeningSelected = GetOpening(obj);

            }
            else
            {
                ShowSelectedOpeningDimension(false);
            }
        }


        if (obj.CompareTag("Door"))
        {
            StartCoroutine(ClickOnDoor(obj, isDoorAutoOpen, dontClose));
        }
        else
        {
            previousDoorSelected = null;
            if (!vrRef.IsVR())
            {
                if (!IsRotationWidget(obj) && !bayWindowWidget.IsDepthWidget(obj))
                {
                    if (obj == markerWidget)
                    {
                        StandAt(obj.transform.position, 0f);
                    }
                    else if (CanStandOn(obj) && GetStairs(obj) == null)
                    {
                        // On handphones, handle double hit stands
                        StartCoroutine(ClickOnFloor(obj, hit.point));
                    }
                    // Marker widget only appears on floor only when you are walking and not wih the plan.
                    else if (obj.CompareTag("Wall"))
                    {

                        // Select the wall so that the back widgets can be set up
                        Select(obj);

                        // No matter what you hit, put a marker at the base of the wall parallel to the ground
                        var hitObj = GetHitObject(hit);
                        if (hitObj.CompareTag("WallPart") && Utils.StrNSame(hitObj.name, "Floor"))
                        {
                            // The marker goes to the hotspot's final position rather than the hit
                            // point.
                            PlaceMarkerAt(hotSpotHandler.finalPosition);
                        }
                    }
                    else
                    {
                        // select the target thing one way or another
                        SelectTarget(obj);
                    }
                }
            }
        }


    }


    // Stand by object On Double hit
    IEnumerator ClickOnFloor(GameObject obj, Vector3 pos)
    {
        hotSpotHandler.EvaluatePosition(pos, transform.eulerAngles, obj);
        touchPosition = hotSpotHandler.finalPosition;

        yield return new WaitForSeconds(doubleClickDuration);

        // Read again after the wait, because a second click starts another ClickOnFloor that
        // re-evaluates the hotspot at once. After a double click this holds the second click's
        // position.
        pos = hotSpotHandler.finalPosition;

        // On a double click two coroutines run. The first to wake handles it and sets
        // doubleClicked, and the second sees the flag, clears it and exits without acting.
        if (doubleClicked)
        {
            doubleClicked = false;
            yield break;
        }

        if (isDoubleClick)
        {
            isDoubleClick = false;
            doubleClicked = true;

            StandAt(pos, 0f);
            markerWidget.SetActive(false);
            onDeselect = true;

        }
        else
        {
            SelectTarget(obj);
            if (onDeselect)
            {
                markerWidget.SetActive(false);
            }
            else
            {
                PlaceMarkerAt(pos);
            }

        }

    }

    IEnumerator ClickOnDoor(GameObject obj, bool isDoorAutoOpen, bool dontClose)
    {
        yield return new WaitForSeconds(doubleClickDuration);

        // Same handshake as ClickOnFloor: the second coroutine of a double click only clears the
        // flag and stops.
        if (doubleClicked)
        {
            doubleClicked = false;
            yield break;
        }

        obj = GetMainObject(obj);
        Door doorScript = obj.GetComponent<Door>();

        if (isDoubleClick)
        {
            isDoubleClick = false;
            doubleClicked = true;
            if (doorScript != null)
            {
                doorScript.AutoOpenEnabled = false;
                doorScript.OpenOrClose();
            }

            CloseAllMenus();
            Deselect();
            onDeselect = true;
        }
        else if (doorScript != null)
        {
            if (isDoorAutoOpen == false)
            {
                SelectTarget(obj);

                doorScript.AutoOpenEnabled = false;

                // The first click on a newly selected door only records it and returns. The door
                // opens or closes on a later click once it matches the recorded one.
                if ((currentDoorSelected != null) && (currentDoorSelected != previousDoorSelected))
                {
                    previousDoorSelected = currentDoorSelected;
                    yield break;
                }

                if (dontClose)
                {
                    doorScript.Open();
                }
                else
                {
                    doorScript.OpenOrClose();
                }

                previousDoorSelected = null;

                CloseAllMenus();
            }
            else if (doorScript.AutoOpenEnabled)
            {
                if (dontClose)
                {
                    doorScript.Open();
                }
                else
                {
                    doorScript.Close();
                }
            }
        }
    }

    public static void EnableCollisionDetection(GameObject obj, bool enable)
    {
        if (obj != null)
        {
            // Enable collisions with other objects
            Rigidbody rb_wallside = obj.GetComponent<Rigidbody>();
            if (rb_wallside != null)
            {
                // Disabling physics also clears the shared colliding flag.
                if (!enable)
                    CameraController.self.isObjectColliding = false;
                rb_wallside.isKinematic = !enable;

                // Need to handle collider setting for stairs since they are non-convex meshing
                var stairs = CameraController.GetStairs(obj);
                if (stairs != null)
                {
                    var meshCollider = stairs.GetCollider();
                    if (meshCollider != null)
                    {
                        // Unity only lets a non-kinematic rigidbody use a convex MeshCollider, so
                        // the stairs collider is convex exactly while physics is enabled.
                        meshCollider.convex = enable;
                    }
                }
            }
        }
    }

    public GameObject GetObjectBeingDragged()
    {
        if (isDragAndDroppingPlaceObject || isMovingExistingObject)
        {
            return touchingObj;
        }
        return null;
    }

    // A function to be called before an object starts being 
    // selectable
    public void DropCurrentObjectIfNotSelected()
    {
        if (isDragAndDroppingPlaceObject)
        {
            // An object still being dragged in from the menu is removed rather than left placed.
            RemoveObject(touchingObj, false);
            Deselect();
        }

        DropObjectState();
    }
    // Use this function to set the drag and drop status of the object to 
    // be null
    public void DropObjectState()
    {
        highlighter.UpdateHighlight(null);
        isPlacingObject = false;
        isObjectOutOfBounds = false;
        isObjectColliding = false;
        isMovingExistingObject = false;
        isDragAndDroppingObject = false;

        // This is for soft body objects due to their nature
        this.GetComponent<Rigidbody>().isKinematic = false;
    }

    // A function called by the MenuDraggable to indicate when the object has been dropped
    public void InformDragObjectFinished()
    {
        DropObjectState();
        // After a drop, placing stays active only if the pointer is still over UI.
        isPlacingObject = IsOverUI();
    }

    // A function to be called by the MenuDraggable to indicate the application that this should
    // start dragging
    public void InformDragObject(string path)
    {
        // Make the camera controller's rigidbody kinematic while dragging
        this.GetComponent<Rigidbody>().isKinematic = true;

        // If it is an opening then create an orphan opening
        if (OpeningHandler.IsRelatedPath(path))
        {
            DeselectAndCreateOpening(path);
        }
        // Import it and start dragging
        else
        {
            ImportAndPickupPlaceobject(path);
        }

        isDragAndDroppingObject = true;

        // Give the initial object a visible state
        if (touchingObj != null)
        {
            touchingObj.SetActive(true);
        }


    }
    private void DeselectAndCreateOpening(string path)
    {
        Deselect();
        openingHandler.CreateOrphanOpening(path);
        openingHandler.FindGoodPlacement();
    }

    private void ImportAndPickupPlaceobject(string path)
    {
        // Imported objects are parented under the current storey.
        var importedObj = StartImportingObject(path, null, null, currentStorey.transform, true);
        var objInfo = importedObj.GetComponent<ObjectInfo>();
        if (objInfo != null)
        {
            objInfo.PickUp(true, true, false, true);
        }
    }

    /// <summary>
    /// Flags combine with |. FrontOnly is an alias of None, so the nearest hit is used.
    /// </summary>
    public enum RaycastOptions
    {
        None = 0,

        // If hit object is a selected object, then hit behind it.
        // Useful when placing objects so that the object being placed
        // doesn't collide with itself.
        IgnoreSelectedObj = 1 << 0,

        // Hit floor plane if nothing else was hit, or hit below the floor level
        HitFloorPlane = 1 << 1,

        SnapToWallEnds = 1 << 2,

        IgnoreWidgets = 1 << 3,

        // Only the nearest hit: no option
        FrontOnly = None,
    }

    // Returns false if nothing was hit (under the floor plane)
    public bool Raycast(Ray ray, out Vector3 hitPt, out GameObject hitObj,
        int layerMask, RaycastOptions options, float maxDist = Mathf.Infinity)
    {
        hitPt = Vector3.zero;
        hitObj = null;

        // Disable widgets if they intersected with the selection.
        var widgetsWereActive = widgetRoot.activeSelf;
        if ((options & RaycastOptions.IgnoreWidgets) != 0)
        {
            widgetRoot.SetActive(false);
        }

        // Disable the selected object's collider so that we can
        // raycast behind it
        Wall selectedWall = null;
        bool selectedObjWasActive = false;
        if (selectedObj != null)
        {
            selectedObjWasActive = selectedObj.activeSelf;
            if ((options & RaycastOptions.IgnoreSelectedObj) != 0)
            {
                // Special case for when a wall is selected so that we can
                // raycast behind the wall
                selectedWall = GetSelectedWall();
                if (selectedWall != null)
                {
                    selectedWall.SetActive(false);
                }
                else
                {
                    selectedObj.SetActive(false);
                }
            }
        }

        // The hit is taken while the widgets and selection are hidden. Everything is restored
        // before the result is examined, so the caller sees the scene unchanged.
        bool hitSomething = UnityEngine.Physics.Raycast(ray, out RaycastHit hit, maxDist, layerMask);

        // Reset disabled GameObjects
        if ((options & RaycastOptions.IgnoreWidgets) != 0)
        {
            widgetRoot.SetActive(widgetsWereActive);
        }

        // Restores the state recorded before the ray, not a fixed true, so an object that was
        // already inactive stays inactive.
        if (selectedObj != null && (options & RaycastOptions.IgnoreSelectedObj) != 0)
        {
            if (selectedWall != null)
            {
                selectedWall.SetActive(selectedObjWasActive);
            }
            else
            {
                selectedObj.SetActive(selectedObjWasActive);
            }
        }

        if (hitSomething)
        {
            hitObj = GetMainHitObject(hit);
            hitPt = hit.point;
        }

        // Hit the floor plane if nothing was hit or the hit is below the floor level
        if ((options & RaycastOptions.HitFloorPlane) != 0)
        {
            float floorY = GetStoreyElevation(null);
            // A hit below the floor counts as a miss. The ray is intersected with the plane y =
            // floorY (normal up, offset -floorY), e.g. floorY 3 gives the plane at height 3.
            if (!hitSomething || hitPt.y < floorY)
            {
                if (Utils.PlaneIsectLine(out hitPt, Vector3.up, -floorY, ray.origin, ray.direction, 0.001f))
                {
                    hitSomething = true;
                    // A null hitObj with a true result tells callers the point is on the bare
                    // floor plane. If the plane is not met, the earlier result stands.
                    hitObj = null;
                }
            }
        }

        return hitSomething;
    }

    public bool Raycast(Vector3 pixel, out Vector3 hitPt, out GameObject hitObj,
            int layerMask, RaycastOptions options = RaycastOptions.None, float maxDist = Mathf.Infinity)
    {
        var ray = cam.ScreenPointToRay(pixel);
        return Raycast(ray, out hitPt, out hitObj, layerMask, options, maxDist);
    }

    // for touches only
    bool IsOverGraphicRaycaster(UnityEngine.UI.GraphicRaycaster graphicRaycaster)
    {
        // True if any touch, not just the first, is over this raycaster's UI.
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);

            // Construct a pointer event data with the touch position
            PointerEventData pointerEventData = new PointerEventData(eventSystem: null)
            {
                position = touch.position
            };

            // Create a list to hold raycast results
            List<RaycastResult> raycastResults = new List<RaycastResult>();

            // Perform the raycast with the GraphicRaycaster
            graphicRaycaster.Raycast(pointerEventData, raycastResults);

            // Check if any result hits a UI element
            if (raycastResults.Count != 0)
            {
                return true;
            }
        }
        return false;
    }

    // for touches only
    bool IsOverGraphicRaycaster(UnityEngine.UI.GraphicRaycaster graphicRaycaster, out List<RaycastResult> results)
    {
        // results ends up with the hits of the first touch that hit UI. Otherwise it is empty,
        // including when there are no touches.
        results = new List<RaycastResult>();
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);

            // Construct a pointer event data with the touch position
            PointerEventData pointerEventData = new PointerEventData(eventSystem: null)
            {
                position = touch.position
            };

            // Create a list to hold raycast results
            results = new List<RaycastResult>();

            // Perform the raycast with the GraphicRaycaster
            graphicRaycaster.Raycast(pointerEventData, results);

            // Check if any result hits a UI element
            if (results.Count > 0)
            {
                return true;
            }
        }
        return false;
    }


    public bool IsOverUI()
    {
        int count = Input.touchCount;

        var eventSystem = EventSystem.current;
        // With no touches this checks the mouse pointer.
        if (count == 0)
        {
            return eventSystem.IsPointerOverGameObject();
        }
        // Check if the first touch is on an UI element
        else
        {
            if (IsOverGraphicRaycaster(newCanvasGr) || IsOverGraphicRaycaster(draggableCanvasGr))
            {
                return true;
            }

            for (int i = 0; i < count; i++)
            {
                var t = Input.GetTouch(i);
                if (eventSystem.IsPointerOverGameObject(t.fingerId))
                {
                    return true;
                }
            }
            return false;
        }
    }

    bool IsDoubleClick()
    {
        // E.g. doubleClickDuration 0.3 with clicks at 1.0 and 1.2 gives 0.2, a double click.
        // clickTime moves on every call, so a third click at 1.4 is a double click too.
        float d_click = Time.time - clickTime;
        isDoubleClick = false;
        if (d_click <= doubleClickDuration)
        {
            isDoubleClick = true;
        }
        clickTime = Time.time;

        return isDoubleClick;
    }

    public void CollisionCheck(GameObject selectedGameObject = null, bool setLastGoosPos = true)
    {
        GameObject temp = selectedGameObject ?? selectedObj;

        // The earlier value is kept so the highlight refreshes only when the out-of-bounds state
        // changes.
        var lastOOB = isObjectOutOfBounds;
        UpdateObjectOutOfBoundsValue();

        ObjectInfo objInfo = null;
        if (temp != null)
        {
            objInfo = temp.GetComponent<ObjectInfo>();
        }

        if (objInfo != null)
        {
            DebugCollisions(objInfo.name, objInfo);
        }


        if (objInfo != null)
        {
            // Out of bounds whenever the walls touched now differ from the walls the object is
            // snapped to.
            if (wallSideCollision1 != objInfo.snappedWall ||
                wallSideCollision2 != objInfo.snappedWall2 ||
                wallSideCollision3 != objInfo.snappedWall3)
            {
                isObjectOutOfBounds = true;
            }
        }
        if (objInfo != null)
        {
            // First check whether or not the objects are close enough to any side object
            if (CameraController.IsScaleWidget(touchingObj) || ObjectInfo.isResizingByResizeHandler)
            {
                if (objInfo.snapShape != null)
                    objInfo.snapShape.SnapToOtherObjects(objectCollisions, allowJump: false, isInteractive: true, startFromThisShape: false);

                // When a bench is hit just after being out of bounds, colliding is forced for up
                // to three frames (count 0, 1 and 2) so animations can show.
                if (objInfo.HasHitBench() && lastOOB && !isObjectColliding && collisionPauseFrameCount <= 2)
                {
                    collisionPauseFrameCount++;
                    // To allow animations to be put up 
                    isObjectOutOfBounds = true;
                    isObjectColliding = true;
                }
                else if (!lastOOB && !isObjectColliding && collisionPauseFrameCount > 2)
                {
                    collisionPauseFrameCount = 0;
                }

                if (!objInfo.HasHitBench() && CanSitOnKitchenSurface(objInfo) && !IsAllowedOnFloor(objInfo.gameObject))
                {
                    isObjectOutOfBounds = true;
                    isObjectColliding = true;
                }
            }

            // Any touching object not linked by a joiner puts this object out of bounds. One is
            // enough, so the loop stops there.
            for (int i = 0; i < objectCollisions.Count; ++i)
            {
                if (!objInfo.IsConnectedViaJoiner(objectCollisions[i]))
                {
                    isObjectOutOfBounds = true;
                    break;
                }
            }

            if (!isObjectOutOfBounds)
            {
                var room = objInfo.GetRoom();
                if (room != null && room.isInterior) // no gable/trapezoid top profiles for exterior rooms
                {
                    var ceilingMesh = Utils.GetObjectMesh(room.ceilingObj);

                    // Note: currently there is no distinction between 
                    // IsAllowedOnCeiling and IsAllowedOnWall in this code-path.
                    // That's because this path is avoided when an object hasBeenInWall.
                    // We could instead do a CanBeAttachedToCeiling, and avoid this code path.

                    if (ceilingMesh != null && objInfo.GetLocalBBox(out var objBoundingBoxMin, out var objBoundingBoxMax))
                    {
                        // Hit-test the object's XZ 'footprint'. The sample is the centre
                        // of the footprint.

                        // The footprint is descrbed by the bbox corners (y is ignored)
                        var p = (objBoundingBoxMin + objBoundingBoxMax) / 2;
                        // p is the footprint centre at the bottom of the box, moved to world space
                        // and then made relative to the storey floor.
                        p.y = objBoundingBoxMin.y;
                        p = objInfo.transform.TransformPoint(p);
                        p.y -= GetStoreyElevation(objInfo.storey);

                        // Point at the top of the object footprint
                        var sample = p;
                        // Sample is the top of the footprint centre: p raised by the local box
                        // height, e.g. box y from 0 to 2 raises it by 2.
                        sample.y += objBoundingBoxMax.y - objBoundingBoxMin.y;

                        bool isAllowedOnCeiling = IsAllowedOnCeiling(objInfo.gameObject) || (objInfo.GetColumn() != null);

                        // The 0.001 margin lets an object that only touches the ceiling stay in
                        // bounds.
                        if (!isAllowedOnCeiling &&
                            Utils.PtInMeshXZ(sample, ceilingMesh, out var ceilingY, out var ceilingN, eps: 0.001f)
                            && sample.y > ceilingY + 0.001f)
                        {
                            isObjectOutOfBounds = true;
                            isObjectColliding = true;
                            objInfo.Log("Resized up past ceiling");
                        }
                        else if (isAllowedOnCeiling || IsAllowedOnWall(objInfo.gameObject))
                        {
                            // p.y is relative to the storey elevation, so it is compared with the
                            // room's floor offset, with the same 0.001 margin.
                            if (p.y < room.floorHeightOffset - 0.001f)
                            {
                                isObjectOutOfBounds = true;
                                isObjectColliding = true;
                                objInfo.Log("Resized down past floor");
                            }
                        }
                    }
                }
            }
        }

        if (isObjectOutOfBounds != lastOOB)
        {
            highlighter.UpdateHighlight(temp);
        }
        // The last good position is recorded only while the object is in bounds.
        if (!isObjectOutOfBounds && setLastGoosPos)
        {
            //Wait until the snapping stage to check if the object is out of bounds
            SetLastGoodPos(temp);
        }

    }
}
