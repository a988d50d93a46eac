using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using TMPro;

//--------------------------------------------------------------------------------
public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
	//--------------------------------------------------------------------------------
	void StartTouchMove(Vector3 pixel)
	{
        // Defaults to up for every touch. Only a scale drag on an object sitting on a wall side
        // replaces it.
        touchingNormal = Vector3.up;

		Wall newWall = null;

		// Touching while in create-wall mode (shift key) means trying to drag out a new wall
		if (Input.GetKey (KeyCode.LeftShift) ||
            Input.GetKey (KeyCode.RightShift) ||
            wantNewWall)
		{
			Vector3 hitPt;
			GameObject obj;
            if (Raycast(pixel, out hitPt, out obj,
                ArchitecturalLayerMask, RaycastOptions.FrontOnly, Mathf.Infinity))
            {
                // If we hit anything, raycast to the storey level
                {
                    // A plane with normal up and distance -storeyElevation is the horizontal plane
                    // y = storeyElevation. The start point is replaced when the touch began on
                    // nothing or below the storey floor.
                    float storeyElevation = GetStoreyElevation();
                    Ray ray = cam.ScreenPointToRay(ApexTouch.startTouchPos);
                    if (touchingObj == null || startHitPt.y < storeyElevation)
                        Utils.PlaneIsectLine(out startHitPt, Vector3.up, -storeyElevation, ray.origin, ray.direction);
                }

                wantNewWall = false;

                // If we touched something other than a join handle, and not a click on an existing joint
                Wall refWall = null;
                if (touchingObj != null)
                {
                    // Starting on an end widget anchors the new wall at that joint of the selected
                    // wall instead of at the raw hit.
                    if (touchingObj == startWallWidget && selectedObj != null)
                    {
                        refWall = GetSelectedWall();
                        if (refWall != null)
                            startHitPt = refWall.startPt;
                    }
                    else if (touchingObj == endWallWidget && selectedObj != null)
                    {
                        refWall = GetSelectedWall();
                        if (refWall != null)
                            startHitPt = refWall.endPt;
                    }
                    else
                    {
                        refWall = GetSelectedWall(touchingObj);
                    }
                }

                // If new wall too small, don't create
                Vector2 offset = Utils.To2D(hitPt) - Utils.To2D(startHitPt);
                if (refWall != null)
                {
                    // Against an existing wall, only the drag component across that wall counts
                    // toward the length. With the wall along x, an offset of (0.3, 0) has a dot of
                    // 0 with normal (0,1), so it is too short however far it goes.
                    Vector2 wallNormal = Utils.To2D(refWall.wallVecs[0].GetNormal(startHitPt));
                    if (Mathf.Abs(Vector2.Dot(offset, wallNormal)) < minNewWallLength3D)
                    {
                        // wantNewWall stays set, so TouchMove calls back in here on every move
                        // until the drag is long enough.
                        wantNewWall = true;
                        return;
                    }
                }
                else if (offset.magnitude < minNewWallLength3D)
                {
                    wantNewWall = true;
                    return;
                }

                // Debug logging
                if (this.wallSketchLoggingEnabled)
                {
                    Utils.DebugDrawCube(startHitPt, Color.green, 10.0f, null, 0.05f);
                    Utils.DebugDrawCube(hitPt, Color.red, 10.0f, null, 0.05f);
                }

                // Create new wall and treat new wall endPt as a touchingObj
                newWall = Wall.CreateWall (startHitPt, hitPt, -1.0f, 2.4f);
                // Snap the startPt (from being sketched) to be square with the first wall
                newWall.startJoint.Move(newWall.startPt, true, null);
                newWall.InheritMaterialsAtStart();
                // Setting movingJoint here hands the new wall's end joint to the joint-drag branch
                // below in this same call.
                movingJoint = newWall.endJoint;

                // We select left side of the new wall.
                Select(newWall.firstSide.gameObject);

                UpdateWallWidgets();
            }
		}
		
		// If touching one of our joint control boxes
		if (movingJoint != null || IsWallWidget(touchingObj))
		{
            // float.MaxValue in x marks that no move-wall position has been recorded yet.
            // TouchMove stores the first hit and only moves the wall from the second event on.
            prevTouchPos.x = float.MaxValue;

            SelectionMenuDelegate3D.Instance.OnPickupSelectedObject();

            Wall selWall = GetSelectedWall();

            // Drag a wall end widget of the selected wall
            if (movingJoint == null && selWall != null)
            {
                if (touchingObj == startWallWidget)
                    movingJoint = selWall.startJoint;
                else if (touchingObj == endWallWidget)
                    movingJoint = selWall.endJoint;
            }

            // Drag an existing wall
            if (movingJoint != null)
            {
                startHitPt = movingJoint.pt;
                // The argument is false only for a wall created in this call, so fresh and
                // existing walls start their move differently.
                movingJoint.StartMove(newWall == null);
            }
            else if (touchingObj == moveWallWidget) // Drag after clicking widget
            {
				GameObject hitObj;
                Raycast(pixel, out startHitPt, out hitObj, ArchitecturalLayerMask);

				Wall.StartMoveWall();
            }
		}
		else if (IsRotationWidget(touchingObj) && selectedObj != null)
		{
			rotationWidget.GetComponent<RotationWidget>().Grab ();

			ObjectInfo info = selectedObj.GetComponent<ObjectInfo>();
            if (info != null)
            {
                UndoAction.Add(UndoType.RotateObject, selectedObj);
                // The selected object must have a parent, or reading parent.gameObject throws.
                touchingParent = selectedObj.transform.parent.gameObject;
                touchingCanSitOnParent = true;
                info.PickUp(true, true, false, true); // no CollisionCheck - because testing an old config
                SelectionMenuDelegate3D.Instance.OnPickupSelectedObject();
            }
        }
		else if (IsScaleWidget(touchingObj))
		{
            if (selectedObj != null)
            {
                ObjectInfo info = selectedObj.GetComponent<ObjectInfo>();
                if (info != null)
                {
                    UndoAction.Add(UndoType.ResizeObject, selectedObj, 512);
                    touchingParent = selectedObj.transform.parent.gameObject;
                    WallSide parentWallSide = touchingParent.GetComponent<WallSide>();
                    touchingNormal = Vector3.up;
                    if (parentWallSide != null)
                    {
                        touchingNormal = parentWallSide.GetNormal(selectedObj.transform.position);
                    }
                    // touchingCanSitOnParent is set for the same reason as the comment above: a
                    // bigger hole is allowed.
                    touchingCanSitOnParent = true; // no use checking if won't fit, it is allowable to make hole bigger
                    info.PickUp(true, true, false, true);

					// Remove holes in box collider when scaling
					info.RemoveHoles ();

                    // Remove highlight too
                    if (highlighter.IsObjectHighlighted(selectedObj))
                    {
                        highlighter.UpdateHighlight(selectedObj, true);
                    }

                    scaleWidget.StartScaling();
                }
            }

            // This runs even with nothing selected.
            scaleWidget.StartOpeningScaling();
        }
		else if (bayWindowWidget.IsDepthWidget(touchingObj))
		{
			// Nothing to do here for bayWindow depthWidget
		}
        else if (touchingObj != null && touchingObj == selectedObj && CanMove(touchingObj))
        {
            Opening opening = GetOpening(touchingObj);
            ObjectInfo info = touchingObj.GetComponent<ObjectInfo>();
            if (info != null) // Moving an object on a wall
            {
                // Newly created items get no move undo entry. Openings get UndoType.Unknown for
                // the same reason.
                if (!this.createdNewItem)
                {
                    UndoAction.Add(UndoType.MoveObject, touchingObj);
                }
                info.PickUp(true, true, false, true); // don't set walls when touching - so collision test keeps curren state
                // The grab offset keeps the point under the finger fixed relative to the object's
                // base while dragging.
                touchingObjPixelOffset = info.GetPixelOffsetToBase(pixel);
            }
            else if (opening != null)
            {
                UndoType undoType = UndoType.Unknown;
                if (!this.createdNewItem)
                    undoType = UndoType.MoveOpening;
                opening.StartChanging(undoType);
                MainSystem.inBayObjects.OnStartMove(opening.bay);
                touchingObjPixelOffset = Vector3.zero;
            }

            // Widgets are hidden while the object itself is being dragged.
            rotationWidget.SetActive(false);
            scaleWidget.gameObject.SetActive(false);

            SelectionMenuDelegate3D.Instance.OnPickupSelectedObject();
		}
	}

	//--------------------------------------------------------------------------------
	void TouchMove (Vector3 pixel, Vector3 delta)
    {
        // If we are sketching a new wall
        if (wantNewWall)
        {
            // Sketching retries on each move event. While the drag is still shorter than the
            // minimum, no other drag handling runs.
            StartTouchMove(pixel);
			// If we didn't go in to sketching mode
            if (wantNewWall)
                return;
        }

        if (MovingRoom.IsMoving())
        {
            Ray ray = cam.ScreenPointToRay(pixel);
            float storeyElevation = GetStoreyElevation();
            Vector3 hitPt;
            if (Utils.PlaneIsectLine(out hitPt, Vector3.up, -storeyElevation, ray.origin, ray.direction))
            {
                MovingRoom.MoveRooms(hitPt);
            }
        }
        // If we are sketching a wall
        else if (movingJoint != null)
        {
            Wall selWall = GetSelectedWall();
            if (selWall != null)
            {
                Ray ray = cam.ScreenPointToRay(pixel);
                float storeyElevation = GetWallWidgetElevation();
                Vector3 hitPt;
                if (Utils.PlaneIsectLine(out hitPt, Vector3.up, -storeyElevation, ray.origin, ray.direction))
                {
                    // The snap distance is given in screen centimetres and converted to world
                    // units at the depth of the hit, so snapping feels the same at any zoom.
                    float snapDist = ScreenCMToWorld(moveHandleSnapDistCM, hitPt);
                    movingJoint.Move(hitPt, true, null, true, snapDist);
                    UpdateWallWidgets();
                }
            }
        }
        else if (touchingObj == moveWallWidget)
        {
            Wall selWall = GetSelectedWall(); // If we are touching a move widget, there is a selWall
            if (selWall != null)
            {
                Ray ray = cam.ScreenPointToRay(pixel);
                float storeyElevation = GetWallWidgetElevation();
                Vector3 hitPt;
                if (Utils.PlaneIsectLine(out hitPt, Vector3.up, -storeyElevation, ray.origin, ray.direction))
                {
                    if (prevTouchPos.x == float.MaxValue) // First touch
                    {
                        prevTouchPos = hitPt;
                    }
                    else
                    {
                        // MoveWall returns the new reference point. When it returns null, the
                        // early return also skips UpdateSelectedDimensions.
                        Vector3? pos = selWall.MoveWall(hitPt, prevTouchPos);
                        if (pos.HasValue)
                        {
                            prevTouchPos = pos.Value;
                        }
                        else
                        {
                            // If wall is not moved for some reason, then do nothing
                            return;
                        }
                    }
                }
            }
        }
        else if (bayWindowWidget.IsDepthWidget(touchingObj))
        {
            bayWindowWidget.ApplyDepthOffset(pixel);
        }
        else if (IsWidget(touchingObj)) // Widgets
        {
            // The collision state is reset before every widget drag step.
            CollisionCheck(null, true); // reset
            EnableCollisionDetection(selectedObj, true); // was turned off for move handles
            ObjectInfo info = GetObjectInfo(selectedObj);
            if (IsRotationWidget(touchingObj))
            {
                Ray ray = cam.ScreenPointToRay(pixel);
                Vector3 hitPt;
                // Rotation is measured on the horizontal plane at the height of the first hit.
                if (Utils.PlaneIsectLine(out hitPt, Vector3.up, -startHitPt.y, ray.origin, ray.direction))
                {
                    // Get widget center
                    {
                        Vector2 offset2D;
                        Vector3 min, max;
                        Utils.GetBBox(this.rotationWidget, out min, out max);
                        Vector3 c = (min + max) / 2;
                        Vector2 offset1 = new Vector2(startHitPt.x - c.x, startHitPt.z - c.z);
                        offset2D = new Vector2(hitPt.x - c.x, hitPt.z - c.z);
                        // Vector2.Angle is unsigned (0 to 180), so the winding test supplies the
                        // sign. For example, with the widget centre at the origin, a start of
                        // (1,0) and a current point of (0,1) give 90 degrees, negated unless the
                        // turn counts as clockwise.
                        float angle = Vector2.Angle(offset1, offset2D);
                        if (!Utils.IsClockwise(offset1, offset2D))
                        {
                            angle = -angle;
                        }
                        // The rotation is rebuilt each frame from the touch start rather than
                        // added to the current angle, so per-frame errors never accumulate.
                        angle += startAngle; // Offset by the angle at the start of the touch
                        if (info != null)
                        {
                            info.SetAndSnapAngle(angle, false);
                        }
                    }
                }

                isMovingExistingObject = true;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(pixel);
                scaleWidget.DoScaling(ray);
                scaleWidget.DoOpeningScaling(ray);
                ShowSelectedOpeningDimension(true);

                // We can resize window and widget and its opening together
                SelectionMenuDelegate3D.Instance.UpdateResizeData();
            }
        }
        else if (touchingObj == selectedObj && touchingObj != null && CanMove(touchingObj))
        {
            AttachObjectToMouse();
            isMovingExistingObject = true;
        }
        // If in aerial mode, orbit around the storey
        else if (aerialMode && currentStorey != null)
        {
            // Orbit
            Vector3 angles = transform.eulerAngles;
            // A drag across the full screen height turns by the vertical field of view. With a 60
            // degree fov on a 1080-pixel screen, a delta of 540 turns 30 degrees. The aerial orbit
            // and the free rotation below use opposite signs.
            angles.x -= delta.y / Screen.height * cam.fieldOfView;
            angles.y += delta.x / Screen.width * GetFovX();
            // Allow near overhead, but not overhead
            if (angles.x > 85 && angles.x <= 180)
                angles.x = 85;
            else if (angles.x < 275 && angles.x >= 180)
                angles.x = 275;
            // Roll is forced to zero so orbiting never tilts the horizon.
            angles.z = 0;
            transform.eulerAngles = angles;

            // Move camera back to aerial position
            {
                Vector3 storeyCenter;
                Vector3 min, max;
                Utils.GetBBox(currentStorey.gameObject, out min, out max);
                // The bounding box height is replaced by the floor and ceiling elevations so the
                // orbit centre sits at mid-storey height.
                max.y = currentStorey.GetCeilingElevation();
                min.y = currentStorey.GetElevation();
                storeyCenter = (min + max) / 2;

                // Move aerial camera to look at building
                float curCamDist = (transform.position - storeyCenter).magnitude;
                Vector3 camOffset = transform.forward;
                // The camera keeps its current distance and is placed back along its new forward,
                // so it keeps facing the storey centre.
                storeyCenter -= camOffset * curCamDist;

                SetCamPos(storeyCenter);
            }

            Wall refWall = GetSelectedWall();
            if (refWall != null)
            {
                SelectElementFreeViewHandler freeView = SelectionMenuManager.Instance.currentViewHandler as SelectElementFreeViewHandler;
                if (freeView != null)
                {
                    freeView.UpdateWallThicknessIcons(refWall);
                }
            }

            // Done panning and orbiting a moment ago
            this.aerialPitch = angles.x;
            this.cameraStoreyPosition = this.transform.position;
        }
        // If we are moving fast by mouse
        else if (moveMode)
        {
            // Y-axis rotation with horizontal mouse movement
            Vector3 angles = transform.eulerAngles;
            Vector3 forward = cam.transform.forward;
            // Near level pitch, forward is flattened so moving by mouse does not change camera
            // height.
            if (angles.x < this.snapCamAngle || angles.x > 360 - this.snapCamAngle)
            {
                forward.y = 0;
                forward.Normalize();
            }
            // The turn uses the offset from the touch start, not the frame delta, so holding the
            // mouse off-centre keeps turning on every event.
            angles.y += (pixel.x - ApexTouch.startTouchPos.x) * pixelTurnSpeed / Screen.width;
            transform.eulerAngles = angles;

            {
                // This guards the division by deltaTime below against a zero-length frame.
                if (Time.deltaTime > 0)
                {
                    // Stable for between 60 and 30 FPS. Any lower then too slow.
                    Vector3 v = forward * (pixel.y - ApexTouch.startTouchPos.y) * mouseMoveSpeed /
                        Screen.height / Time.deltaTime;
                    SetTargetVelocity(v);
                }
            }
        }
		else // Otherwise we are rotating the camera around
		{
			// A running rotation animation is cancelled so it cannot override the manual rotation.
			if(camRotAnim.IsActive())
				camRotAnim.Cancel();
			Vector3 angles = transform.eulerAngles;
            angles.x += delta.y / Screen.height * cam.fieldOfView;
			angles.y -= delta.x / Screen.width * GetFovX();

			// Allow near overhead, but not overhead
			if (angles.x > 85 && angles.x <= 180)
				angles.x = 85;
			else if (angles.x < 275 && angles.x >= 180)
				angles.x = 275;

			transform.eulerAngles = angles;

			Wall refWall = GetSelectedWall();
			if(refWall != null)
			{
				SelectElementFreeViewHandler freeView = SelectionMenuManager.Instance.currentViewHandler as SelectElementFreeViewHandler;
				if(freeView != null)
				{
					freeView.UpdateWallThicknessIcons(refWall);
				}
			}
		}

		// This runs after every branch except the early returns above.
		UpdateSelectedDimensions();
	}

	//--------------------------------------------------------------------------------
	void EndTouchMove(Vector3 pixel, Vector3 delta)
    {
        snapOpening.EndTouchDraw();

        // Clearing wantNewWall stops a sketch that never reached the minimum length from carrying
        // into the next touch.
        wantNewWall = false;

        // If we were moving rooms
        if (MovingRoom.IsMoving())
        {
            MovingRoom.EndMovingRooms();
        }
        else if (movingJoint != null)
        {
			// Release movingJoint
            WallJoint.EndMove(true);
			movingJoint = null;
            SelectionMenuDelegate3D.Instance.OnDropSelectedObject();
        }
        else if (touchingObj == moveWallWidget)
        {
            Wall.EndMoveWall();
            SelectionMenuDelegate3D.Instance.OnDropSelectedObject();
        }
        // Else if we were touching some other widget, tell it we finished touching it
        else if (IsRotationWidget(touchingObj))
        {
            ObjectInfo objectInfo = null;
            if (selectedObj != null)
            {
                objectInfo = selectedObj.GetComponent<ObjectInfo>();
            }

            if (objectInfo != null)
            {
                // This matches the PickUp in StartTouchMove, using the parent recorded there.
                objectInfo.PutDown(touchingParent, true, true); // picked up in StartTouchMove
                if (objectInfo.snappedWall != null)
                {
                    objectInfo.RequestGeometryUpdate(false);
                }
            }
        }
        else // Not moving an existing object in particular
        {
            if (touchingObj != null && touchingObj == selectedObj && CanMove(touchingObj))
            {
                ObjectInfo info = touchingObj.GetComponent<ObjectInfo>();
                if (info != null) // picked up in StartTouchMove
                    info.PutDown(touchingParent, true, true);
                Opening opening = GetOpening(touchingObj);
                if (opening != null)
                {
                    ResizeHandler.ResetOpeningResizeInitialization(opening);
                    opening.EndChanging();
                    MainSystem.inBayObjects.OnEndMove();
                }
            }
            else
            {
                // Make sure menu is up-to-date, for instance in case user was dragging holes that pushed
                // the a finished building and room size over the limit, but the menu has ongoing counters
                SelectionMenuDelegate3D.Instance.UpdateResizeData();
            }
        }

        // Outside VR, a pitch more than about half a degree off level triggers auto-levelling
        // after each drag.
        if (!this.vrRef.IsVR())
        {
            if (!Utils.AlmostZero(transform.eulerAngles.x, 0.5f))
            {
                settings.ApplyAutoLeveling();
            }
        }

        if (IsScaleWidget(touchingObj))
        {
            ObjectInfo scaled = selectedObj != null ? selectedObj.GetComponent<ObjectInfo>() : null;
            if (scaled != null) // picked up in StartTouchMove
                scaled.PutDown(touchingParent, true, true);
            // Let collision detection be triggered again
            collisionPauseFrameCount = 0;
            // Scale drags return here, so the opening cleanup below does not run for them.
            return;
        }

        if (prevDraggedOpening != null)
        {
            if (this.createdNewItem)
            {
                // Final move set for distance lines to update
                prevDraggedOpening.OnCreationComplete();
            }

            // OK to call even while new window mode in order to hide distance lines
            prevDraggedOpening.ShowDistanceLinesFromWall(false, 0);
            prevDraggedOpening = null;
        }
    }

    public bool HasTouchMoved(Vector2 distMoved)
    {
        float minDist = minMoveDistanceSq;
        if (ApexTouch.numTouches > 0)
        {
            // While touches are active, the squared threshold is multiplied by 4, which doubles
            // the linear distance. For example, a squared threshold of 25 (5 pixels) becomes 100
            // (10 pixels).
            minDist *= 4f;
        }
        return distMoved.sqrMagnitude > minDist;
    }

    //--------------------------------------------------------------------------------
    void DoSingleTouch(Vector2 pixel, Vector2 delta, bool newTouch)
    {
        // isNewTouch is set even while placing, so DoSingleTouchEnd still handles the drop.
        if (newTouch)
            isNewTouch = true;
        if (isPlacingObject)
            return; // If in placement mode do not process touches!
        if (newTouch)
        {
            abortTouch = false;
            hasMoved = false;

            // All per-touch state is reset at the start of each touch so nothing leaks from the
            // previous drag.
            touchingObj = null;
            touchingParent = null;
            touchingCanSitOnParent = true;
            touchingCanSnapToParent = false;
            touchingLastGoodParent = null;
            touchingLastGoodSnap = null;
            touchingLastGoodSnap2 = null;
            touchingLastGoodSnap3 = null;
            movingJoint = null;
            wantNewWall = false;
            debugText.text = "";
            isOverUI = IsOverUI();
        }
        // Returning here keeps hasMoved false, so a touch that began over UI or with a list
        // browser open is ignored for its whole length.
        if (!hasMoved && (isOverUI || listBrowser != null))
            return;
        if (abortTouch)
            return;

        if (newTouch)
        {
            // Store, so if changes during drag, it can't confuse later
            moveMode = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));

            // Hits are taken from the touch start position, not the current pixel.
            Ray ray = cam.ScreenPointToRay(ApexTouch.startTouchPos);

            RaycastHit hit = new RaycastHit();
            bool didHit = false;

            //Checking which widget is being touched
            GameObject widgetBeingTouched = null;

            // Widgets are tested in a fixed priority order (scale, move wall, start, end,
            // rotation), and the first hit stops the rest.
            if (!didHit && scaleWidget.gameObject.activeSelf)
            {
                didHit = Utils.RaycastOneObject(ray, scaleWidget.transform, out hit);
            }
            if (!didHit && moveWallWidget.gameObject.activeSelf)
            {
                didHit = Utils.RaycastOneObject(ray, moveWallWidget.transform, out hit);
            }
            if (!didHit && startWallWidget.gameObject.activeSelf)
            {
                didHit = Utils.RaycastOneObject(ray, startWallWidget.transform, out hit);
            }
            if (!didHit && endWallWidget.gameObject.activeSelf)
            {
                didHit = Utils.RaycastOneObject(ray, endWallWidget.transform, out hit);
            }
            if (!didHit && rotationWidget.activeSelf)
            {
                if (!didHit && selectedObj != null)
                {
                    // The rotation widget wins only if its hit is nearer than the selected
                    // object's surface. If only the object is hit, didHit stays true with the
                    // object as the hit.
                    float oldDist = Mathf.Infinity;
                    RotationWidget scriptRotationWidget = rotationWidget.GetComponent<RotationWidget>();
                    didHit = Utils.RaycastOneObject(ray, selectedObj.transform, out hit, oldDist);
                    if (didHit)
                        oldDist = hit.distance;
                    RaycastHit scriptRotationHit;
                    if (scriptRotationWidget.Raycast(ray, out scriptRotationHit, oldDist))
                    {
                        didHit = true;
                        hit = scriptRotationHit;
                        widgetBeingTouched = scriptRotationWidget.gameObject;
                    }
                }
            }

            if (!didHit)
            {
                // The general scene raycast runs only when no widget was hit.
                didHit = Physics.Raycast(ray, out hit);
            }

            if (didHit)
            {
                if (widgetBeingTouched == null)
                {
                    widgetBeingTouched = GetHitObject(hit);
                }

                touchingObj = GetMainObject(widgetBeingTouched);

                if (touchingObj != null)
                {
                    touchingParent = touchingObj.transform.parent.gameObject;
                    // If we are touching a widget, get selected object's parent wall instead
                    if (IsWidget(touchingObj) && selectedObj != null)
                    {
                        touchingParent = selectedObj.transform.parent.gameObject;
                    }

                    SetLastGoodPos();
                    startHitPt = hit.point;
                    if (selectedObj != null)
                        startAngle = selectedObj.transform.eulerAngles.y;
                    Utils.Log("Touching " + touchingObj.name + " at " + hit.point);
                    // This highlight is reverted in DoSingleTouchEnd.
                    if (IsWallWidget(touchingObj))
                        Utils.SetObjectMaterial(touchingObj, scaleWidget.highlightMaterial, true);
                }
            }
        }

        // If the touch is a move that we care about
        if (!hasMoved && HasTouchMoved(pixel - ApexTouch.startTouchPos))
        {
            hasMoved = true;
            StartTouchMove(pixel);
        }

        if (hasMoved)
        {
            TouchMove(pixel, delta);
        }
    }

    //--------------------------------------------------------------------------------
    void DoSingleTouchEnd(Vector2 pixel, Vector2 delta)
    {
        // IsDoubleClick is called before the early return so it sees every release.
        IsDoubleClick();
        // An end with no matching start is ignored. Clearing the flag also ignores a repeated end.
        if (!isNewTouch)
            return;
        isNewTouch = false;

        if (touchingObj != null && IsWallWidget(touchingObj))
            Utils.SetObjectMaterial(touchingObj, scaleWidget.normalMaterial, true);
        if (isPlacingObject)
        {
            // Dropping the item being placed
            isOverUI = IsOverUI();
        }

        // Releases over UI only reset the flag. While placing, the flag is re-read at release
        // because the drop location decides it.
        if (isOverUI)
        {
            isOverUI = false;
            return;
        }

        scaleWidget.isUsingScaleWidget = false;

        if (isTapDroppingPlaceObject)
		{
			AttachObjectToMouse();
		}
        DropDraggable.DoDropAndResetMenu();

        // The drop can block any further handling of this release.
        if (!DropDraggable.isOtherActionAllowed)
        {
            return;
        }

        if (toolbar.IsSelected)
        {
            // Close everything! Otherwise an automatically opened menu can prevent first drag of wall endpoint
            toolbar.CloseAllMenusExcept(Toolbar.placeObjectsMenu);
        }

        // Drags finish in EndTouchMove, so only taps reach the selection code below.
        if (hasMoved)
        {
            EndTouchMove(pixel, delta);
            return;
        }

        // Selection and deselection via tap only.
        {
            RaycastHit hitInfo;

            // Trying to tap on a new object to select it?
            if (Physics.Raycast(cam.ScreenPointToRay(pixel), out hitInfo, Mathf.Infinity, SceneLayerMask))
            {
                // The Control key state at release decides multi-select for this tap.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    multiSelectMode = true;
                }
                else
                {
                    multiSelectMode = false;
                }

                // Try selecting either way (it may have have dropped an earlier object)
                SelectHit(hitInfo);

                if (selectedObjs.Count == 0)
                {
                    multiSelectMode = false;
                    return;
                }
            }
            // Tapping on nothing deselects all
            else
            {
                debugText.text = "Tap " + pixel;
                Deselect();
            }
        }
    }

    //--------------------------------------------------------------------------------
    public void ApplySingleCB()
    {
        // Unlike SetApplyTo, these setters change the scope without refreshing highlights.
        mApplyTo = ApplyTo.SINGLE;
    }
    //--------------------------------------------------------------------------------
    public void ApplyRoomCB()
    {
        mApplyTo = ApplyTo.ROOM;
    }
    //--------------------------------------------------------------------------------
    public void ApplyLevelCB()
    {
        mApplyTo = ApplyTo.STOREY;
    }
    //--------------------------------------------------------------------------------
    public void ApplyBuildingCB()
    {
        mApplyTo = ApplyTo.BUILDING;
    }
    //--------------------------------------------------------------------------------
    public void SetApplyTo(ApplyTo value)
    {
        // Same value does nothing. Otherwise old highlights are cleared before the scope changes,
        // then recomputed for the new scope.
        if (value != mApplyTo)
        {
            highlighter.ClearHighlightedObjects();
            multiSelectMode = false;
            mApplyTo = value;
            highlighter.HighlightSimilarObjects();
        }
    }

    //--------------------------------------------------------------------------------
    public bool IsArchitrave(GameObject obj, int index = -1)
    {
        // An index of -1 matches any architrave. That path never calls GetArchitraveIndex, so the
        // two methods do not recurse.
        if (!obj.CompareTag("Architrave"))
            return (false);
        if ((index >= 0) && (GetArchitraveIndex(obj) != index))
            return (false);
        return (true);
    }
    //--------------------------------------------------------------------------------
    public int GetArchitraveIndex(GameObject obj)
    {
        if (!IsArchitrave(obj))
            return (-1);

        // The index is the first run of digits in the name; for example, "Architrave12" gives 12.
        // The result is -1 when the object is not tagged or the name has no digits.
        int start = Utils.SkipToDigit(obj.name, 0);
        int at = start;
        int index = Utils.ReadInt(obj.name, ref at);
        if (at == start)
            return (-1);

        return (index);
    }

    // Show dimension between opening bottom and floor, and opening top and and ceiling, when selected
    //--------------------------------------------------------------------------------
    public void ShowSelectedOpeningDimension(bool show)
    {
        // Sketch mode never shows or hides these dimensions.
        if (this.sketchMode)
        {
            return;
        }

        // Hide dimension of last selected one if user hit tap on different one or on empty space
        if (!show && prevOpeningSelected != null)
        {
            prevOpeningSelected.ShowSizeOfOpening(show);
            prevOpeningSelected = null;
        }
        else if (!show && prevObjectInfoSelected != null)
        {
            prevObjectInfoSelected.ShowSeparationDimensions(show);
            prevObjectInfoSelected = null;
        }
        else
        {
            Opening opening = GetOpening();
            if (opening != null)
            {
                Transform transform = GetCameraTransform();
                // The sizes are drawn on whichever wall side the camera is on.
                int side = opening.wall.WhichSideIsPointOn(transform.position, selectedObj.transform.position);
                opening.ShowSizeOfOpening(show, side);
                prevOpeningSelected = opening;
            }

            ObjectInfo info = GetObjectInfo();
            if (info != null)
            {
                info.ShowSeparationDimensions(show);
                prevObjectInfoSelected = info;
            }
        }
    }

    //--------------------------------------------------------------------------------
    public void UpdateSelectedDimensions()
    {
        Opening refObj = GetOpening();
        // Labels are refreshed only for dimensions marked updateOnly.
        if ((refObj != null) && (refObj.dimensions != null) && (refObj.dimensions.updateOnly))
        {
            refObj.dimensions.UpdateDimensionLabels();
            refObj.dimensions.UpdateLineMeasurements();
        }

        ObjectInfo objInfo = GetObjectInfo();
        if (objInfo != null && objInfo.dimensionLines != null && objInfo.dimensionLines.updateOnly)
        {
            objInfo.dimensionLines.UpdateDimensionLabels();
            objInfo.dimensionLines.UpdateLineMeasurements();
        }
    }

	//--------------------------------------------------------------------------------
	public Storey CopyStorey(string storeyName, Storey storey,
                             bool copyInteriorWalls = true, bool copyDoors = true, bool copyWindows = true)
    {
        // currentStorey may deselect when last wall is deleted, so let storey be null
        {
            // A null storey falls back to the current one.
            if (storey == null)
                storey = this.currentStorey;
        }

        // The storey is copied by serialising it to memory and reading it back as a paste.
        // Exclusion bits: 4 is the ceiling, 1 doors, 2 windows.
        ApexFormat square = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
        square.exclusionFlags = 4; // Exclude the ceiling, since new one created automatically 
        if (!copyDoors)
            Utils.SetBits(ref square.exclusionFlags, 1); // Exclude doors
        if (!copyWindows)
            Utils.SetBits(ref square.exclusionFlags, 2); // Exclude windows

        // No pre-scan for square, as we aren't using the found max/min
        if (!square.StartSave(null))
            return null;
        // Writes storey walls only
        if (!square.WriteObject(storey.gameObject, 2048, false))
        {
            // The writer is closed on failure before returning null.
            square.Close();
            return null;
        }
        byte[] data = square.Close();
        // Read back contents
        if (!square.StartLoad(ref data, "Copying storey"))
            return null;
        square.Read(ReadType.Paste);
        // This relies on the pasted storey being the highest one after the read.
        Storey newStorey = Storey.highest; // Assume only 1 storey was loaded in, these are the interiors
        newStorey.ChangeName(storeyName); // Not a floorName, always an interior
        square.Close();

        if (copyInteriorWalls == false)
        {
            // Walls are collected first and deleted afterwards so the linked list is not changed
            // while it is walked.
            List<Wall> deleteWalls = new List<Wall>();
            // Loop all the interior walls from the storey and make sure it is in deleteWalls
            for (Wall nextWall = newStorey.firstWall; nextWall != null; nextWall = nextWall.nextWall)
            {
                if (!nextWall.HasExteriorSide())
                {
                    deleteWalls.Add(nextWall);
                }
            }

            // Go thru all the deleted walls and just delete them
            for (int index = 0; index < deleteWalls.Count; index++)
            {
                Wall.DeleteWall(deleteWalls[index], true, false);
            }
        }
        return newStorey;
    }

    //--------------------------------------------------------------------------------
    public Storey GetStorey(string storeyName)
    {
        // The walk runs from highest to lowest and returns the first exact, case-sensitive name
        // match, or null.
        for (Storey nextStorey = Storey.highest; nextStorey != null; nextStorey = nextStorey.nextBelow)
        {
            if (nextStorey.name.Equals(storeyName))
                return (nextStorey);
        }
        return (null);
    }

    //--------------------------------------------------------------------------------
    public bool IsOnlyStorey(Storey storey)
    {
        // storey must not be null.
        return ((storey.nextAbove == null) && (storey.nextBelow == null));
    }

    //--------------------------------------------------------------------------------
    public Storey AddStorey(string storeyName)
    {
        FloorName floor = MainSystem.shared.floorNameController.AddFloor(); // Will increment its own controller
        // The floor name controller's name overrides the given name whenever it returns a floor.
        storeyName = (floor == null) ? storeyName : floor.name;
        Storey storey = Storey.AddStorey(storeyName);

        // The new storey will be rendered with last position
        ResetStorey2DPosition();
        return storey;
    }
    //--------------------------------------------------------------------------------
    public void DeleteStorey(Storey storey, bool undoable = true)
    {
        // A null storey is ignored.
        if (storey != null)
        {
            storey.OnDelete(undoable);
            // DestroyImmediate removes the storey within this call rather than at the end of the
            // frame, before the remaining storeys are reset.
            DestroyImmediate(storey.transform.gameObject);
            Resources.UnloadUnusedAssets();

            // Given that a storey has been removed, all of the remaining ones will need to be re-rendered by the floorPlanMesh
            ResetStorey2DPosition();
        }
    }
    //--------------------------------------------------------------------------------
    void ResetStorey2DPosition()
    {
        // Storeys are reset from lowest to highest.
        for (Storey tmpStorey = Storey.lowest; tmpStorey != null; tmpStorey = tmpStorey.nextAbove)
        {
            tmpStorey.ResetStorey2DPosition();
        }
    }
}
