using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;

using Photon;
using Walkthrough2D.AreaModule;

/// <summary>
/// This class is the root game controller scripts that contains heavy business logic and application/camera mode specific methods. 
/// This class also handles the doors and furniture operations accross the entire game.
/// </summary>
public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    /// <summary>
    /// Apply the current material to the specified <see cref="GameObject">GameObject</see>.
    /// </summary>
    /// <param name="data">
    /// A <see cref="ApplyData">ApplyData</see> that encapsulates the 
    /// <see cref="UnityEngine.Material">Material</see> to be applied.
    /// </param>
    /// <param name="obj">
    /// A <see cref="GameObject">GameObject</see> references as the base object that 
    /// the applied material serves.
    /// </param>
    public void ApplyMaterial(ApplyData data, GameObject obj = null)
    {
        // While the override popup is open, further applies are dropped rather than queued.
        if (data == null || isOverrideLockedPopupOpen)
        {
            return;
        }
        if (obj == null)
        {
            obj = selectedObj;
            if (obj == null)
            {
                Debug.LogError("ApplyMaterial: no selected object");
                return;
            }
        }
        highlighter.HighlightSimilarObjects(false);
        int num = highlighter.highlightedObjs.Count; // number of highlighted objects
        int i;
        int locked = 0;
        // prevUnlocked holds objects already cleared for this scope. Changing scope resets it and
        // defaults to including locked objects.
        bool applyToChanged = prevApplyTo != mApplyTo;

        if (applyToChanged == true)
        {
            prevIncludeLocked = true;
            prevUnlocked = null;
        }
        // Locks are only re-counted after a scope change, or after a "No" answer that left nothing
        // remembered as unlocked. Otherwise locked stays 0 and the remembered choice is reused
        // without prompting.
        if (applyToChanged || (prevIncludeLocked == false && (prevUnlocked == null || prevUnlocked.Count == 0)))
        {
            // A single selection in SINGLE scope is never counted, so it never prompts.
            if (GetNumSelected() > 1 || mApplyTo != ApplyTo.SINGLE)
            {
                if (prevUnlocked == null)
                {
                    prevUnlocked = new List<BaseObject>();
                }

                for (i = 0; i < num; i++)
                {
                    GameObject obj1 = highlighter.highlightedObjs[i];
                    if (obj1 == null)
                    {
                        continue;
                    }

                    BaseObject baseObj = obj1.GetComponent<BaseObject>();
                    if (baseObj == null)
                    {
                        continue;
                    }

                    // An object counts as locked when its owner has the lock bit for this type and
                    // it was not cleared before. Any other object is remembered as cleared, so
                    // later applies in the same scope skip it. For example, 2 locked of 5
                    // highlighted gives "2 out of 5 items".
                    if (baseObj.GetOwner().HasLockBit(baseObj, data.type) && !prevUnlocked.Contains(baseObj))
                    {
                        locked++;
                    }
                    else
                    {
                        prevUnlocked.Add(baseObj);
                    }
                }
            }
        }

        if (locked == 0)
        {
            prevApplyTo = mApplyTo;
            data.includeLocked = prevIncludeLocked;
            ApplyMaterialToHighlightedObjs(obj, obj.tag, data);
            return;
        }

        // Both buttons go on to apply: "Yes" includes locked objects and "No" leaves them out. The
        // block on re-entry is lifted only once the popup has finished closing.
        isOverrideLockedPopupOpen = true;
        var popupParams = PopupUtility.CreateParameters();
        popupParams.headerTitle = "Override previous changes";
        popupParams.description = locked + " out of "
                                  + num +
                                  " items were previously changed.\nDo you want to override previous changes?";
        popupParams.btn1Str = "Yes";
        popupParams.btn2Str = "No";
        popupParams.btn1Method = () =>
        {
            QueuedPopupViews.CloseAll();
            prevApplyTo = mApplyTo;
            data.includeLocked = prevIncludeLocked = true;
            ApplyMaterialToHighlightedObjs(obj, obj.tag, data);
        };
        popupParams.btn2Method = () =>
        {
            QueuedPopupViews.CloseAll();
            prevApplyTo = mApplyTo;
            data.includeLocked = prevIncludeLocked = false;
            ApplyMaterialToHighlightedObjs(obj, obj.tag, data);
        };
        popupParams.onFinishClose = () =>
        {
            isOverrideLockedPopupOpen = false;
        };
        PopupUtility.Show(popupParams);
    }

    /// <summary>
    /// Applies material to the given game obejct
    /// </summary>
    /// <param name="selObj">The game object</param>
    /// <param name="tag">The gameobject's tag</param>
    /// <param name="data">The apply data that carries the material to be applied</param>
    private void ApplyMaterialToHighlightedObjs(GameObject selObj, string tag, ApplyData data)
    {
        Debug.Log("ApplyMaterialToHighlightedObjs: " + highlighter.highlightedObjs.Count + " highlighted objects");
        // The material is rebuilt once from the selected object's copied reference with the latest
        // colour, and then used for every target.
        if (data.useLatestColor)
        {
            MaterialReference mtr = CopyMaterialReference(selObj, data.type);
            if (mtr != null)
            {
                mtr.color = latestColorSelected;
                mtr.UpdateReference(null);
                data.material = mtr.GetMaterial();
            }
        }

        var numHighlighted = highlighter.highlightedObjs.Count;
        // With one highlighted object, or locked objects included, nothing is filtered out.
        bool applyOnlyOne = numHighlighted == 1 || data.includeLocked;
        int i;

        // Walks backwards so RemoveAt(i) never shifts an entry not yet visited.
        for (i = numHighlighted - 1; i >= 0; i--)
        {
            GameObject obj = highlighter.highlightedObjs[i];
            if (obj == null)
            {
                continue;
            }

            BaseObject baseObj = obj.GetComponent<BaseObject>();
            if (baseObj == null)
            {
                continue;
            }

            BaseObject owner = baseObj.GetOwner();
            if (!applyOnlyOne && owner.HasLockBit(baseObj, data.type) && prevUnlocked != null &&
                !prevUnlocked.Contains(baseObj))
            {
                highlighter.RemoveHighlight(obj);
                highlighter.highlightedObjs.RemoveAt(i);
            }
        }

        // Door materials pass the selected door's current material and door styles pass null.
        // Skirtings pass the selected skirting's material.
        if(tag == "Door" && data.IsDoorRelated()){
            Door comp = selObj.GetComponent<Door> ();
            Material m = data.IsDoorMaterial() ? comp.GetMaterial () : null;
			highlighter.ApplyMaterialOnHighlightedObjs (m, data);
        } else if (data.IsSkirtingObjRelated()) {
            SkirtingObj comp = selObj.GetComponent<SkirtingObj>();
            if(comp != null) {
                Material sm = comp.skirting.GetMaterial();
                highlighter.ApplyMaterialOnHighlightedObjs(sm, data);
            }
        } else {
            highlighter.ApplyMaterialOnHighlightedObjs(null, data);
        }

        numHighlighted = highlighter.highlightedObjs.Count;
        for(i = 0; i < numHighlighted; i++)
        {
            GameObject obj = highlighter.highlightedObjs[i];
            if (obj == null)
            {
                continue;
            }

            BaseObject baseObj = obj.GetComponent<BaseObject>();
            if (baseObj == null)
            {
                continue;
            }

            // Every object that stayed highlighted gets the lock bit for this type, so later wider
            // applies will count it as locked.
            baseObj.GetOwner().SetLockBit(baseObj, data.type);
        }
    }

    /// <summary>
    /// Find a room of the door
    /// </summary>
    /// <param name="door">The door in question</param>
    /// <returns>The room that contains the door</returns>
    public static ArchRoom FindRoomOfDoor(Door door)
    {
        // The room is whichever side of the door's wall the camera is on, so the same door can map
        // to different rooms.
        Transform camTr = self.GetCameraTransform();
        int side = door.opening.wall.WhichSideIsPointOn(camTr.position, door.transform.position);
        return door.opening.GetWallSide(side).room;
    }

    /// <summary>
    /// A helper function for recursively finding all door sets in a room
    /// </summary>
    /// <param name="doorSet">The output of the game objects that represent the door relevant in the door set</param>
    /// <param name="room">The current room</param>
    /// <param name="targetObject">The target object</param>
    private static void RoomDoorsRecursiveSearch(List<GameObject> doorSet, ArchRoom room, GameObject targetObject)
    {
        // Depth-first over the whole hierarchy, so nested doors in the room are collected too.
        if (targetObject.CompareTag("Door"))
        {
            Door doorPanel = targetObject.GetComponent<Door>();
            if (doorPanel != null && room.IsDoorInRoom(doorPanel))
            {
                doorSet.Add(doorPanel.gameObject);
            }
        }
        foreach (Transform t in targetObject.transform)
        {
            RoomDoorsRecursiveSearch(doorSet, room, t.gameObject);
        }
    }

    /// <summary>
    /// Finds all doorsets in the room
    /// </summary>
    /// <param name="doorSet">The output of the all doors in the same room</param>
    /// <param name="targetObject">The starting target object</param>
    /// <param name="selObj">The selected object (a door panel)</param>
    public static void GetAllDoorInRooms(List<GameObject> doorSet, GameObject targetObject, GameObject selObj)
    {
        ArchRoom room = FindRoomOfDoor(selObj.GetComponent<Door>());
        RoomDoorsRecursiveSearch(doorSet, room, targetObject);
    }

    /// <summary>
    /// Determines the room of the architectural element, e.g. window, arch, doorsets, etc.
    /// </summary>
    /// <param name="obj">The architecture object</param>
    /// <returns>The room of architecture object</returns>
    public ArchRoom GetRoomOfArch(GameObject obj)
    {
        Opening opening = null;
        Transform camTr = GetCameraTransform();
        EmptyOpening eComp = obj.GetComponent<EmptyOpening>();
        Vector3 srcPos = Vector3.zero;

        if (eComp != null)
        {
            opening = eComp.opening;
            srcPos = eComp.transform.position;
        }
        else
        {
            // An object without EmptyOpening is expected to be a direct child of its room.
            return obj.transform.parent.gameObject.GetComponent<ArchRoom>();
        }
        int wallSideNum = opening.wall.WhichSideIsPointOn(camTr.position, srcPos);
        WallSide wallSide = opening.GetWallSide(wallSideNum);
        if (wallSide != null)
        {
            return wallSide.room;
        }

        // Can't find it, so fall back to the first room.
        return ForEachRoom();
    }

    /// <summary>
    /// Gets the parent storey of the given object if applicational
    /// </summary>
    public Storey GetStoreyOfObj(GameObject obj)
    {
        return obj.GetComponentInParent<Storey>();
    }

    public void DisplaySceneName(string newSceneName, int maxChars = 20)
    {
        if (string.IsNullOrEmpty(newSceneName))
        {
            return;
        }

        // sceneName is updated by the same chained assignment.
        Toolbar.siteMenu.mainTextDisplay.text = sceneName = newSceneName;
        toolbar.SetSceneName(newSceneName);
        toolbar.SetFloorName();
    }

    public string TruncateText(string textName, int maxChars = 10)
    {
        if (string.IsNullOrEmpty(textName))
        {
            return null;
        }
        // For example, "Living room area" with maxChars 10 becomes "Living roo...", so the result
        // is at most maxChars + 3 long. An empty input returns null, not an empty string.
        textName = textName.Length <= maxChars ? textName : textName.Substring(0, maxChars) + "...";

        return textName;
    }

    /// <summary>
    /// Returns the elevation of the supplied storey. If none supplied, then it will return the current storey's elevation.
    /// </summary>
    /// <returns>
    /// The elevation height
    /// </returns>
    public float GetStoreyElevation(Storey storey = null)
    {
        if (storey == null)
        {
            storey = currentStorey;
        }
        if (storey == null)
        {
            // 0 when neither a storey nor a current storey exists.
            return 0;
        }
        return storey.GetElevation();
    }

    /// <summary>
    /// Returns the storey's ceiling height.
    /// </summary>
    /// <returns>
    /// The ceiling height.
    /// </returns>
    public float GetCeilingHeight(Storey storey = null)
    {
        if (storey == null)
        {
            storey = currentStorey;
        }
        if (storey == null)
        {
            return 0;
        }

        return storey.GetCeilingHeight();
    }

    /// <summary>
    /// Yields the type of placement that is accepted by the specified game object.
    /// </summary>
    /// <param name="obj">
    /// A <see cref="GameObject">GameObject</see> reference that targets a type of object to check its placement bit mask.
    /// </param>
    /// <returns>
    /// The placement on enum type
    /// </returns>
    public static PlaceOn GetObjectPlacement(GameObject obj)
    {
        // Registered info in ObjectIdMap wins. Otherwise ObjectInfo is read from the first child,
        // or from the object itself when it has no children. Floor is the default when nothing is
        // found.
        var info = ObjectIdMap.Find(obj);
        if (info != null)
        {
            return info.placement;
        }

        if (obj == null)
        {
            return PlaceOn.Floor;
        }

        Transform tr = obj.transform;
        if (obj.transform.childCount > 0)
        {
            tr = tr.GetChild(0);
        }
        ObjectInfo objectInfo = (ObjectInfo) tr.GetComponent(typeof(ObjectInfo));
        if (objectInfo == null)
        {
            return PlaceOn.Floor;
        }
        return objectInfo.placement;
    }

    /// <summary>
    /// Determines if the current object's placement bit mask allows it to be put on floor.
    /// </summary>
    /// <param name="obj">An object reference to check</param>
    /// <returns>True if it bears the stipulated floor placement. False otherwise</returns>
    public static bool IsAllowedOnFloor(GameObject obj)
    {
        // placement is a bit mask, so an object may allow several surfaces at once.
        return Utils.HasBit((int) GetObjectPlacement(obj), (int) PlaceOn.Floor);
    }

    /// <summary>
    /// Determines if the current object's placement bit mask allows it to be put on ceiling.
    /// </summary>
    /// <param name="obj">An object reference to check</param>
    /// <returns>True if it bears the stipulated ceiling placement. False otherwise.</returns>
    public static bool IsAllowedOnCeiling(GameObject obj)
    {
        return Utils.HasBit((int) GetObjectPlacement(obj), (int) PlaceOn.Ceiling);
    }

    /// <summary>
    /// Determines if the current object's placement bit mask allows it to be put on a wall.
    /// </summary>
    /// <param name="obj">An object reference to check</param>
    /// <returns>True if it bears the stipulated wall placement. False otherwise.</returns>
    public static bool IsAllowedOnWall(GameObject obj)
    {
        return Utils.HasBit((int) GetObjectPlacement(obj), (int) PlaceOn.Wall);
    }

    /// <summary>
    /// Determines if the current object's placement bit mask allows it to be put on an object side.
    /// </summary>
    /// <param name="obj">An object reference to check</param>
    /// <returns>true if it bears the stipulated object side placement. false otherwise.</returns>
    public static bool IsAllowedOnObjectSide(GameObject obj)
    {
        return Utils.HasBit((int) GetObjectPlacement(obj), (int) PlaceOn.ObjectSide);
    }

    /// <summary>
    /// Determines if the current object's placement bit mask allows it to be put on the bottom of a wall.
    /// </summary>
    /// <param name="obj">An object reference to check</param>
    /// <returns>True if it bears the stipulated bottom wall placement. False otherwise.</returns>
    public static bool IsAllowedOnWallBottom(GameObject obj)
    {
        return Utils.HasBit((int) GetObjectPlacement(obj), (int) PlaceOn.WallBottom);
    }

    /// <summary>
    /// Determines if a placed object is on the ceiling
    /// </summary>
    /// <param name="obj">An object reference to the game object</param>
    /// <returns>True if the object is on the ceiling, false otherwise</returns>
    public static bool IsOnCeiling(GameObject obj)
    {
        // Answers from the allowed placement, not from where the object actually sits.
        return IsAllowedOnCeiling(obj);
    }

    /// <summary>
    /// Determines if an object can sit on kitchen surface
    /// </summary>
    /// <param name="objInfo">
    /// The information regarding to the specified <see cref="GameObject">GameObject</see>
    /// </param>
    /// <returns>
    /// True if the object can sit on kitchen surface. False otherwise.
    /// </returns>
    public static bool CanSitOnKitchenSurface(ObjectInfo objInfo)
    {
        // Only the first canSitOn entry is checked.
        return objInfo.canSitOn != null && objInfo.canSitOn.Length > 0 &&
               objInfo.canSitOn[0].Equals("KitchenSurface");
    }

    /// <summary>
    /// Determines if a placed object is on the wall
    /// </summary>
    /// <param name="obj">An object reference to the game object</param>
    /// <returns>True if the object is on the wall, false otherwise</returns>
    public static bool IsOnWall(GameObject obj)
    {
        if (obj == null)
        {
            return false;
        }
        // Requires a parent; the object counts as on a wall only when its direct parent has a
        // WallSide.
        return obj.transform.parent.GetComponent<WallSide>() != null;
    }

    /// <summary>
    /// Returns the name of the current storey
    /// </summary>
    /// <returns>
    /// The storey's name
    /// </returns>
    public string GetCurrentStoreyName()
    {
        if (currentStorey == null)
        {
            return "";
        }
        return currentStorey.gameObject.name;
    }

    /// <summary>
    /// Event emitted when changing the active storey
    /// </summary>
    /// <param name="storey">The current storey</param>
    public void OnChangeStorey(Transform storey)
    {
        // Cut-wall rendering is reset while the old storey is still current. It is refreshed for
        // the new one further down.
        if (currentStorey != null && Wall.GetRenderMethod() != Wall.RenderMethod.AllUp)
        {
            Wall.UpdateCutWallDisplay(Wall.RenderMethod.AllUp);
        }
        currentStorey = storey.GetComponent<Storey>();
        if (currentStorey != null && minimap.isActive)
        {
            minimap.Show(currentStorey.transform, true);
            minimap.SelectStorey(currentStorey);
            PlayerTarget.LocalAvatarStorey(currentStorey);
        }

        Toolbar.levelMenu.PopulateLevelsMenu();

        ArchRoom room = null;
        while ((room = ForEachRoom(room)) != null)
        {
            if (room.ceilingObj == null)
            {
                continue;
            }

            foreach (Transform t in room.ceilingObj.transform)
            {
                Downlight downlight = t.GetComponent<Downlight>();
                if (downlight != null)
                {
                    // Downlights are lit only in rooms of the current storey.
                    downlight.TurnOn(room.storey == currentStorey);
                }
            }
        }

        UpdateCeilingVisibility();
        if (Wall.GetRenderMethod() != Wall.RenderMethod.AllUp)
        {
            Wall.AllNeedCutDisplayUpdate();
        }
        if (Toolbar.levelMenu != null)
        {
            Toolbar.levelMenu.OnLevelUpdate();
        }

        toolbar.SetFloorName();
    }

    /// <summary>
    /// Changes the active storey to another
    /// </summary>
    /// <param name="storey">The target storey</param>
    /// <param name="heightOnly">if it is to keep the current top view and panning</param>
    public void ChangeStorey(Storey storey, bool heightOnly = false)
    {
        if (storey == null)
        {
            return;
        }

        // A blank storey can only be entered in sketch mode.
        if (storey.IsEmpty() && !sketchMode)
        {
            NotificationController.ShowWithInfoIcon("Storey is blank, draw in Sketch mode first.");
            return;
        }

        toolbar.SetFloorName(storey.name);

        // Aerial, sketch and area modes show just this storey and stop here. Every other mode
        // shows all storeys.
        if (aerialMode)
        {
            ShowStorey(storey, true, true);
            toolbar.CloseAllMenusExcept(Toolbar.placeObjectsMenu);
            return;
        }

        if (sketchMode)
        {
            ShowStorey(storey, true, false);
            SetSketchActive(true, true);
            toolbar.CloseAllMenusExcept(Toolbar.placeObjectsMenu);
            return;
        }

        if (areaMode)
        {
            ShowStorey(storey, true, false);
            SetAreaActive(true, true);
            toolbar.CloseAllMenus();
            return;
        }

        ShowAllStoreys();

        // Keeps the horizontal position and moves to the storey's floor height. If the move leaves
        // no current room, the nearest room is entered.
        if (heightOnly)
        {
            Vector3 standAtPos = transform.position;
            standAtPos.y = storey.transform.position.y;
            float angle = settings.enableAutoLeveling.BoolValue ? -settings.angleLevel.FloatValue : 0;
            StandAt(standAtPos, angle, false, 0.01f, false, true, () => {
                // Redecorate here as the current room is out of the new storey's floor level
                if (currentRoom == null)
                {
                    var targetRoom = NearestRoom(storey);
                    if (targetRoom == null)
                    {
                        return;
                    }
                    RoomButtonCB(targetRoom);
                }
            });
            return;
        }

        var closestRoom = NearestRoom(storey);
        if (closestRoom == null)
        {
            return;
        }
        RoomButtonCB(closestRoom);
    }

    /// <summary>
    /// Find the closest room relative to this position within the storey
    /// </summary>
    /// <param name="storey">The storey in which to search for the closest room</param>
    /// <param name="pos">the current position to base the nearest calculation</param>
    /// <returns>
    /// The nearest room to the current position
    /// </returns>
    private ArchRoom NearestRoom(Storey storey, Vector3 pos)
    {
        ArchRoom needle = null;
        ArchRoom closestRoom = null;
        float dist = 0f;
        float closestDist = float.MaxValue;

        // Rooms with a hidden floor are skipped. Returns null when no interior room qualifies.
        while ((needle = storey.ForEachInteriorRoom(needle)) != null)
        {
            if (needle.IsFloorHidden())
            {
                continue;
            }

            Vector3 testViewPoint = needle.GetPtInRoom();
            dist = Vector3.Distance(pos, testViewPoint);

            if (dist < closestDist)
            {
                closestRoom = needle;
                closestDist = dist;
            }
        }
        return closestRoom;
    }

    /// <summary>
    /// The overloaded function for determining the closest room from the current camera position and <see cref="NearestRoom(Storey, Vector3)"/>
    /// </summary>
    /// <param name="storey">The storey in which to search for the closest room</param>
    /// <returns>
    /// The nearest room to the current position
    /// </returns>
    private ArchRoom NearestRoom(Storey storey)
    {
        return NearestRoom(storey, transform.position);
    }

    /// <summary>
    /// Update the storey's visibility
    /// </summary>
    /// <param name="curStorey">The current storey to update if supplied</param>
    public void UpdateStoreyVisibility(Storey curStorey = null)
    {
        if (curStorey == null)
        {
            curStorey = currentStorey;
        }
        if (curStorey == null)
        {
            return;
        }
        if (walkThroughMode || vrMode)
        {
            ShowAllStoreys();
            return;
        }
        // Storeys at or below the target index are shown and those above are hidden. Walkthrough
        // and VR always show all storeys.
        for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
        {
            storey.gameObject.SetActive((storey.index <= curStorey.index));
        }
    }

    /// <summary>
    /// Shows a storey as active and allows me to focus on that specified storey
    /// </summary>
    /// <param name="targetStorey">The storey that should be viewable</param>
    /// <param name="defaultPitchAndHeight">If to use default pitch and height as preset by the settings</param>
    public void ShowStorey(Storey targetStorey, bool defaultPitchAndHeight = false, bool autoStandAt = true)
    {
        UpdateStoreyVisibility(targetStorey);
        // Get the storey's horizontal bounding box
        Vector3 pos, min, max;
        Utils.GetBBox(targetStorey.gameObject, out min, out max);
        // The box height is replaced by the storey's floor and ceiling elevations, so content
        // rising past the ceiling does not stretch it.
        max.y = targetStorey.GetCeilingElevation();
        min.y = targetStorey.GetElevation();
        pos = (min + max) / 2;

        float dist = Vector3.Distance(GetCameraTransform().position, pos);
        float pitch = transform.eulerAngles.x;
        if (defaultPitchAndHeight)
        {
            pitch = aerialPitch;
            // The distance fits the box's half-diagonal into half the vertical field of view. For
            // example, a half-diagonal of 10 with a 60° fov gives 10 / tan 30° ≈ 17.3.
            dist = (max - pos).magnitude / Mathf.Tan(Utils.DegToRad(cam.fieldOfView / 2f));
            pos -= transform.forward * (dist - mouseWheelCameraDistance) * settings.aerialCameraHeightScale.FloatValue;
        }
        else
        {
            pos -= transform.forward * dist;
        }

        if (targetStorey != currentStorey)
        {
            OnChangeStorey(targetStorey.transform);
        }

        if (autoStandAt)
        {
            StandAt(pos, pitch, false, cameraJumpTime, true, true, null);
        }

        // The position is stored after cameraJumpTime, so it records where the jump ends.
        Utils.CallMethodAfterDelay(this, () => {cameraStoreyPosition = transform.position;}, cameraJumpTime);

        if (mouseWheelCameraDistance != 0)
        {
            mouseWheelCameraDistanceOffset = mouseWheelCameraDistance;
        }
    }

    /// <summary>
    /// Show all storeys as active. This is typically done when in Walkthrough mode.
    /// </summary>
    public void ShowAllStoreys()
    {
        for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
        {
            storey.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Determines if the points lie within a room
    /// </summary>
    /// <param name="pt">The point to determine if it lies within th given room</param>
    /// <param name="room">The room's game object</param>
    /// <param name="height">The height of the room</param>
    /// <returns>True if the pt lies in a room, false otherwise</returns>
    public bool IsPtInRoom(Vector3 pt, ArchRoom room, float height = -1f)
    {
        if (room == null)
        {
            return false;
        }

        // The test runs in room space. The default height is the gap up to the previous sibling of
        // the room's parent, or unbounded when there is none.
        pt = room.transform.InverseTransformPoint(pt);
        if (height < 0)
        {
            Transform parent = room.transform.parent;
            Transform prevSib = Utils.PrevSibling(parent);
            if (prevSib == null)
            {
                height = float.MaxValue;
            }
            else
            {
                height = prevSib.localPosition.y - parent.localPosition.y;
            }
        }

        if (pt.y < 0 || pt.y > height)
        {
            return false;
        }

        Mesh mesh = Utils.GetObjectMesh(room.floorObj);
        // The point must lie on the room's floor mesh in 2D, within 0.001.
        return Utils.PtInFlatMesh(Utils.To2D(pt), mesh, 0.001f);
    }
    /// <summary>
    /// Overloaded function for determing if the point lies within any of the rooms
    /// </summary>
    /// <param name="pt">The point to determine if it lies within any of the rooms</param>
    /// <param name="interiorRoomsOnly">If it is to check the interior rooms only</param>
    /// <returns>True if the point lies within any of the rooms</returns>
    public bool IsPtInAnyRoom(Vector3 pt, bool interiorRoomsOnly = false)
    {
        bool isInRoom = false;
        foreach (var room in GetAllRooms(interiorRoomsOnly))
        {
            if (IsPtInRoom(pt, room))
            {
                isInRoom = true;
                break;
            }
        }

        return isInRoom;
    }

    /// <summary>
    /// Find if the room exist based on the supplied roomname
    /// </summary>
    /// <param name="roomName">The name of the room</param>
    /// <returns>The room if found, null otherwise</returns>
    public ArchRoom FindRoomByName(string roomName)
    {
        ArchRoom needle = null;
        while ((needle = ForEachRoom(needle)) != null)
        {
            if (needle.name == roomName)
            {
                return needle;
            }
        }
        return null;
    }
    /// <summary>
    /// Finds the room the camera is in.
    /// </summary>
    public ArchRoom FindRoom()
    {
        // No room is reported in aerial, sketch or preview modes.
        if (aerialMode || sketchMode || previewMode)
        {
            return null;
        }
        float height = float.MaxValue;
        Vector3 pos = transform.localPosition; // This is local to storey.
        if (currentRoom != null && IsPtInRoom(pos, currentRoom))
        {
            return currentRoom;
        }
        ArchRoom room;
        float elevation = 0;
        // Only the first active storey whose elevation band holds the position is searched. A
        // storey is bounded by the next active storey above, and the top one is unbounded.
        // Switching storey happens before the room search and stays even when no room matches.
        for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
        {
            if (!storey.gameObject.activeSelf)
            {
                continue;
            }

            height = float.MaxValue;
            elevation = storey.GetElevation();
            Storey above = storey.nextAbove;
            if (above != null && above.gameObject.activeSelf)
            {
                height = above.GetElevation() - elevation;
            }
            if (pos.y < elevation || pos.y > elevation + height)
            {
                continue;
            }
            if (storey != currentStorey)
            {
                OnChangeStorey(storey.transform);
            }

            room = null;
            while ((room = storey.ForEachInteriorRoom(room)) != null)
            {
                if (IsPtInRoom(pos, room, height))
                {
                    return room;
                }
            }
            break;
        }
        return null;
    }

    /// <summary>
    /// Sets the room the camera is in and updates the room menu and the bottom UI
    /// </summary>
    /// <param name="room">The room to set as current room</param>
    public void SetCurrentRoom(ArchRoom room)
    {
        // Aerial mode always clears the current room.
        if (aerialMode)
        {
            room = null;
        }
        // Reselecting the same room only refreshes the menu truncation.
        if (room == currentRoom)
        {
            if (Toolbar.roomMenu != null)
            {
                Toolbar.roomMenu.UpdateTruncation();
            }
            return;
        }
        currentRoom = room;
        if (Toolbar.roomMenu != null)
        {
            Toolbar.roomMenu.OnRoomUpdate(currentRoom);
        }
        if (aerialMode)
        {
            return;
        }
        _bottomUIController.ShowRoom(currentRoom);
        toolbar.CloseAllMenusExcept(Toolbar.placeObjectsMenu);
    }

    /// <summary>
    /// Returns a list of all rooms in the building
    /// </summary>
    /// <param name="interiorRoomsOnly">If it is to only get interior rooms</param>
    /// <returns>A list of all the rooms of the building</returns>
    public List<ArchRoom> GetAllRooms(bool interiorRoomsOnly = false)
    {
        // Includes rooms on inactive storeys.
        List<ArchRoom> rooms =  building.GetComponentsInChildren<ArchRoom>(true).ToList();
        if (interiorRoomsOnly)
        {
            rooms = rooms.FindAll(x => x.isInterior == true);
        }
        return rooms;
    }

    /// <summary>
    /// Returns the room's name
    /// </summary>
    /// <param name="room">The room object</param>
    /// <returns>The room's name</returns>
    public string GetRoomName(ArchRoom room)
    {
        if (room == null)
        {
            return "Select a room";
        }
        return room.roomName;
    }

    /// <summary>
    /// Called when a room in the StoreyMenu is selected
    /// </summary>
    /// <param name="room">The room that was selected</param>
    public void RoomButtonCB(ArchRoom room)
    {
        Utils.Log("Select room " + GetRoomName(room));
        Vector3 viewPoint = room.GetPtInRoom();
        Storey prevStorey = currentStorey;
        var angle = 0f;
        if (settings.enableAutoLeveling.BoolValue) {
            angle = -settings.angleLevel.FloatValue;
        }
        // The callback runs after the move: it enters walkthrough, sets the room, and refreshes
        // the minimap only when the storey changed.
        StandAt(viewPoint, angle, false, -1, false, true,
            () =>
            {
                OnWalkthroughMode();
                SetCurrentRoom(room);
                if (prevStorey != currentStorey)
                {
                    if (minimap.isActive == true)
                    {
                        minimap.DoMinimapToggle(true);
                    }
                }
            });
    }

    private void GetBBox(GameObject obj, out Vector3 min, out Vector3 max)
    {
        Transform[] children = obj.GetComponentsInChildren<Transform>();
        Utils.InitMinMax(out min, out max);

        foreach (Transform child in children)
        {
            Renderer renderer = child.gameObject.GetComponent<Renderer>();
            ObjectInfo objInfo = child.gameObject.GetComponent<ObjectInfo>();
            // Checked per transform: an object carrying ObjectInfo is skipped, but its children's
            // renderers still count.
            if (renderer != null && objInfo == null)
            {
                Utils.StretchBBox(ref min, ref max, renderer.bounds.min);
                Utils.StretchBBox(ref min, ref max, renderer.bounds.max);
            }
        }
    }
    
    /// <summary>
    /// Gets the bounding box of the building
    /// </summary>
    public void GetBuildingBBox(out Vector3 min, out Vector3 max)
    {
        GetBBox(building, out min, out max);
    }

    /// <summary>
    /// Set the preview mode to be active or not
    /// </summary>
    /// <param name="isPreview">If this mode is to active, or not active</param>
    /// <param name="force">If this mode is to be toggled as is without considering the default behaviour</param>
    public void SetPreviewActive(bool isPreview, bool force = false)
    {
        SetPreviewActive(isPreview, force, true);
    }

    /// <summary>
    /// Set the preview mode to be active or not
    /// </summary>
    /// <param name="isPreview">If this mode is to active, or not active</param>
    /// <param name="force">If this mode is to be toggled as is without considering the default behaviour</param>
    public void SetPreviewActive(bool isPreview, bool force, bool animated)
    {
        // No-op unless the state differs or force is set.
        if (isPreview == preview.isActive && !force)
        {
            return;
        }
        preview.Show(building != null ? building.transform : null, isPreview, animated);
    }

    /// <summary>
    /// Captures the preview mode current state to be then restored back after
    /// </summary>
    /// <param name="isPreview">If this mode is to active, or not active</param>
    /// <param name="force">If this mode is to be toggled as is without considering the default behaviour</param>
    /// <param name="animated">If animation is played before or after</param>
    public void CapturePreviewMode(bool isPreview, bool force, bool animated = true)
    {
        preview.Capture(building != null ? building.transform : null, isPreview, animated);
        // In preview mode the capture listener is notified. Otherwise preview is turned off on the
        // next frame without animation.
        switch (modeStatus)
        {
            // This preview capture was used in an Aerial Preview
            case (int) ModeState.PREVIEW:
                if (preview.OnCaptureFinished != null) {
                    preview.OnCaptureFinished(); 
                } break;
            default:
                Utils.CallMethodNextFrame(() => {
                    SetPreviewActive(false, true, false);
                });
                break;
        }
    }

    /// <summary>
    /// Determines if the area mode is to be turned off, on or toggled based on previous state
    /// </summary>
    /// <param name="isAreaMode">If the scene mode should be in area mode or not</param>
    /// <param name="force">Force the area scene to be opened or closed regardless of previous state</param>
    public void SetAreaActive(bool isAreaMode, bool force = false)
    {
        SetAreaActive(isAreaMode, force, true);

        // Entering area mode turns multi-select off; leaving it does not restore it.
        if(isAreaMode == true)
        {
            multiSelectMode = false;
        }
    }

    /// <summary>
    /// Determines if the area mode is to be turned off, on or toggled based on previous state
    /// </summary>
    /// <param name="isAreaMode">If the scene mode should be decorating the scene in 2D mode or not</param>
    /// <param name="force">Force the 2D scene to be opened or closed regardless of previous state</param>
    /// <param name="animated">If animation is played before or after</param>
    public void SetAreaActive(bool isAreaMode, bool force, bool animated)
    {
        AreaModuleController areaController = MainSystem.area2D;

        if (isAreaMode == areaController.isActive && !force)
        {
            return;
        }

        areaController.Show(currentStorey != null ? currentStorey.transform : null, isAreaMode, animated);
    }

    /// <summary>
    /// Determines if the sketch mode is to be activated or deactivated
    /// </summary>
    /// <param name="isSketch">If the scene mode should be decorating the scene in 2D mode or not</param>
    /// <param name="force">Force the 2D scene to be opened or closed regardless of previous state</param>
    public void SetSketchActive(bool isSketch, bool force = false)
    {
        SetSketchActive(isSketch, force, true);
		if (isSketch){
			multiSelectMode = false;
		}
    }

    /// <summary>
    /// Determines if the sketch mode is to be activated or deactivated
    /// </summary>
    /// <param name="isSketch">If the scene mode should be decorating the scene in 2D mode or not</param>
    /// <param name="force">Force the 2D scene to be opened or closed regardless of previous state</param>
    /// <param name="animated">If animation is played before or after</param>
    public void SetSketchActive(bool isSketch, bool force, bool animated)
    {
        if (isSketch == sketch.isActive && !force)
        {
            return;
        }
        sketch.Show(currentStorey != null ? currentStorey.transform : null, isSketch, animated);
    }

    /// <summary>
    /// Setup the sketch mode scene view
    /// </summary>
    public void OnSketchMode()
    {
        rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        PlayerTarget.LocalAvatarAerialMode(false);
        modeStatus = (int) ModeState.SKETCH;
    }

    /// <summary>
    /// Setup the calculate mode scene view
    /// </summary>
    public void OnCalculateMode()
    {
        rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        PlayerTarget.LocalAvatarAerialMode(false);
        modeStatus = (int) ModeState.CALCULATE;
    }

    /// <summary>
    /// To apply antialiasing to the scene 
    /// </summary>
    /// <param name="flag">If set to true, 8x antialiasing will be apply. False to apply the recorded world antialiasing setting</param>
    public void Apply2DAA(bool flag)
    {
        try
        {
            if (flag)
            {
                // 8x in 2D, otherwise the recorded setting. A failure is logged, not thrown.
                QualitySettings.antiAliasing = 8;
            }
            else
            {
                QualitySettings.antiAliasing = settings.recordedAASetting;
            }
        }
        catch (Exception e)
        {
            Utils.LogError("Unable to assign AA on current state: " + e.Message);
        }
    }

    /// <summary>
    /// Determine the safe aerial view position for a corresponding pitch.
    /// </summary>
    /// <param name="pitch">The specified aerial view pitch</param>
    /// <returns>The safe aerial view position for the specified pitch</returns>
    public Vector3 GetSafeAerialViewPosition(float pitch)
    {
        Vector3 min, max;
        float heightScale = settings.aerialCameraHeightScale.FloatValue;
        // A blank storey uses a fixed 20 × 6 × 20 box and ignores the height scale setting.
        if (!Utils.GetBBox(currentStorey.gameObject, out min, out max))
        {
            // Storey is blank, so manufacture bbox instead.
            Bounds bounds = DefaultStoreyBounds();
            min = bounds.min;
            max = bounds.max;
            heightScale = 1.0f;
        }

        return CalculateAerialViewPos(min, max, pitch, heightScale);
    }

    public Bounds DefaultStoreyBounds()
    {
        Bounds bounds = new Bounds();
        bounds.SetMinMax(new Vector3(-10f, 0, -10f), new Vector3(10f, 6f, 10f));
        return bounds;
    }

    /// <summary>
    /// Calculate the aerial view position for a storey according to the camera view pitch.
    /// </summary>
    /// <param name="min">The minimum position of a storey</param>
    /// <param name="max">The maximum position of a storey</param>
    /// <param name="pitch">The camera view pitch, where the value ranges from 0 to 360.</param>
    /// <returns>The aerial camera position</returns>
    public Vector3 CalculateAerialViewPos(Vector3 min, Vector3 max, float pitch, float heightScale)
    {
        Vector3 pos = (min + max) / 2;
        float halfHeight = (max - pos).magnitude;
        // The distance at which the half-diagonal fills half the field of view. The larger of the
        // vertical and horizontal results is kept. For example, 10 / sin 30° gives 20.
        float dist = halfHeight / Mathf.Sin(Utils.DegToRad(mCamera.fieldOfView / 2.0f));
        float dist2 = halfHeight / Mathf.Sin(Utils.DegToRad(GetFovX() / 2.0f));
        if (dist2 > dist)
        {
            dist = dist2;
        }
        Transform tr = mCamera.transform;
        // The camera is pitched only to read its forward vector, then its rotation is restored.
        Quaternion savedRotation = tr.localRotation;
        var euler = tr.eulerAngles;
        euler.x = pitch;
        tr.eulerAngles = euler;
        pos -= tr.forward * dist * heightScale;
        tr.localRotation = savedRotation;
        return pos;
    }

    /// <summary>
    /// Automatically move the camera to Aerial Mode
    /// </summary>
    public void AerialMode()
    {
        previousRoom = currentRoom;
        aerialPitch = defaultAerialPitch;
        Vector3 pos = GetSafeAerialViewPosition(aerialPitch);

        StandAt(pos, aerialPitch, false, -1, true, true, null);
    }

    /// <summary>
    /// Automatically move the camera to Walkthrough Mode
    /// </summary>
    public void WalkthroughMode()
    {
        // Falls back to the first room. A remembered room on another storey is swapped for the
        // current storey's room nearest the same point. With no rooms at all, the camera stands at
        // the origin at head height.
        if (previousRoom == null)
        {
            previousRoom = ForEachRoom();
        }
        if (previousRoom != null)
        {
            Storey curStorey = self.currentStorey;
            if (previousRoom.storey != curStorey)
            {
                Vector3 viewPoint = previousRoom.GetPtInRoom();
                ArchRoom nearest = curStorey != null ? NearestRoom(curStorey, viewPoint) : null;
                if (nearest != null)
                {
                    previousRoom = nearest;
                }
            }
            RoomButtonCB(previousRoom);
        }
        else
        {
            WalkthroughMode(new Vector3(0, settings.defaultHeadHeight.FloatValue, 0));
        }
    }

    /// <summary>
    /// Walkthrough mode with the specified position where the camera should stand
    /// </summary>
    /// <param name="standAtPos">Where the camera should stand in Walkthrough mode</param>
    public void WalkthroughMode(Vector3 standAtPos)
    {
        StandAtLite(standAtPos, 0, transform.eulerAngles.y, cameraJumpTime);
        OnWalkthroughMode();
    }

    /// <summary>
    /// Triggered when user changed to Aerial Mode
    /// </summary>
    public void OnAerialMode()
    {
        PlayerTarget.LocalAvatarAerialMode(true);
        modeStatus = (int) ModeState.AERIAL;
        UpdateAerialOrWalkthroughMode();
    }

    /// <summary>
    /// Triggered when user changed to Walkthrough Mode
    /// </summary>
    public void OnWalkthroughMode()
    {
        PlayerTarget.LocalAvatarAerialMode(false);
        modeStatus = (int) ModeState.WALKTHROUGH;
        UpdateAerialOrWalkthroughMode();
    }

    /// <summary>
    /// Triggered when user changed to Preview mode
    /// </summary>
    public void OnPreviewMode()
    {
        modeStatus = (int) ModeState.PREVIEW;
    }

    /// <summary>
    /// Triggered to update ceiling surfaces startus to be visible or not visible.
    /// </summary>
    public void UpdateCeilingVisibility()
    {
        ArchRoom room = null;
        while ((room = ForEachRoom(room)) != null)
        {
            room.UpdateCeilingVisibility();
        }
        ShowCeilingFixtures(ShouldShowCeilingFixtures());
        ShowCornices(ShouldShowCornices());
    }

    /// <summary>
    /// Triggers to update storey visibility, ceiling visibility and Aerial/Walkthrough status
    /// </summary>
    public void UpdateAerialOrWalkthroughMode()
    {
        // Does nothing until a current storey exists.
        if (currentStorey == null)
        {
            return;
        }

        UpdateStoreyVisibility();
        rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        UpdateCeilingVisibility();
        
        ArchRoom room = null;
        while ((room = ForEachRoom(room)) != null)
        {
            room.UpdateAerialOrWalkthroughMode();
        }
    }

    /// <summary>
    /// Signal to close all menus across the UI menus
    /// </summary>
    public void CloseAllMenus()
    {
        toolbar.CloseAllMenus();
        highlighter.ClearHighlightedObjects();
    }
}
