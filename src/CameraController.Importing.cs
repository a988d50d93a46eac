/*
 * Turns asset descriptions into scene objects, removes objects from the scene, and moves or turns
 * the camera. StartImportingObject gets a name and shared info from a URL, then takes one of three
 * routes. It builds a built-in prefab (bench, column, beam, stairs), or copies an instance already
 * loaded for that URL, or makes a placeholder sized from the shared extents and queues the real
 * download. ImportObject instantiates a prefab under the current storey and, when interactive,
 * deselects and arms it for placement. RemoveObject clears selection and touch references, records
 * undo, unsnaps the object and hands it to a skirting, opening, wall or plain destroy path.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Controls the main camera.
/// </summary>
public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    #region Public Functions

    /// <summary>
    /// Since this is a static, easy to get component that is always active
    /// at runtime, we will make this the entry point for importing assets
    /// that were downloaded from the asset manager.
    /// </summary>
    /// <param name="url">url of the downloaded asset</param>
    public GameObject StartImportingObject(string url, string name = null, SharedObjectInfo sharedInfo = null, Transform parent = null, bool interactive = true)
    {
        // Name and shared info are only looked up from the URL when a URL is given; with a null
        // URL the caller must pass both, or the check below returns null.
        if (url != null)
        {
            if (name == null)
            {
                name = Path.GetFileNameWithoutExtension(url);
            }

            // A negative uniqueId counts as unregistered, so the info found by URL replaces what
            // was passed in.
            if (sharedInfo == null || sharedInfo.uniqueId < 0)
            {
                sharedInfo = ObjectIdMap.FindByURL(url);
            }
        }

        if ((name == null) || (sharedInfo == null))
        {
            return null;
        }

        if (interactive)
        {
            // we should set this to deselect old objects.
            // when a new item is created
            self.createdNewItem = true;
        }


        // new built in types that don't require download.
        GameObject bench = null;

        // Built-in geometry types come from prefabs on ReadIFC.self and need no download; if
        // ImportObject returns null (for example with no current storey), bench stays null and the
        // method carries on to the lookup and placeholder path below.
        if (sharedInfo.geomType == ObjectGeomType.KitchenBench)
        {
            bench = ImportObject(ReadIFC.self.benchPrefab, null, interactive, false);
        }        
        else if (sharedInfo.geomType == ObjectGeomType.ColumnAuto)
        {
            bench = ImportObject(ReadIFC.self.columnPrefab, null, interactive, false);
        }
        else if (sharedInfo.geomType == ObjectGeomType.Beam)
        {
            bench = ImportObject(ReadIFC.self.beamPrefab, null, interactive, false);
        }
        else if (sharedInfo.geomType == ObjectGeomType.Stairs)
        {
            bench = ImportObject(ReadIFC.self.stairsPrefab, null, interactive, false);
        }
        
        if (bench != null)
        {
            ObjectInfo benchInfo = null;

            if (bench != null)
            {
                benchInfo = bench.GetComponent<ObjectInfo>();
            }

            if (benchInfo != null)
            {
                benchInfo.uniqueId = sharedInfo.uniqueId;
                // capitalise first letter
                string str = name;
                // The empty-name guard is needed because First() throws on an empty sequence; for
                // example "bench" becomes "Bench".
                if (name != "")
                {
                    char first = name.First();
                    str = first.ToString().ToUpper() + name.Substring(1);
                }

                benchInfo.name = str;
                // Stored extents are doubled to get full dimensions, so extents (0.5, 0.45, 0.3)
                // give dimensions (1, 0.9, 0.6).
                benchInfo.dimensions = sharedInfo.extents * 2.0f;
                benchInfo.snapSides = sharedInfo.snapSides;

                // Init runs after id, name, dimensions and snap sides are set, and before
                // GetColumn and GetStairs, so the column flags and stair type below are applied on
                // top of the initialised object.
                benchInfo.Init();

                Column col = benchInfo.GetColumn();

                if (col != null)
                {
                    col.flags = sharedInfo.columnFlags;
                }

                var stairs = benchInfo.GetStairs();
                if (stairs != null)
                {
                    // The stair type is set before the snap shape is rebuilt and the object
                    // oriented, so both use the chosen stair layout.
                    stairs.SetType(sharedInfo.stairType);
                    if (benchInfo.snapShape != null)
                    {
                        benchInfo.snapShape.UpdateSnapShape();
                    }

                    OrientNewObject(bench);
                }
            }

            return bench;

        }

        // When an instance for this URL is already loaded, it is copied with isDuplicating set,
        // and no placeholder or download is needed.
        var prefabObj = ObjectIdMap.FindInstanceByURL(url);
        if (prefabObj != null)
        {
            return ImportObject(prefabObj, null, interactive,true);
        }

        GameObject copyObj, scaleNode = null;
        if (sharedInfo.geomType == ObjectGeomType.ColumnAsset)
        {
            copyObj = ImportObject(ReadIFC.self.columnPrefab, null, interactive,false);
        }
        else
        {
            // The placeholder is a networked swapped prefab with a scale node child that holds a
            // unit cube. The cube is scaled to twice the extents and raised to the centre's y. For
            // example, extents (0.4, 1, 0.4) and centre.y 1 give a 0.8 × 2 × 0.8 box spanning
            // local y 0 to 2.
            copyObj = Multiplayer.Instantiate(ReadIFC.self.swappedPrefab, name, parent, -1);
            var jumpBone = UnityEngine.Object.Instantiate(ReadIFC.self.scaleNodePrefab, copyObj.transform, false);
            // create a cube which is 1,1,1
            // change its transform to correct dimensions
            scaleNode = GameObject.CreatePrimitive(PrimitiveType.Cube);
            scaleNode.AddComponent<GameObjectMaterialsCleaner>();
            scaleNode.transform.SetParent(jumpBone.transform, false);
            scaleNode.transform.localPosition = new Vector3(0.0f, sharedInfo.centre.y, 0.0f);
            scaleNode.transform.localScale = sharedInfo.extents * 2.0f;
        }

        var info = copyObj.GetComponent<ObjectInfo>();
        info.uniqueId = sharedInfo.uniqueId;
        info.dimensions = sharedInfo.extents * 2.0f;
        info.snapSides = sharedInfo.snapSides;

        // This is set after any ImportObject call, which clears the flag, so the ColumnAsset
        // column also stays marked as a placeholder until its download arrives.
        info.isPlaceHolder = true;

        if (scaleNode != null)
        {
            // Placement adjustment runs only on the cube path, since the column route has no scale
            // node.
            AdjustObjectBasedOnPlacement(copyObj, scaleNode);
        }

        info.Init();
        {
            Column col = info.GetColumn();
            if (col != null)
            {
                col.flags = sharedInfo.columnFlags;
            }
        }

        // Without a URL nothing is queued and the placeholder stays as it is.
        if (url != null)
        {
            QueueAssetDownload(url, copyObj);
        }


        if (interactive)
        {
            // The placeholder route only updates the highlight itself when interactive.
            PrepareInteractivePlacement(copyObj);
            highlighter.UpdateHighlight();
        }


        return copyObj;
    }

    public GameObject ImportObject(GameObject prefab, GameObject placeHolder = null, bool startInteractive = true, bool isDuplicating = false)
    {
        // Without a current storey there is nothing to parent to, so no object is created.
        if (prefab == null || currentStorey == null)
        {
            return null;
        }

        GameObject obj = InstantiateObject(prefab.name, prefab, placeHolder, isDuplicating);

        // When a placeholder is given, parenting is left to InstantiateObject; otherwise the new
        // object is put under the current storey.
        if (placeHolder == null)
        {
            if (startInteractive)
            {
                if (touchingObj != null)
                {
                    // special fast case as we are already touching an object.
                    RemoveObject(touchingObj);
                }

                // if swapping...
                // new armed object now owns currently selected edit... so
                // deselect old stuff as it will be deleted.
                Deselect();
            }

            // worldPositionStays is false, so the prefab's local transform is kept relative to the
            // storey.
            obj.transform.SetParent(currentStorey.transform, false);

        }

        var info = obj.GetComponent<ObjectInfo>();

        if (startInteractive)
        {
            PrepareInteractivePlacement(obj);

            if (info != null)
            {

                // Only in interactive placement does a snappable object copy properties from a
                // previously selected one.
                var snapObj = info.GetSnappableDynamicObject();

                if (snapObj != null && snapObj.HasPreviouslySelected())
                {
                    snapObj.InheritProperties();
                }
            }
        }

        highlighter.UpdateHighlight();

        if (info != null)
        {
            info.isPlaceHolder = false;
      
            info.UpdateHoles();

            // An object that cuts holes also makes its parent refresh holes, since the hole shows
            // in the parent's geometry.
            if (info.CutsHoles())
            {
                info = obj.transform.parent.GetComponent<ObjectInfo>();
                if (info != null)
                {
                    info.UpdateHoles();
                }
            }

        }

        return obj;
    }


    public GameObject ImportObject(string path)
    {
        // Resources.Load returns null for a path it cannot find, which leads to the early return.
        GameObject prefab = (GameObject)Resources.Load(path);
        if (prefab == null)
        {
            return null;
        }

        return ImportObject(prefab);
    }

    public void RemoveObject(GameObject obj, bool isInteractive = true)
    {
        // Interactive removal checks CanDelete first. Non-interactive removal checks it only after
        // the storey test, so storeys skip it and go to DeleteStorey.
        if (isInteractive && !CanDelete(obj))
        {
            return;
        }

        // Selection and touch references are cleared before anything is torn down, so nothing
        // keeps pointing at the removed object.
        if (selectedObj == obj)
        {
            Deselect();
            poController.pouiHandler.ResetSelectedObject();
        }

        if (touchingObj == obj)
        {
            touchingObj = null;
        }
        if (touchingParent == obj)
        {
            touchingParent = null;
        }
        if (touchingLastGoodParent == obj)
        {
            touchingLastGoodParent = null;
        }

        if (obj == null)
        {
            return;
        }

        if (!isInteractive)
        {
            var storey = obj.GetComponent<Storey>();
            if (storey != null)
            {
                DeleteStorey(storey, isInteractive);
                return;
            }

            if (!CanDelete(obj))
            {
                return;
            }
        }

        Multiplayer.RemoveNetId(obj);

        // Openings skip mesh destruction here and are deleted by their own Delete call below.
        // Other objects have their meshes destroyed, with the last argument depending on whether a
        // material reference exists for the object.
        var opening = GetOpening(obj, false);
        if (opening == null)
        {
            bool isAppliedMaterial = GetMaterialReference(obj, ApplyType.NONE) != null;
            Utils.DestroyMeshes(obj, false, !isAppliedMaterial);
        }

        var info = obj.GetComponent<ObjectInfo>();



        if (info != null)
        {
            SceneTrackers.DestroyObject(info);
        }

        if (info != null)
        {
            // Interactive deletes, and objects not yet added to the open undo group, record the
            // whole object. Otherwise, inside an open group, each child that has an ObjectInfo is
            // added under the object's existing undo node.
            if (isInteractive || (UndoAction.isOpen && !info.HasBit(BaseFlags.AddedToUndo)))
            {
                // per obj and hierarchy
                UndoAction.Add(UndoType.DeleteObject, obj, (int)UndoBound.ThisObject, true);
            }
            else if (UndoAction.isOpen)
            { // add children to undo if there is an open group
                var node = UndoAction.FindCurrentNode(obj, (int)UndoBound.ThisObject);

                for (int i = 0; i < obj.transform.childCount; i++)
                {
                    var child = obj.transform.GetChild(i);

                    if (child == null || child.GetComponent<ObjectInfo>() == null)
                    {
                        continue;
                    }

                    // per obj and hierarchy
                    UndoAction.Add(UndoType.DeleteObject, child.gameObject, (int)UndoBound.ThisObject, true, node);
                }
            }

            if (info.snapShape != null)
            {
                info.snapShape.Unsnap();
            }

            info.OnMoved();
            info.DestroyDimensionLines();

            // The object is picked up if it isn't already, before its snaps are removed.
            if (!info.HasBit(ObjectFlags.IsPickedUp))
            {
                info.PickUp(false);
            }

            // 1. delete snaps
            info.UnsnapFromAllObjects(true);

            ObjectInfo child_iter = null;
            // ForEachDescendantObject is iterated by passing the previous result back in: null
            // starts the walk and null ends it, and each descendant leaves its storey list.
            while ((child_iter = info.ForEachDescendantObject(child_iter, true)) != null)
            {
                child_iter.RemoveFromStoreyList();
            }
        }

        // For swapped objects the geometry instance leaves the map, and a queued download is
        // cancelled only when no instances of that asset remain.
        if (obj.CompareTag("Swapped"))
        {
            var geomObj = GetGeometryObject(obj);

            if (geomObj != null)
            {
                ObjectIdMap.RemoveInstance(geomObj);

                SharedObjectInfo sharedInfo = ObjectIdMap.Find(obj);

                int queueIndex = -1;
                // if there are no more instances of this thing in the scene, we can cancel that download. Any existing instance in this scene
                // does not provide a safe proof that no future instance will be in the scene since downloads take a while.
                if ((sharedInfo != null) && (sharedInfo.instances.Count == 0))
                {
                    queueIndex = FindQueuedAsset(sharedInfo.url);
                }

                if (queueIndex >= 0)
                {
                    CancelObjectDownload(queueIndex);
                }
            }
        }

        Wall wall = GetSelectedWall(obj);

        var skirting = obj.GetComponent<SkirtingObj>();

        // Only the first matching kind is used: skirting is disabled rather than destroyed,
        // openings notify in-bay objects before deleting, walls go through DeleteWall, and
        // anything else is destroyed.
        if (skirting != null)
        {
            skirting.skirting.EnableSkirting(false, isInteractive);
        }
        else if (opening != null)
        {
            MainSystem.inBayObjects.OnOpeningDelete(opening);
            opening.Delete(isInteractive);
        }
        else if (wall != null)
        {
            Wall.DeleteWall(wall, true, isInteractive);
        }
        else
        {
            Destroy(obj);
        }
    }
    #endregion

    #region Private Functions

    #region Functions

    private void CamForward(float dist, bool isStrafe = false, Vector3? focalPoint = null)
    {
        Transform camTrans = GetCameraTransform();
        Vector3 direction = camTrans.forward;

        // Orthographic zoom shrinks the size instead of moving the camera, with a floor of 0.1;
        // for example size 5, dist 2 and orthoZoomScale 0.5 give 4.
        if (cam.orthographic)
        {
            cam.orthographicSize -= dist * orthoZoomScale;
            cam.orthographicSize = Mathf.Max(cam.orthographicSize, 0.1f);
        }
        else
        {
            // Calculate how much to move us and move
            //
            if (isStrafe)
            {
                direction = camTrans.right;
            }
            else
            {
                direction = camTrans.forward;
            }

            // With a focal screen point, movement follows the ray through that point instead of
            // the camera axis.
            if (focalPoint != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(focalPoint.Value);
                direction = ray.direction;

                if (!aerialMode)
                {
                    direction.y = 0.0f;
                }
            }

            // Outside aerial mode the direction is flattened and renormalised, so movement stays
            // horizontal.
            if (!aerialMode)
            {
                direction.y = 0.0f;
                direction.Normalize();
            }

            // force is used for a decelerative motion
            if (dist == 0)
            {
                return;
            }

            // The camera is stopped short at wall sides along the signed direction within |dist|.
            // For example, dist 0.5 at deltaTime 0.02 gives velocity 25, and a WallSide hit 0.3
            // away cuts it to 0.3, so forwardForce is direction × 0.3. When deltaTime is 0,
            // forwardForce is left unchanged.
            if (Time.deltaTime > 0)
            {
                var velocity = dist / Time.deltaTime;

                float sig = Mathf.Sign(velocity);

                RaycastHit[] hits = Physics.RaycastAll(camTrans.position, direction * sig, Mathf.Abs(dist));

                velocity = Mathf.Abs(velocity);

                foreach (RaycastHit hit in hits)
                {
                    if (hit.distance < velocity && hit.transform.CompareTag("WallSide"))
                    {
                        velocity = hit.distance;
                    }
                }

                forwardForce = direction * velocity * sig;
            }

            // DetectDoor is given the camera axis in the direction of motion, not the focal ray.
            if (isStrafe)
            {
                DetectDoor((dist > 0) ? camTrans.right : -camTrans.right);
            }
            else
            {
                DetectDoor((dist > 0) ? camTrans.forward : -camTrans.forward);
            }

        }

        UpdateSelectedDimensions();


    }

    private void CamTurn(float angle, bool toTheLeft)
    {
        // A zero angle returns early and skips the dimension refresh.
        if (angle == 0)
        {
            return;
        }
        
        Vector3 angles = transform.eulerAngles;
        

        if (toTheLeft)
        {
            angle = -angle;
        }

        angles.y += angle;
        // cameraStartAngle follows the same yaw change; a 15° turn to the left gives -15 on both.
        cameraStartAngle += angle;

        transform.eulerAngles = angles;

        UpdateSelectedDimensions();

    }

    #endregion

    #region MonoBehaviour

    private void OnPressEscapeFunction()
    {
        // Each Escape press does one thing, in this order: leave VR, else leave full screen, else
        // quit on Android.
        if (Input.GetKeyDown(KeyCode.Escape))
        {

            if (vrRef.IsVR())
            {
                SetVR(false);
                return;
            }

            if (Screen.fullScreen)
            {
                WindowsHelper.self.DoFullScreen(false);
                return;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                Application.Quit();
            }
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        ApexTouch.OnFocus(focus);
    }

    private void OnDrawGizmos()
    {
        // Editor gizmos draw snap-opening and system debug shapes for the current storey.
        snapOpening.OnDrawGizmos(currentStorey);
        MainSystem.OnDebugDraw(currentStorey);
    }

    #endregion

    #endregion

    #region Call backs

    public void OnScreenSizeChanged()
    {
        MainSystem.area2D.sideBar.UpdateGroupMaterials();
    }

    #endregion

    public void ToggleFPS()
    {
        // The FPS text object's active state follows the flag.
        isFpsActive = !isFpsActive;
        fpsText.SetActive(isFpsActive);
    }

    #region Utility functions

    /// <summary>
    /// Returns the camera currently in use: the sketch or preview camera when
    /// that mode is active, otherwise the main camera.
    /// </summary>
    public Camera GetCamera()
    {
        // Sketch mode is checked first, so its camera wins when sketch and preview are both
        // active.
        if (sketchMode && sketch.isActive)
        {
            return sketch.structure.mainCamera;
        }
        else if (previewMode && preview.isActive)
        {
            return preview.structure.mainCamera;
        }

        return cam;
    }

    public Transform GetCameraTransform()
    {
        // In VR the Cardboard head transform is used when that SDK is on; otherwise it is the
        // controller's own transform.
        if (!VR.IsVR())
        {
            return GetCamera().transform;
        }
        else
        {
            if (VR.useCardboardSDK) return VR.CardboardHeadTransform;
            else return transform;
        }
    }

    /// <summary>
    /// Returns the ceiling height for an object to snap, if the object is
    /// allowed on the ceiling.
    /// </summary>
    public float GetObjectOnCeilingHeight(GameObject obj)
    {
        // A return of 0 also stands for "not allowed on the ceiling".
        if (IsAllowedOnCeiling(obj))
        {
            return GetCeilingHeight();
        }

        return 0.0f;
    }
    #endregion
}
