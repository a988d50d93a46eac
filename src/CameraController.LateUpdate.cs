/*
 * Runs the per-frame late-update pipeline and the selection helpers built around it. LateUpdate
 * first flushes deferred scene work in a fixed order: storey heights, then walls, then attached
 * objects, meshes, rooms and objects. It then clears per-frame state, and only when sketch and
 * preview are idle does it move the camera from keys and place the VR arrow widgets. The Inform
 * methods forward scene changes to the minimap and sketch views. Select resolves any clicked part
 * to its main object with GetMainObject and toggles it through SetSelectedObj. Selection state
 * lives in the shared fields selectedObj, selectedObjs and multiSelectMode.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static InputExtension;
using System.Linq;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    /// <summary>
    /// Moves the camera from held keys, scaling each amount by Time.deltaTime so the speeds are per
    /// second. Each key is its own if, so holding W and S together applies both, and they partly
    /// cancel.
    /// </summary>
    private void EvaluateAndMoveCamFromKeys()
    {
        if (!InputExtension.AreKeycodesAllowed())
            return;

        bool isStrafing = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        // Any Ctrl or Shift held stops all key movement here, so modifier shortcuts never also
        // move the camera.
        bool otherKeysPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || isStrafing;

        if (otherKeysPressed)
            return;

        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
            CamForward(Time.deltaTime * ForwardSpd);

        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
            CamForward(-Time.deltaTime * settings.walkSpdBackward.FloatValue);
        
        // The flag is true while LeftArrow is held, so holding both arrows turns the same way as
        // LeftArrow alone.
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
            CamTurn(Time.deltaTime * settings.angleTurnSpeed.FloatValue, Input.GetKey(KeyCode.LeftArrow));

        // A and D pass true as the second argument, which routes the same signed amount into
        // sideward motion at sidewardSpeed.
        if (Input.GetKey(KeyCode.A))
            CamForward(-Time.deltaTime * settings.sidewardSpeed.FloatValue, true);

        if (Input.GetKey(KeyCode.D))
            CamForward(Time.deltaTime * settings.sidewardSpeed.FloatValue, true);
    }

    public void InformNewWall(Wall wall)
    {
        minimap.AddNewWall(wall);
        sketch.AddNewWall(wall);
    }
    public void InformRemovedWall(Wall wall)
    {
        minimap.RemoveWall(wall);
        sketch.RemoveWall(wall);
    }
    /// <summary>
    /// Unlike its neighbours, this method checks minimap and sketch separately, so either view may
    /// be absent.
    /// </summary>
    public void InformNewObject2D(ObjectInfo info)
    {
        if(minimap != null)
            minimap.AddNewObject2D(info);
        if (sketch != null)
            sketch.AddNewObject2D(info);
    }
    public void InformNewStairs(Stairs stairs)
    {
        minimap.AddNewStairs(stairs);
        sketch.AddNewStairs(stairs);
    }
    public void InformNewRoom(ArchRoom room)
    {
        minimap.AddNewRoom(room);
        sketch.AddNewRoom(room);
    }
    public void InformNewOpening(Opening opening)
    {
        minimap.AddNewOpening(opening);
        sketch.AddNewOpening(opening);
    }
    public void InformOpeningRefresh(Opening opening, bool isInitialize = false)
    {
        // Prefers the door, then the window, and only then the opening's own GameObject. It relies
        // on Unity's object truthiness, so destroyed components count as absent.
        GameObject openingGo = opening.door ? opening.door.gameObject : opening.window ? opening.window.gameObject : opening.GetGameObject();

        if (openingGo == null)
        {
            Debug.LogError("Unable to inform any refreshing on 2D due to a possible corrupted Gameobject");
            return;
        }   

        // During initialization the sketch opening update is skipped. The modified-object refresh
        // and the host wall update still run.
        if (!isInitialize) sketch.UpdateOpening(true);
        InformFor2DRefresh(openingGo);
        sketch.AddUpdatedWalls(opening.wall);
    }
    /// <summary>
    /// Marks go as modified in both views, then recurses into each direct child of the resolved
    /// main object that carries an ObjectInfo. Children without one are neither marked nor
    /// descended into.
    /// </summary>
    public void InformFor2DRefresh(GameObject go)
    {
        if (minimap == null && sketch == null)
            return;

        minimap.AddModifiedObjects(go);
        sketch.AddModifiedObjects(go);

        // GetObjectInfo goes through GetMainObject, so for a part object the children walked are
        // those of its owning object, not of go.
        ObjectInfo objInfo = GetObjectInfo(go);

        if (objInfo != null)
        {
            for (int i = 0; i < objInfo.transform.childCount; ++i)
            {
                ObjectInfo childInfo = objInfo.transform.GetChild(i).GetComponent<ObjectInfo>();
                if (childInfo != null)
                    InformFor2DRefresh(childInfo.gameObject);
            }
        }
    }

    /// <summary>
    /// Runs once per frame after all Update calls. isInLateUpdate stays true while the deferred
    /// scene updates flush. Profile.End is reached on both exit paths, balancing Profile.Start.
    /// </summary>
    public void LateUpdate()
    {
        MainSystem.sceneHandle.OnPreLate();
        Profile.Start("LateUpdate");
        if (Utils.HasLoggedUpdateThisFrame())
            Utils.LogUpdateOverview("==== Start of LateUpdate() ====");
        isInLateUpdate = true;
        // Order matters here: heights and curves feed wall positions, which must exist before
        // attached objects, ceilings, openings and meshes are rebuilt from them.
        Storey.UpdateStoreyHeights();
        Wall.UpdateAllCurves();
        WallJoint.OptimiseRequiredPositions();
        Wall.UpdateAllFromWallVecs(true);
        // Lock tests run only on frames where a pending flag was raised elsewhere.
        if (WallVec.clearPendingLockTests)
            WallVec.PerformLockTests();
        Wall.UpdateAllAttachedObjects();
        Wall.UpdateCeilingHeights();
        Wall.UpdateAllOpeningOrderUpdates();
        // Wall meshes are skipped in sketch mode and in 2D preview. Room and object geometry below
        // still update.
        if (!sketchMode && !(previewMode && is2DPreview))
            Wall.UpdateAllMeshes();
        ArchRoom.UpdateAllGeometry();
        ObjectInfo.UpdateAllSnaps();
        ObjectInfo.UpdateAllGeometry();
        // Skirting and the cut-wall display exist only in 3D, so 2D mode skips them.
        if (!is2DMode)
        {
            WallVec.UpdateAllSkirting();
            Wall.UpdateCutWallDisplay(Wall.RenderMethod.UseCurrent);
        }

        postRenderController.InvokeMeshPostRender();
        sketch.PostDrawUpdate();

        MainSystem.OnLateUpdate();

        // Per-frame state is reset after every update has consumed it, so flags like
        // blockAutoWallThicknessForOneFrame last exactly one frame.
        SceneTrackers.ClearState();
        UndoAction.Close();
        WallVec.blockAutoWallThicknessForOneFrame = false;

        JointNode.spreadCount = 0;

        RecordedJointNodes.Show();

        isInLateUpdate = false;
        if (Utils.HasLoggedUpdateThisFrame())
            Utils.LogUpdateOverview("==== End of LateUpdate() ====");

        // While the sketch or preview is active or transitioning, the camera is left untouched: no
        // movement, room tracking or VR widgets.
        if (sketch.isTransitioning || sketch.isActive || preview.isTransitioning || preview.isActive)
        {
            Profile.End();
            return;
        }

        // Zero-amount forward, sideward and turn calls run on every frame the camera is free,
        // before auto-forward and key input add their own movement.
        CamForward(0, false);
        CamForward(0, true);
        CamTurn(0, true);

        if (isAutoForward)
            CamForward(Time.deltaTime * ForwardSpd);

        // Key movement is suppressed while listBrowser is set.
        if (!listBrowser)
            EvaluateAndMoveCamFromKeys();

        // The current room is re-found after this frame's movement, so it reflects the new camera
        // position.
        ArchRoom room = FindRoom();
        SetCurrentRoom(room);

        // Set movement-directional arrows towards the camera if VR mode is active
        if (vrRef.IsVR())
        {
            // The camera transform is rotated temporarily to derive directions, and camRot
            // restores it after each step. The final restore must stay so the view itself is not
            // left tilted.
            Transform camTransform = GetCameraTransform();
            Quaternion camRot = camTransform.localRotation;
            Vector3 euler = camTransform.eulerAngles;

            // Upward-downward arrows
            euler.x = vrRef.vrMovingArrowAngle;
            euler.z = 0;
            camTransform.eulerAngles = euler;
            Vector3 position = camTransform.position;
            // Worked example: with the camera at y 1.7, the arrows sit at y 0.4, pushed 2 units
            // along the tilted forward vector.
            position.y -= 1.3f;
            Vector3 forward = camTransform.forward;
            position += forward * 2f;
            movingArrowWidgets.transform.localPosition = position;

            // Button to move forward
            camTransform.localRotation = camRot;
            euler = camTransform.eulerAngles;
            // Buttons share the arrow position, pitched to 270 and yawed 95 degrees past the
            // camera's current yaw.
            euler.x = 270;
            euler.y = camTransform.eulerAngles.y + 95f;
            euler.z = 0;
            stopButton.transform.localPosition = walkButton.transform.localPosition = position;
            stopButton.transform.eulerAngles = walkButton.transform.eulerAngles = euler;

            // Assume that above-below arrows are facing the correct angle from the camera already
            euler.x = euler.z = 0;
            movingArrowWidgets.transform.eulerAngles = euler;

            // Left-turning arrow
            euler = camTransform.eulerAngles;
            euler.x = euler.z = 0;
            // The turn arrows are anchored to cameraStartAngle, not the current yaw, offset by
            // vrTurningArrowAngle to either side. They sit 2 units out horizontally at camera
            // height.
            euler.y = cameraStartAngle - vrRef.vrTurningArrowAngle;
            camTransform.eulerAngles = euler;
            position = camTransform.position;
            forward = camTransform.forward;
            position.x += forward.x * 2f;
            position.z += forward.z * 2f;
            leftWidget.transform.localPosition = position;
            // The left widget gets an extra -90 yaw and -90 roll; the right one below mirrors this
            // with +90 and +90.
            euler.y -= 90f;
            euler.z = -90f;
            leftWidget.transform.eulerAngles = euler;

            // Right-turning arrow
            camTransform.localRotation = camRot;
            euler = camTransform.eulerAngles;
            euler.x = euler.z = 0;
            euler.y = cameraStartAngle + vrRef.vrTurningArrowAngle;
            camTransform.eulerAngles = euler;
            position = camTransform.position;
            forward = camTransform.forward;
            position.x += forward.x * 2f;
            position.z += forward.z * 2f;
            rightWidget.transform.localPosition = position;
            euler.y += 90f;
            euler.z = 90f;
            rightWidget.transform.eulerAngles = euler;
            camTransform.localRotation = camRot;
        }

        Profile.End();
    }

    // Calculate the required velocity change and clamp it to max
    private void SetTargetVelocity(Vector3 targetVelocity)
    {
        // Passing zero stops the body at once. Otherwise each axis of the change is clamped to
        // plus or minus maxVelocityChange and applied ignoring mass. Example: at rest, target
        // (5,0,0), max 2 gives (2,0,0), so the target is reached over several calls.
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (targetVelocity == Vector3.zero)
        {
            rigidbody.velocity = Vector3.zero;
            return;
        }
        Vector3 velocity = rigidbody.velocity;
        Vector3 velocityChange = targetVelocity - velocity;
        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
        velocityChange.y = Mathf.Clamp(velocityChange.y, -maxVelocityChange, maxVelocityChange);
        velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);

        rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);
    }

    /// <summary>
    /// Climbs from a hit GameObject to the object shown and selected in 3D. Root objects come back
    /// unchanged, and null yields null.
    /// </summary>
    public static GameObject GetMainObject(GameObject obj)
    {
        if (obj == null)
            return null;

        // Return itself if there is no parent
        if (obj.transform.parent == null)
            return obj;

        if (obj.CompareTag("CutShort") || obj.CompareTag("Highlight"))
            obj = obj.transform.parent.gameObject;

        // A ScaleNode parent is skipped over: obj jumps two levels to the node's own parent.
        if (obj.transform.parent != null && obj.transform.parent.gameObject.CompareTag("ScaleNode"))
            obj = obj.transform.parent.parent.gameObject;

        // Go up to top of the chain to look for a valid object to return
        while ((obj.transform.parent != null) && (obj.transform.parent.gameObject.CompareTag("Door") || obj.transform.parent.gameObject.CompareTag("Window") || obj.transform.parent.gameObject.CompareTag("EmptyOpening") || obj.transform.parent.gameObject.CompareTag("WallRim")))
            obj = obj.transform.parent.gameObject;

        // Unlike the loop above, this tests obj's own tag. A WallPart, StairPart or BenchPart
        // climbs until it reaches a non-part ancestor.
        while (obj.transform.gameObject.CompareTag("WallPart") || obj.transform.gameObject.CompareTag("StairPart") || obj.transform.gameObject.CompareTag("BenchPart"))
            obj = obj.transform.parent.gameObject;

        if (obj.CompareTag("FloorMesh"))
            obj = obj.transform.parent.gameObject;

        return obj;
    }

    public Storey GetStorey(int index)
    {
        // Only direct children of building are searched. The first storey with a matching index
        // wins, or null when none matches.
        foreach (Transform trans in building.transform)
        {
            Storey _storey = trans.GetComponent<Storey>();
            if (_storey != null && _storey.index == index)
                return _storey;
        }
        return null;
    }
    public Storey GetStorey(GameObject obj)
    {
        if (obj == null)
            return null;

        Transform trans = obj.transform;
        // Starts at obj itself. If no ancestor has a Storey, it falls back to currentStorey rather
        // than null.
        while (trans != null && trans.GetComponent<Storey>() == null)
            trans = trans.parent;
        if (trans != null)
            return trans.GetComponent<Storey>();

        return currentStorey;
    }

    // Receiving a mesh object, this returns the root object containing it
    public static GameObject GetGeometryObject(GameObject obj)
    {
        // Floors map to their room's floorObj. Swapped objects map to the first child of their
        // ScaleNode, or of obj itself when there is none, and to null when that has no children.
        // Any other object is returned as given.
        if (obj == null)
            return null;

        if (obj.CompareTag("Floor"))
        {
            ArchRoom _room = obj.GetComponent<ArchRoom>();
            if (_room != null)
                obj = _room.floorObj;
        }
        else if (obj.CompareTag("Swapped"))
        {
            GameObject childObj = Utils.FindChildWithTag(obj, "ScaleNode");
            if (childObj != null) obj = childObj;
            if (obj.transform.childCount <= 0) return null;
            obj = obj.transform.GetChild(0).gameObject;
        }

        return obj;
    }

    public static Opening GetOpening(GameObject obj = null, bool includeSkirting = true)
    {
        // Only the EmptyOpening and SkirtingObj components on obj itself are consulted. Parents
        // are not searched, and EmptyOpening is checked first.
        if (obj == null)
            obj = self.selectedObj;

        if (obj == null)
            return null;

        EmptyOpening _em = obj.GetComponent<EmptyOpening>();
        if (_em != null)
            return _em.opening;

        if (includeSkirting)
        {
            SkirtingObj skirting = obj.GetComponent<SkirtingObj>();
            if (skirting != null)
                return skirting.skirting.opening;
        }

        return null;
    }

    public static ObjectInfo GetObjectInfo(GameObject obj = null)
    {
        if (obj == null)
            obj = self.selectedObj;

        if (obj == null)
            return null;

        // Resolving through GetMainObject means a wall part or bench part yields its owner's
        // ObjectInfo. The typed getters below all pass null through the same way.
        return GetMainObject(obj).GetComponent<ObjectInfo>();
    }

    public static KitchenBench GetKitchenBench(GameObject obj = null)
    {
        ObjectInfo info = GetObjectInfo(obj);
        return info == null ? null : info.GetKitchenBench();
    }

    public static Stairs GetStairs(GameObject obj = null)
    {
        ObjectInfo info = GetObjectInfo(obj);
        return info == null ? null : info.GetStairs();
    }

    public static Column GetColumn(GameObject obj = null)
    {
        ObjectInfo info = GetObjectInfo(obj);
        return info == null ? null : info.GetColumn();
    }

    public static Beam GetBeam(GameObject obj = null)
    {
        ObjectInfo info = GetObjectInfo(obj);
        return info == null ? null : info.GetBeam();
    }

    public static ISnappableDynamicObject GetSnappableDynamicObject(GameObject obj)
    {
        ObjectInfo info = GetObjectInfo(obj);
        return info == null ? null : info.GetSnappableDynamicObject();
    }

    public static VariantInfo[] GetVariants(GameObject obj = null)
    {
        if (obj == null)
            obj = self.selectedObj;
        
        SharedObjectInfo info = ObjectIdMap.Find(obj);
        // An empty variants array is normalised to null, so callers only need a null check.
        return (info != null && info.variants != null && info.variants.Length > 0) ? info.variants : null;
    }

    public int GetNumSelected()
    {
        // In multi-select the list count is used even if selectedObj is null.
        if (multiSelectMode)
            return selectedObjs.Count;
        else if (selectedObj != null)
            return 1;
        return 0;
    }

    public void AddSelectedObjects(GameObject obj)
    {
        // Null objects and duplicates are ignored.
        if (selectedObjs != null && obj != null && !selectedObjs.Contains(obj))
            selectedObjs.Add(obj);
    }

    public void LogSelectedObjects(string title = "")
    {
        if (title != "")
            title += ": ";
        Utils.Log("\n" + title + "Primary selected object: " + Utils.GetObjectPath(selectedObj, false));

        ObjectInfo info = GetObjectInfo(null);
        if (info != null)
            info.LogInfo();

        highlighter.LogHighlightObjects();
    }

    public bool IsFocused(GameObject obj)
    {
        // Focus is checked in order: same object, same skirting, matching highlight emission, then
        // the highlighter. With nothing selected it returns false, unless the current
        // selection-menu group has skirting.
        if (obj == null || (selectedObj == null && !SelectionMenuDelegate3D.Instance.IsCurrentGroupHasSkirting()))
            return false;
        if (obj == selectedObj)
            return true;

        // For skirting segments, focus if they are from same skirting
        if (selectedObj != null)
        {
            SkirtingObj goSkirting = obj.GetComponent<SkirtingObj>();
            SkirtingObj selectedObjSkirting = selectedObj.GetComponent<SkirtingObj>();
            if (goSkirting != null && selectedObjSkirting != null && goSkirting.skirting == selectedObjSkirting.skirting)
                return true;
        }

        // If this is the mesh referred by the selected wall material, focus it.
        MaterialReference mr = GetMaterialReference(GetGeometryObject(obj), ApplyType.NONE);
        if (mr != null)
        {
            // Exact Color equality: only an emission set to exactly highlightColor times
            // highlightEmissionScale counts as focused.
            if (mr.emission == highlightColor * highlightEmissionScale)
                return true;
        }
        else
        {
            Renderer rend = obj.GetComponent<Renderer>();
            if (rend != null)
            {
                Color emission = Utils.GetEmission(rend.material);
                if (emission == highlightColor * highlightEmissionScale)
                    return true;
            }
        }
        if (highlighter.IsObjectHighlighted(obj))
            return true;

        return false;
    }

    // This returns the last selected object and selects the new input temporarily
    // - Primarily used for materialfittingcontroller, to fetch the last selected wall
    // - Will involve setting this wall to selected temporarily
    public GameObject SelectObjectTemporary(GameObject obj)
    {
        // This bypasses SetSelectedObj, so no highlight, menu event or list change happens.
        // Calling it again with the returned object puts the previous selection back.
        GameObject outObj = selectedObj;
        selectedObj = obj;
        return outObj;
    }

    // This function takes care of all the selection black magic required for MultiSelect
    // - If you are deselecting an object, pass null for "obj"
    private void SetSelectedObj(GameObject obj, bool callSelectionMenuManagerDelegate = true, SelectElementViewHandler forcedViewHandler = null)
    {
        // The old highlight is dropped when deselecting, in single-select mode, or when toggling
        // off an existing member. Adding a new object in multi-select keeps the existing
        // highlights.
        if (obj == null || !multiSelectMode || selectedObjs.Contains(obj))
        {
            if (selectedObj != null)
                sceneHighlighter.RemoveHighlight(GetMainObject(selectedObj));
        }
        // Any real change of selection resets the apply-to mode to SINGLE and forgets the previous
        // apply-to state.
        if (obj != selectedObj)
        {
            SetApplyTo(ApplyTo.SINGLE);
            prevApplyTo = ApplyTo.UNDEFINED;
            prevUnlocked = null;
        }

        selectedObj = obj;

        // No need to display multiple if not in MultiSelectMode
        if (!multiSelectMode || obj == null)
            selectedObjs.Clear();
        if (obj != null)
        {
            // If the object was already selected, remove it now
            if (selectedObjs.Contains(obj))
            {
                selectedObjs.Remove(obj);

                // List selectedObjs is not cleared when obj is in List selectedObjs, but only one element
                // is left in List selectedObjs. Then selectedObj will be null.
                // In this case reset selectedObj to not break the next select.
                if (obj != null && multiSelectMode)
                {
                    if (selectedObjs.Count > 0)
                        selectedObj = selectedObjs[selectedObjs.Count - 1];
                    else
                        selectedObj = null;
                }

            }
            // Otherwise, add it to the group
            else
            {
                selectedObjs.Add(obj);
            }
        }

        // Inform the selection menu manager that something is selected
        if (callSelectionMenuManagerDelegate && SelectionMenuDelegate3D.Instance && SelectionMenuDelegate3D.Instance != null)
        {
            if (selectedObj != null)
            {
                SelectionMenuDelegate3D.Instance.OnSelectObject();
            }
            else
            {
                SelectionMenuDelegate3D.Instance.OnDeselectObject();
            }
        }

        // Handle highlighting and view handlers
        highlighter.HighlightSimilarObjects(callSelectionMenuManagerDelegate, forcedViewHandler);
    }

    public void Deselect()
    {
        Select(null);
    }

    public void DeselectWithoutEvent()
    {
        // The false argument suppresses the selection-menu callbacks and the focus toggle in
        // Select.
        Select(null, null, true, false);
    }

    public void DeselectNonWidgetSelectable()
    {
        // Whether selection-menu events fire depends on whether the menu currently has a group.
        Select(null, null, true, SelectionMenuDelegate3D.Instance.hasGroup);
    }

    public void SelectTarget(GameObject obj)
    {
        Select(obj);
    }

    public void SelectWithoutEvent(GameObject obj)
    {
        Select(obj, null, true, false);
    }

    public void Select(GameObject obj, UnityEngine.Material material = null, bool closePlaceObjectsInfo = true, bool callSelectionMenuManagerDelegate = true, SelectElementViewHandler forceViewHandler = null)
    {
        // The main object is what is displayed in 3D
        obj = GetMainObject(obj);

        // Re-picking the only object in multi-select deselects it and leaves multi-select mode.
        if (multiSelectMode && selectedObjs.Count == 1 && obj == selectedObjs[0])
        {
            obj = null;
            multiSelectMode = false;
        }

        if (obj != selectedObj && selectedObj != null)
        {
            if (hotSpotHandler != null)
                hotSpotHandler.ResetWillFaceWallValues();
            ShowSelectedOpeningDimension(false);
        }

        // A door remembered below as closed gets auto-open re-enabled once any other object is
        // selected.
        if (obj != null && currentDoorSelected != null && !currentDoorSelected.GetComponent<Door>().IsOpen)
        {
            currentDoorSelected.GetComponent<Door>().AutoOpenEnabled = true;
            currentDoorSelected = null;
        }

        onDeselect = false;
        // Clicking an already-focused object toggles it off and closes menus. This happens only
        // when menu events fire and not in multi-select.
        if (IsFocused(obj) && callSelectionMenuManagerDelegate && !multiSelectMode)
        {
            obj = null;
            CloseAllMenus();
            onDeselect = true;
            ShowSelectedOpeningDimension(false);
        }

        copyPasteController.CheckIfPossibleToPaste(obj, startHitPt);
        SetSelectedObj(obj, callSelectionMenuManagerDelegate, forceViewHandler);
        selectedMaterial = material;

        // Uses selectedObj after the toggle logic, which may differ from obj in multi-select.
        _selectedRoom = (selectedObj != null) ? GetRoomOfArch(selectedObj) : null;

        ISnappableDynamicObject dynm = GetSnappableDynamicObject(selectedObj);
        if (dynm != null)
            dynm.OnSelect();

        if (aerialMode && selectedObj != null)
        {
            ShowCeilingFixtures(ShouldShowCeilingFixtures());
            ShowCornices(ShouldShowCornices());
        }

        if (GetSelectedWall(obj) == null)
        {
            moveWallWidget.SetActive(false);
            startWallWidget.SetActive(false);
            endWallWidget.SetActive(false);
        }
        else
        {
            moveWallWidget.SetActive(true);
            startWallWidget.SetActive(true);
            endWallWidget.SetActive(true);
            UpdateWallWidgets();
        }

        markerWidget.SetActive(false); //disable default marker widget
        scaleWidget.UpdateWidget();
        rotationWidget.SetActive(CanRotate(obj));
        // Example: a floor object with its pivot at y 1.0 and a bounding-box bottom at 0.2 gets
        // yOffset -0.8. Ceiling-allowed objects measure from the box top instead.
        if (CanMove(obj))
        {
            Vector3 minPt, maxPt;
            Utils.GetBBox(obj, out minPt, out maxPt);
            float objY;
            if (IsAllowedOnCeiling(obj))
                objY = maxPt.y; // use max Y position as bounding box position
            else
                objY = minPt.y; // use min Y position as bounding box position

            RotationWidget rotWidget = rotationWidget.GetComponent<RotationWidget>();
            rotWidget.UpdateObjectRadius();
            rotWidget.yOffset = objY - obj.transform.position.y;
        }

        // Remembers the door so the auto-open restore above can run on the next selection.
        if (CanChangeMaterial(obj) && obj.CompareTag("Door"))
            currentDoorSelected = obj;
    }

    public void ClearRoomReferences(ArchRoom room)
    {
        // Each reference is cleared only if it points at the given room.
        if (currentRoom == room) currentRoom = null;
        if (previousRoom == room) previousRoom = null;
        if (_selectedRoom == room) _selectedRoom = null;
    }

    public float GetWallWidgetElevation()
    {
        // Returns 0 when no wall is selected or its joints are not set up. Example: storey
        // elevation 3.0 plus a room floor offset of 0.15 gives 3.15.
        Wall wall = GetSelectedWall(null);
        if (wall == null || !wall.AreJointsSetUp())
            return 0f;

        float elevation = wall.storey.GetElevation();
        WallSide wallSide = selectedObj.GetComponent<WallSide>();
        if (wallSide != null)
        {
            ArchRoom room = wallSide.room;
            if (room != null) elevation += room.floorHeightOffset;
        }
        return elevation;
    }

    public void UpdateWallWidgets()
    {
        Wall wall = GetSelectedWall(null);
        if (wall == null || !wall.AreJointsSetUp())
            return;

        float elevation = GetWallWidgetElevation();
        // Only the first wall vector places the widgets: the arc midpoint and offset endpoints,
        // each lifted to the shared elevation.
        WallVec wallvec = wall.wallVecs[0];
        moveWallWidget.transform.position = Utils.SetY(wallvec.arcMidPt, elevation);
        startWallWidget.transform.position = Utils.SetY(wallvec.offsetStartPt, elevation);
        endWallWidget.transform.position = Utils.SetY(wallvec.offsetEndPt, elevation);
    }

    // Opens an attachment in a new tab, in a platform independent way
    public void LaunchAttachment(string path)
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            // Backslashes are escaped first; otherwise the backslashes added for quotes would be
            // doubled. Example: a"b becomes a\"b inside the JavaScript string. A null path becomes
            // an empty string.
            string escapedPath = (path ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
            Application.ExternalEval("window.open(\"" + escapedPath + "\")");   
        }
        else
        {
            Application.OpenURL(path);
        }
    }

    // Using the camera fov and aspect ratio, figure out the fieldOfView in the x-direction
    public static float GetFovX()
    {
        // Uses hfov = 2·atan(tan(vfov/2)·width/height). Example: vfov 60 at 1920x1080 gives
        // tan30·1.778 ≈ 1.026, and 2·atan of that ≈ 91.5 degrees.
        float valX = Screen.width * Mathf.Tan(Utils.DegToRad(Camera.main.fieldOfView) / 2) / Screen.height;
        return 2f * Utils.RadToDeg(Mathf.Atan(valX));
    }

    public void SetCamPos(Vector3 pos)
    {
        float prevY = transform.localPosition.y;
        transform.localPosition = pos;
        // Ceiling visibility is refreshed only in aerial mode when the move crosses the ceiling
        // elevation. Example: at elevation 2.7, moving from 3.0 to 2.5 triggers it.
        if (aerialMode && currentStorey != null)
        {
            float elevation = currentStorey.GetCeilingElevation();
            if ((transform.localPosition.y < elevation) != (prevY < elevation))
            {
                UpdateCeilingVisibility();
            }
        }
    }

    private void SetCamPosAnimCB(Vector3 vec, bool finished)
    {
        // Each tween step zeroes velocity before placing the camera, so leftover rigidbody motion
        // is not carried into the animated position.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        SetCamPos(vec);
        if (finished)
        {
            OnStandAtFinished();
            scaleWidget.UpdateWidget();
        }
    }

    private void SetCamRotAnimCB(Vector3 vec, bool finished)
    {
        transform.eulerAngles = vec;
    }

    public static bool IsWidget(GameObject obj)
    {
        return IsScaleWidget(obj) || IsRotationWidget(obj);
    }
    public static bool IsRotationWidget(GameObject obj)
    {
        if (obj == null)
            return false;
        else
            return obj.CompareTag("RotationWidget");
    }
    public static bool IsScaleWidget(GameObject obj)
    {
        if (obj == null)
            return false;
        else
            return obj.CompareTag("ScaleWidget");
    }
    public bool IsWallWidget(GameObject obj)
    {
        if (obj == null)
            return false;
        else
            return obj == moveWallWidget || obj == startWallWidget || obj == endWallWidget;
    }
    public static bool IsObject(string objTag)
    {
        // Doors, windows and openings are not counted as objects by this tag test.
        return objTag == "Swapped" || objTag == "Object" || objTag == "ObjectFixed" || objTag == "StairPart" || objTag == "BenchPart";
    }
    public static bool IsObject(GameObject obj)
    {
        if (obj == null)
            return false;
        else
            return IsObject(obj.tag);
    }
    public static bool CanParentObjects(GameObject obj)
    {
        // For objects, their ObjectInfo decides. Otherwise only storeys, WallSideGroup-tagged
        // objects and wall sides can hold children.
        if (IsObject(obj))
        {
            ObjectInfo info = GetObjectInfo(obj);
            return info != null && info.CanParentOtherObjects();
        }
        return obj.GetComponent<Storey>() != null || obj.CompareTag("WallSideGroup") || obj.GetComponent<WallSide>() != null;
    }
    public bool MustSaveGeometry(string objTag)
    {
        return objTag == "Object" || objTag == "ObjectFixed";
    }
    public static bool CanStandOn(GameObject obj)
    {
        if (obj == null) return false;
        string tag = obj.tag;
        // Name checks use Utils.StrNSame against Floor and Deck. Anything with Stairs reachable
        // through its ObjectInfo can also be stood on.
        if (tag == "Floor" || tag == "FloorMesh" || tag == "Stairs" ||
            (tag == "WallPart" && (Utils.StrNSame(obj.name, "Floor"))) ||
            Utils.StrNSame(obj.name, "Deck") || GetStairs(obj) != null)
            return true;
        else
            return false;
    }
    public bool CanStandOn(RaycastHit hit)
    {
        GameObject obj = GetHitObject(hit);
        if (obj == null)
            return false;
        return CanStandOn(obj);
    }
    public static bool CanMove(GameObject obj)
    {
        if (obj == null)
            return false;

        // The stairs check must come first: stairs also pass CanStandOn, which would otherwise
        // reject them.
        if (GetStairs(obj) != null)
            return true;

        if (CanStandOn(obj))
            return false;

        string tag = obj.tag;
        if (tag != "Object" && tag != "Swapped" && 
            tag != "Door" && tag != "Window" && tag != "EmptyOpening")
            return false;

        return true;
    }

    public static bool CanRotate(GameObject obj)
    {
        if (!CanMove(obj))
            return false;

        if (obj.CompareTag("Door") || obj.CompareTag("Window") || obj.CompareTag("EmptyOpening"))
            return false;

        // Objects attached to a wall side cannot rotate. Only objects that CanMove reach this
        // parent check.
        if (obj.transform.parent.gameObject.CompareTag("WallSide"))
            return false;

        if (IsAllowedOnObjectSide(obj) && obj.transform.parent.gameObject.CompareTag("Swapped"))
            return false;

        return true;
    }

    public bool CanDelete(GameObject obj)
    {
        if (obj == null)
            return false;

        // Walls, wall sides and skirting can be deleted even though CanMove rejects them.
        if (obj.CompareTag("Wall") || obj.CompareTag("WallSide") || obj.GetComponent<SkirtingObj>() != null)
            return true;

        if (!CanMove(obj))
            return false;

        return true;
    }

    public bool HasProfile(string objTag)
    {
        return objTag == "Skirting" || objTag == "Cornice" || objTag == "Architrave";
    }
}
