/*
 * Keeps wall heights, horizontal cut views, on-screen height markers, undo records and saved data
 * in step with edits, mostly through shared static queues and flags that batch passes drain later.
 * NotifyHeightChange fills changedHeightList, which UpdateCeilingHeights drains to decide, island
 * by island, which walls reach the ceiling. NeedCutGeometry, AllNeedCutGeometry and
 * AllNeedCutDisplayUpdate only raise requests. UpdateCutWallDisplay first runs
 * UpdateAllCutWallGeometry to re-slice meshes at cutHeight, then swaps each cuttable object
 * between its full and cut versions. Write and Read share one field order, so a change to either
 * must be made in both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;

public partial class Wall : BaseObject, Walkthrough2D.Sketch.Directable {

    // the height of the wall if the wall top was in the same plane as the storey ceiling

    public static void UpdateAllAttachedObjects() {

        // An empty queue does nothing, so the queue and the log line are only touched when walls
        // are pending. IsValid skips walls that were queued and then destroyed.
        if (toUpdateObjects.Count > 0) {
            try {
                Utils.LogUpdateOverview("Wall.UpdateAllAttachedObjects for " +
                    toUpdateObjects.Count + " walls");
                for (int i = 0; i < toUpdateObjects.Count; i++) {
                    Wall w = toUpdateObjects[i];
                    if (IsValid(w)) {
                        Utils.LogUpdate(" Wall.UpdateAllAttachedObjects: update " + w.description);
                        w.UpdateObjects();
                    }
                }
                Utils.LogUpdate(" Wall.UpdateAllAttachedObjects done");

            } catch (System.Exception e) {
                // A failure anywhere clears NeedObjectUpdate on every valid queued wall, including
                // ones already updated, and the queue is cleared below either way, so the rest of
                // the batch is dropped rather than retried.
                Utils.LogError("Wall.UpdateAllAttachedObjects: " + e);
                for (int i = 0; i < toUpdateObjects.Count; i++) {
                    Wall w = toUpdateObjects[i];
                    if (IsValid(w))
                        w.ClearBit(WallFlags.NeedObjectUpdate);
                }
            }

            toUpdateObjects.Clear();
        }
    }

    /// <summary>
    /// Does a breadth-first walk over the wall graph and returns the largest internalHeight among
    /// all walls reached, this wall included. temp grows while it is iterated, and ContainedBy
    /// stops loops in joint cycles from adding the same vector twice. Each wall can be visited
    /// through both of its vectors, which does not change the maximum.
    /// </summary>
    public float FindTallestConnectedWall() {
        List<WallVec> temp = new List<WallVec>();
        temp.Add(wallVecs[0]);
        temp.Add(wallVecs[1]);
        float tallestInternalHeight = -1;
        for (int i = 0; i < temp.Count; i++) {
            WallVec v = temp[i];
            if (v.wall.internalHeight > tallestInternalHeight)
                tallestInternalHeight = v.wall.internalHeight;
            // Moving to otherWay makes startJoint the joint to expand from. Excluding v stops the
            // walk from re-adding the vector it came from.
            v = v.otherWay;
            WallJoint joint = v.startJoint;
            if (joint != null) {
                WallVec temp2 = null;
                while ((temp2 = joint.ForEachWallVec(temp2)) != null) {
                    if (temp2 != v && !temp2.ContainedBy(temp)) {
                        temp.Add(temp2);
                    }
                }
            }
        }

        return tallestInternalHeight;
    }

    /// <summary>
    /// The Contains check keeps each wall in the queue once, however many times its heights change
    /// before UpdateCeilingHeights runs.
    /// </summary>
    public void NotifyHeightChange() { // call when one joint's height changes
        if (!changedHeightList.Contains(this)) {
            changedHeightList.Add(this);
        }
    }

    /// <summary>
    /// Decides reachesCeiling for every wall linked to an auto-ceiling wall, then recomputes
    /// unknown joint heights for the changed walls and empties the queue. Returns at once when
    /// nothing was queued.
    /// </summary>
    public static void UpdateCeilingHeights() { // update autoceilings
        if (changedHeightList.Count == 0)
            return;

        Utils.LogUpdateOverview("UpdateCeilingHeights " + changedHeightList.Count + " Walls pending");

        // first, find walls which are on autoReachCeiling, or are connected
        // to such.   They could have moved up or down

        List<Wall> list = new List<Wall>();
        List<WallVec> list1 = new List<WallVec>();
        List<WallVec> list2 = new List<WallVec>();

        for (int i = 0; i < changedHeightList.Count; i++) {
            Wall w = changedHeightList[i];
            // A wall whose joints are not set up is skipped, because the branch below dereferences
            // startJoint without a null check.
            if (w == null || !w.AreJointsSetUp())
                continue;

            if (w.autoReachCeiling) {
                if (!list.Contains(w))
                    list.Add(w);
            }
            else {
                // A changed wall that is not on auto is not reclassified itself here; instead, any
                // auto walls meeting it at the start joints of either of its vectors are seeded.
                for (int j = 0; j < 2; j++) {
                    WallVec v = w.wallVecs[j];
                    WallJoint joint = v.startJoint;
                    WallVec temp = null;
                    while ((temp = joint.ForEachWallVec(temp)) != null) {
                        if (temp.wall.autoReachCeiling && !list.Contains(temp.wall))
                            list.Add(temp.wall);
                    }
                }
            }
        }

        // here, list contains all walls which are on auto, or connected to autos


        float eps = 0.001f;
        // Indexed by wallVecs index and reset for each wall. reachedEnd[j] means vector j has
        // manual ceiling reachers on both sides. reachedPrev[j] means the wall climbs to the lower
        // of those reachers' heights while the next one reaches the ceiling.
        bool[] reachedEnd = new bool[2];
        bool[] reachedPrev = new bool[2];

        // The loop ends because each pass removes at least its seed wall from list: the first
        // vector examined below is that wall's own wallVecs[0].
        while (list.Count > 0) {
            // find islands

            list1.Clear();
            list2.Clear();
            Wall w = list[list.Count - 1]; // start at end
            list2.Add(w.wallVecs[0]);
            list2.Add(w.wallVecs[1]);

            // Floods out from the seed into list2, expanding through a joint only when no manual
            // ceiling reacher is found from that vector, so islands are bounded by manually set
            // walls.
            for (int i = 0; i < list2.Count; i++) {

                WallVec v = list2[i].otherWay;

                WallVec temp = v.FindNextManualCeilingReacher();
                if (temp == null) {
                    WallJoint joint = v.startJoint;
                    if (joint != null) {
                        WallVec temp2 = null;
                        while ((temp2 = joint.ForEachWallVec(temp2)) != null) {
                            if (temp2 != v && !temp2.ContainedBy(list2))
                                list2.Add(temp2);
                        }
                    }
                }
            }
            float minReachingCeiling = float.MaxValue;
            for (int i = 0; i < list2.Count; i++) {
                WallVec v = list2[i];
                w = v.wall;
                // Drops the reverse vector when it comes right after, as it does for the seed
                // pair, so that wall is classified once rather than twice.
                if (i + 1 < list2.Count && list2[i + 1] == v.otherWay) {
                    list2.RemoveAt(i + 1);
                }
                // Removing each island wall from list stops a later pass from seeding the same
                // island again.
                int wj = list.IndexOf(w);
                if (wj >= 0)
                    list.RemoveAt(wj);

                WallVec otherVec;
                for (int j = 0; j < 2; j++) {
                    otherVec = w.wallVecs[j];
                    reachedEnd[j] = false;
                    reachedPrev[j] = false;
                    WallVec nv = otherVec.FindNextManualCeilingReacher();
                    WallVec pv = otherVec.FindPrevManualCeilingReacher();
                    if (nv != null && pv != null) {
                        reachedEnd[j] = true;
                        float h = otherVec.GetHeight(WhichEnd.Start);
                        float minOfNextPrev = Mathf.Min(nv.GetHeight(WhichEnd.Start), pv.GetHeight(WhichEnd.Start));
                        // minReachingCeiling becomes the lowest height among all manual reachers
                        // bordering the island, and it is the threshold used below.
                        if (minOfNextPrev < minReachingCeiling) {
                            minReachingCeiling = minOfNextPrev;
                        }
                        // eps allows for rounding. For example, with reachers at 2.7 and 2.8, a
                        // start height of 2.6995 counts as reaching 2.7.
                        if (nv.wall.reachesCeiling && h >= minOfNextPrev - eps) {
                            reachedPrev[j] = true;
                        }
                    }
                }

                // When both ends are bounded by manual reachers, the wall's flag is set right here
                // and it leaves list2. Otherwise, a single end that reaches the ceiling puts that
                // end's vector in list1, where it is propagated below.
                if (reachedEnd[0] && reachedEnd[1]) {
                    w.reachesCeiling = reachedPrev[0] || reachedPrev[1];
                    list2.RemoveAt(i--);
                }
                else if (reachedPrev[0]) {
                    otherVec = w.wallVecs[0];
                    if (!otherVec.ContainedBy(list1)) {
                        list2.RemoveAt(i--);
                        list1.Add(otherVec);
                    }
                }
                else if (reachedPrev[1]) {
                    otherVec = w.wallVecs[1];
                    if (!otherVec.ContainedBy(list1)) {
                        list2.RemoveAt(i--);
                        list1.Add(otherVec);
                    }
                }
            }

            // With no bordering manual reachers, the threshold falls back to the tallest connected
            // wall, unless the first wall reports IsIsland. If it stays at MaxValue, the test
            // below is false for every wall and they all stay in list2.
            if (minReachingCeiling == float.MaxValue && list2.Count > 0 && !list2[0].wall.IsIsland()) {
                minReachingCeiling = list2[0].wall.FindTallestConnectedWall();
            }

            for (int i = 0; i < list2.Count; i++) {
                WallVec v = list2[i];
                w = v.wall;
                // For example, with a threshold of 2.7, an internal height of 2.6995 passes
                // (2.7005 >= 2.7), while 2.69 fails and stays midway. Both directions go into
                // list1 so propagation can leave the wall at either end.
                if (w.internalHeight + eps >= minReachingCeiling) {
                    list2.RemoveAt(i--);
                    list1.Add(v);
                    list1.Add(v.otherWay);
                }
            }

            // list1 grows inside this loop, so reaching the ceiling spreads joint by joint. At
            // each joint without a manual reacher, a vector joins list1 if its start height is at
            // least this vector's, within eps.
            for (int i = 0; i < list1.Count; i++) {
                WallVec v = list1[i].otherWay;

                WallVec temp = v.FindNextManualCeilingReacher();
                if (temp == null) {
                    float height = v.GetHeight(WhichEnd.Start);

                    WallVec temp2 = v.FindNextStepUp();
                    WallVec temp3;
                    // The scan covers the ring of vectors between the next and previous step-up.
                    // When there is no step-up, it covers the whole ring from nextInJoint round to
                    // prevInJoint.
                    if (temp2 != null) {
                        temp3 = v.FindPrevStepUp();
                    }
                    else {
                        temp2 = v.nextInJoint;
                        temp3 = v.prevInJoint;
                    }
                    if (temp3 != null) {
                        // Advancing temp3 one place makes the loop's stop test include the
                        // previous vector itself. A null temp3 skips the scan.
                        temp3 = temp3.nextInJoint;

                        for (WallVec temp4 = temp2; temp4 != temp3 && temp4 != null; temp4 = temp4.nextInJoint) {
                            w = temp4.wall;
                            if (!temp4.ContainedBy(list1) && temp4.GetHeight(WhichEnd.Start) >= height - eps) {
                                temp4.RemoveFrom(list2);
                                list1.Add(temp4);
                            }
                        }
                    }
                }
            }

            // set wallheights in list1 to reach ceiling

            for (int i = 0; i < list1.Count; i++) {
                w = list1[i].wall;
                w.reachesCeiling = true;
            }

            // set wallheights in list2 to ending midway

            for (int i = 0; i < list2.Count; i++) {
                w = list2[i].wall;
                w.reachesCeiling = false;
            }
        }

        // Joint heights are only recomputed once all reachesCeiling flags are settled. The start
        // and end joints of every changed wall are collected without duplicates.
        List<WallJoint> joints = new List<WallJoint>();
        for (int i = 0; i < changedHeightList.Count; i++) {
            if (changedHeightList[i].AreJointsSetUp()) {
                if (!joints.Contains(changedHeightList[i].startJoint))
                    joints.Add(changedHeightList[i].startJoint);
                if (!joints.Contains(changedHeightList[i].endJoint))
                    joints.Add(changedHeightList[i].endJoint);
            }
        }
        WallJoint.FindUnknownJointHeights(joints);

        changedHeightList.Clear();
    }

    public static RenderMethod GetRenderMethod() {
        return renderMethod;
    }
    /// <summary>
    /// Changing the method only marks the display stale. Meshes are not re-sliced, because the cut
    /// height is unchanged.
    /// </summary>
    public static void SetRenderMethod(RenderMethod method) {
        renderMethod = method;
        AllNeedCutDisplayUpdate();
    }

    public static float GetCutHeight() {
        return cutHeight;
    }
    /// <summary>
    /// A new cut height makes every wall's cut mesh stale, and the next UpdateAllCutWallGeometry
    /// rebuilds them all.
    /// </summary>
    public static void SetCutHeight(float height) {
        cutHeight = height;
        AllNeedCutGeometry();
    }

    /// <summary>
    /// AllUp never cuts and AllDown always cuts. For any other method, a wall is cut only if it has
    /// no exterior side.
    /// </summary>
    public bool ShouldCut() {
        if (renderMethod == RenderMethod.AllUp)
            return false;

        else if (renderMethod == RenderMethod.AllDown)
            return true;

        else if (!HasExteriorSide())
            return true;

        return false;
    }
    /// <summary>
    /// Only objects tagged Wall, WallSide or Architrave get cut meshes and have their visibility
    /// swapped.
    /// </summary>
    static bool AllowCut(GameObject obj) {
        return obj.CompareTag("Wall") ||
               obj.CompareTag("WallSide") ||
               obj.CompareTag("Architrave");
    }
    /// <summary>
    /// Decides whether the display walk descends into a node's children. Placed objects (those with
    /// ObjectInfo), ceilings, doors and windows are not entered, although the node itself is still
    /// processed.
    /// </summary>
    static bool AllowCutRecurse(Transform xform) {
        if (xform.GetComponent<ObjectInfo>() != null)
            return false;
        if (xform.gameObject.CompareTag("Ceiling") ||
            xform.gameObject.CompareTag("Door") ||
            xform.gameObject.CompareTag("Window"))
            return false;
        return true;
    }

    // if the components of the wall that get cut change, recreate all the wall cut meshes
    // (i.e. the walls that we created the cuts from).

    public static void AllNeedCutGeometry() {
        allNeedCutGeometry = true;
    }

    /// <summary>
    /// The NeedCutMesh bit keeps the wall from being queued twice before the next rebuild clears
    /// it.
    /// </summary>
    public void NeedCutGeometry() {
        if (!HasBit(WallFlags.NeedCutMesh)) {
            SetBit(WallFlags.NeedCutMesh);
            toUpdateCutMeshes.Add(this);
        }
    }

    /// <summary>
    /// A display update always applies to the whole tree, so a per-wall request just sets the
    /// global flag.
    /// </summary>
    public void NeedCutDisplayUpdate() {
        AllNeedCutDisplayUpdate();
    }
    public static void AllNeedCutDisplayUpdate() {
        allNeedCutDisplayUpdate = true;
    }
    /// <summary>
    /// Builds the cut version of one object into its cut object. A Wall is regenerated through
    /// CreateMesh at cutHeight. A WallSide whose external height exceeds the internal height is
    /// first sliced at internalHeight with a downward plane. Every allowed object then gets a final
    /// upward slice at cutHeight.
    /// </summary>
    static void UpdateCutGeometry(GameObject obj) {

        if (!AllowCut(obj))
            return;

        GameObject cutObj = GetCutObj(obj);
        cutObj.SetActive(false); // get mesh for this too

        Vector4 plane;
        bool didCreate = false;
        if (obj.CompareTag("Wall")) {
            Wall wall = obj.GetComponent<Wall>();
            if (wall != null) {
                wall.CreateMesh(ReadIFC.self, cutHeight);
                didCreate = true;
            }
        }
        else if (obj.CompareTag("WallSide")) {
            WallSide side = obj.GetComponent<WallSide>();
            if (side.wall.externalHeight > side.wall.internalHeight) {
                plane = Utils.CalcPlaneEqn(new Vector3(0f, side.wall.internalHeight, 0f), Vector3.down);
                Utils.SliceMesh(Utils.GetObjectMesh(obj), plane, obj, cutObj, false, eps);
                didCreate = true;
            }
        }

        // didCreate is true after a Wall rebuild or a WallSide pre-slice, and false for
        // architraves or sides with no height step.
        plane = Utils.CalcPlaneEqn(new Vector3(0, cutHeight, 0), Vector3.up);
        Utils.SliceMesh(Utils.GetObjectMesh(obj), plane, obj, cutObj, didCreate, eps);
    }
    /// <summary>
    /// Re-slices the wall, each side not marked discard, and every architrave object of every
    /// opening. Afterwards the wall's pending bit is cleared and the display is flagged, since cut
    /// objects were deactivated while slicing.
    /// </summary>
    void UpdateCutWallGeometry() {
        UpdateCutGeometry(gameObject);

        WallSide side = null;
        while ((side = ForEachWallSide(side)) != null) {
            if (!side.discard) {
                UpdateCutGeometry(side.gameObject);
            }
        }

        for (int i = 0; i < openings.Count; i++) {
            List<Skirting> skirts = openings[i].GetAllArchitraves();
            for (int j = 0; j < skirts.Count; j++) {
                List<GameObject> list = skirts[j].GetSkirtingObjects;
                for (int k = 0; k < list.Count; k++) {
                    UpdateCutGeometry(list[k]);
                }
            }
        }

        ClearBit(WallFlags.NeedCutMesh);
        NeedCutDisplayUpdate();
    }

    /// <summary>
    /// In AllUp mode this returns before anything is cleared, so queued walls and the all-walls
    /// flag wait until a cutting mode is chosen. Otherwise, the queue and flag are cleared even
    /// after an exception.
    /// </summary>
    public static void UpdateAllCutWallGeometry() {
        if (renderMethod == RenderMethod.AllUp)
            return;
        try {
            if (allNeedCutGeometry) {
                CameraController c = CameraController.self;
                Wall w = null;
                // A global rebuild walks every wall known to the camera controller and ignores the
                // queue, which is then discarded.
                while ((w = c.ForEachWall(w)) != null) {
                    w.UpdateCutWallGeometry();
                }
            } else {
                if (toUpdateCutMeshes.Count > 0) {
                    for (int i = 0; i < toUpdateCutMeshes.Count; i++) {
                        Wall w = toUpdateCutMeshes[i];
                        // Walls whose bit was cleared after they were queued, for example by an
                        // earlier rebuild, are skipped.
                        if (w.HasBit(WallFlags.NeedCutMesh))
                            w.UpdateCutWallGeometry();
                    }
                }
            }
        } catch (Exception e) {
            Utils.LogError("Wall.UpdateAllCutWallGeometry: " + e);

        }
        toUpdateCutMeshes.Clear();
        allNeedCutGeometry = false;
    }

    /// <summary>
    /// Geometry is rebuilt first, so the cut objects exist before they are shown. Passing a method
    /// other than the current one forces a pass and leaves renderMethod unchanged; otherwise the
    /// pass runs only when a display update was flagged.
    /// </summary>
    public static void UpdateCutWallDisplay(RenderMethod method = RenderMethod.UseCurrent) {
        UpdateAllCutWallGeometry();

        if (method == RenderMethod.UseCurrent)
            method = renderMethod;

        if (!allNeedCutDisplayUpdate && (method == renderMethod))
            return;

        allNeedCutDisplayUpdate = false;

        // Only the current storey is walked when one is selected; otherwise the walk covers the
        // whole building.
        Transform start = CameraController.self.building.transform;
        if (CameraController.self.currentStorey != null)
            start = CameraController.self.currentStorey.transform;

        Transform xform = start;
        bool recurse = true;
        // Starts true only for AllDown and stays false for AllUp. For FrontDown it is recomputed
        // per object from the owning wall, found directly, through a WallSide or through an
        // architrave's opening.
        bool replaceWithCut = false;
        if (method == RenderMethod.AllDown)
            replaceWithCut = true;

        while ((xform = Utils.NextInTree(xform, start, recurse)) != null) {
            if (AllowCut(xform.gameObject)) {
                // other cases of cutting - e.g. skirting on a horizontal cut wall -
                // are not handled.  In those cases, we print the whole skirting
                if (method == RenderMethod.FrontDown) {
                    Wall w = xform.GetComponent<Wall>();
                    if (w == null) {
                        WallSide side = xform.GetComponent<WallSide>();
                        if (side != null)
                            w = side.wall;
                    }
                    if (w == null) {
                        SkirtingObj so = xform.GetComponent<SkirtingObj>();
                        Skirting skirt = null;
                        if (so != null)
                            skirt = so.skirting;
                        if (skirt != null && skirt.opening != null)
                            w = skirt.opening.wall;
                    }
                    if (w != null)
                        replaceWithCut = !w.HasExteriorSide();
                }

                MeshRenderer rend = xform.GetComponent<MeshRenderer>();
                MeshCollider coll = xform.GetComponent<MeshCollider>();
                // The collider is switched together with the renderer so camera raycasts do not
                // hit a hidden full mesh.
                coll.enabled = !replaceWithCut; // need to disable both or the ray from camera might hit it

                rend.enabled = !replaceWithCut;
                GameObject cutObj = GetCutObj(xform.gameObject);
                if (cutObj != null)
                    cutObj.SetActive(replaceWithCut);
            }

            // Cornices have no cut version and are hidden outright when their wall is cut.
            if (xform.gameObject.CompareTag("Cornice")) {
                // Always remove the corinthian architrave if a wall is cut. Consider doing
                // intersections later
                if (method == RenderMethod.FrontDown) {
                    SkirtingObj so = xform.GetComponent<SkirtingObj>();
                    Skirting skirt = null;
                    Wall w = null;
                    if (so != null)
                        skirt = so.skirting;
                    if (skirt != null)
                        w = skirt.wallSide.wall;
                    if (w != null)
                        replaceWithCut = !w.HasExteriorSide();
                }

                xform.gameObject.SetActive(!replaceWithCut);
            }

            // A door or window is matched to the wall that is its direct parent and is hidden
            // along with it.
            if (xform.gameObject.CompareTag("Door") || xform.gameObject.CompareTag("Window")) {
                if (method == RenderMethod.FrontDown) {
                    Wall w = xform.parent.GetComponent<Wall>();
                    if (w != null)
                        replaceWithCut = !w.HasExteriorSide();
                }
                xform.gameObject.SetActive(!replaceWithCut);
            }

            // Computed after the node has been handled, so it only decides whether this node's
            // children are visited next.
            recurse = AllowCutRecurse(xform);
        }
    }

    /// <summary>
    /// Returns false without a first side. Otherwise it is true if that side is connected at its
    /// start, middle or end.
    /// </summary>
    public bool IsConnected() {
        if (firstSide == null)
            return false;

        return firstSide.IsConnected(WhichEnd.Start) ||
            firstSide.IsConnected(WhichEnd.Middle) ||
            firstSide.IsConnected(WhichEnd.End);
    }
    public List<WallJoint> GetJoints() {
        return new List<WallJoint> { startJoint, endJoint };
    }
    /// <summary>
    /// This is the straight distance between the end points, which for a curved wall is the chord,
    /// not the arc length.
    /// </summary>
    public float Length() {
        return (endPt - startPt).magnitude;
    }

    /// <summary>
    /// Walls without an exterior side use the inner thickness setting; all others use the outer
    /// one.
    /// </summary>
    public float GetDefaultThickness() {
        SettingsController settings = CameraController.self.settings;
        if (!HasExteriorSide())
            return settings.innerWallThickness.FloatValue;

        return settings.outerWallThickness.FloatValue;
    }


    #region Wall 3d lable representation

    /// <summary>
    /// Earlier markers are destroyed first, so at most one set exists at a time. Label A sits above
    /// the top of the start end and label B above the top of the end, raised by
    /// heightIndicatorYOffset.
    /// </summary>
    public void ShowWallHeightRepresentations() {
        // busy hide previous representations
        DestroyWallHeightRepresentations();


        // creating indicators and dim lines

        Vector3 pt;
        pt = GetStartHeight_EndPt();
        pt.y = pt.y + heightIndicatorYOffset;
        startHeightIndicatorGO = CreateHeightIndicator(pt, "A");

        pt = GetEndHeight_EndPt();
        pt.y = pt.y + heightIndicatorYOffset;
        endHeightIndicatorGO = CreateHeightIndicator(pt, "B");

        heightDimensions = CreateHeightDimensions();

        Debug.Log("Show wall height represetnation in 3D");
    }

    /// <summary>
    /// The indicator is a UI element on the canvas, placed at the screen projection of pt. It does
    /// not follow the camera and must be moved by UpdateHeightRepresentations.
    /// </summary>
    GameObject CreateHeightIndicator(Vector3 pt, string ptName) {
        GameObject go = Instantiate(Resources.Load<GameObject>("Minimap/WallHeightIndicator3DPrefab") as GameObject);
        CameraController cc = CameraController.self;
        go.transform.SetParent(CameraController.self.newCanvas.transform);
        go.transform.position = cc.cam.WorldToScreenPoint(pt);
        go.transform.rotation = Quaternion.identity;
        go.GetComponentInChildren<TextMeshProUGUI>().text = ptName;
        go.layer = LayerMask.NameToLayer("Dimension");
        Image img = go.GetComponentInChildren<Image>();
        if (img != null)
            img.color = UITheme.wall_height_indicator.color;
        return go;
    }

    void UpdateHeightIndicator(GameObject wallheightIndicatorGO, Vector3 pt) {
        CameraController cc = CameraController.self;
        wallheightIndicatorGO.transform.position = cc.cam.WorldToScreenPoint(pt);
        wallheightIndicatorGO.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Draws two vertical dimension lines, one at each end, from the floor point to the top point.
    /// Their extension points are offset 0.3 along the wall toward its middle. For a wall running
    /// from x=0 to x=4, the start line's extensions sit at x=0.3 and the end line's at x=3.7.
    /// </summary>
    Dimension3D CreateHeightDimensions() {
        Texture middleTex = Resources.Load("Dimensions/DimensionMiddleLine_Glow") as Texture;
        CameraController cc = CameraController.self;
        float minWallSeparation = 0.3f;

        Vector3 direction;
        // do the point calculations for first line.
        direction = GetEndHeight_StartPt() - GetStartHeight_StartPt();
        direction.Normalize();

        Vector3 pA = GetStartHeight_StartPt();
        Vector3 pB = GetStartHeight_EndPt();
        Vector3 pA1 = direction * minWallSeparation + pA;
        Vector3 pB1 = direction * minWallSeparation + pB;
        List<Vector3> pts = new List<Vector3> { pA1, pA, pB, pB1 };
        Dimension3D newDimension = new Dimension3D(cc.camDimension);
        newDimension.DrawDimensionLine(Dimension3D.LinePosition.Vertical, pA, pB, pts, middleTex, null, true, 20f);

        // do the point calcualtions for second line.
        pA = GetEndHeight_StartPt();
        pB = GetEndHeight_EndPt();
        pA1 = -direction * minWallSeparation + pA;
        pB1 = -direction * minWallSeparation + pB;
        pts = new List<Vector3> { pA1, pA, pB, pB1 };
        newDimension.DrawDimensionLine(Dimension3D.LinePosition.Vertical, pA, pB, pts, middleTex, null, true, 20f);

        newDimension.updateOnly = true;
        newDimension.SetLinesParent(newDimension.go.transform);
        newDimension.ShowDimensionLabels();
        return newDimension;
    }

    /// <summary>
    /// The fields are nulled so UpdateHeightRepresentations skips markers that are gone.
    /// </summary>
    public void DestroyWallHeightRepresentations() {
        if (startHeightIndicatorGO != null)
            UnityEngine.Object.Destroy(startHeightIndicatorGO);
        if (endHeightIndicatorGO != null)
            UnityEngine.Object.Destroy(endHeightIndicatorGO);
        if (heightDimensions != null) {
            heightDimensions.DestroyDimensionLines();
            UnityEngine.Object.Destroy(heightDimensions.go);
        }
        startHeightIndicatorGO = null;
        endHeightIndicatorGO = null;
        heightDimensions = null;
    }

    /// <summary>
    /// Repeats the point arithmetic from CreateHeightDimensions. Index 0 must remain the start line
    /// and index 1 the end line, matching the order they were drawn.
    /// </summary>
    public void UpdateHeightRepresentations() {
        Vector3 pt;
        if (startHeightIndicatorGO != null) {
            pt = GetStartHeight_EndPt();
            pt.y = pt.y + heightIndicatorYOffset;
            UpdateHeightIndicator(startHeightIndicatorGO, pt);
        }
        if (endHeightIndicatorGO != null) {
            pt = GetEndHeight_EndPt();
            pt.y = pt.y + heightIndicatorYOffset;
            UpdateHeightIndicator(endHeightIndicatorGO, pt);
        }

        if (heightDimensions != null) {
            float minWallSeparation = 0.3f;

            Vector3 direction;
            // do the point calculations for first line.
            direction = GetEndHeight_StartPt() - GetStartHeight_StartPt();
            direction.Normalize();

            Vector3 pA = GetStartHeight_StartPt();
            Vector3 pB = GetStartHeight_EndPt();
            Vector3 pA1 = direction * minWallSeparation + pA;
            Vector3 pB1 = direction * minWallSeparation + pB;
            List<Vector3> pts = new List<Vector3> { pA1, pA, pB, pB1 };
            heightDimensions.lineMeasurements[0].SetLinePoints(GetStartHeight_StartPt(), GetStartHeight_EndPt(), pts);

            // do the point calcualtions for second line.
            pA = GetEndHeight_StartPt();
            pB = GetEndHeight_EndPt();
            pA1 = -direction * minWallSeparation + pA;
            pB1 = -direction * minWallSeparation + pB;
            pts = new List<Vector3> { pA1, pA, pB, pB1 };
            heightDimensions.lineMeasurements[1].SetLinePoints(GetEndHeight_StartPt(), GetEndHeight_EndPt(), pts);

            heightDimensions.UpdateLineMeasurements();
        }
    }

    /// <summary>
    /// All four points add the storey elevation. The bottom uses the end point's own y, while the
    /// top takes startHeight or endHeight plus the elevation, without adding the point's y.
    /// </summary>
    Vector3 GetStartHeight_StartPt() {
        float elevation = storey.GetElevation();
        return new Vector3(startPt.x, startPt.y + elevation, startPt.z);
    }
    Vector3 GetStartHeight_EndPt() {
        float elevation = storey.GetElevation();
        return new Vector3(startPt.x, startHeight + elevation, startPt.z);
    }

    Vector3 GetEndHeight_StartPt() {
        float elevation = storey.GetElevation();
        return new Vector3(endPt.x, endPt.y + elevation, endPt.z);
    }

    Vector3 GetEndHeight_EndPt() {
        float elevation = storey.GetElevation();
        return new Vector3(endPt.x, endHeight + elevation, endPt.z);
    }
    #endregion
    // read/write

    public void AddUndoDependents(short ioFlags) {
        for (int j = 0; j < openings.Count; j++) {
            Opening op = openings[j];
            BaseObject bo = op.GetBaseObject();
            if (bo != null && !bo.HasBit(BaseFlags.AddedToUndo))
                UndoAction.Add(UndoType.ChangeOpening, op.GetGameObject(), ioFlags, true);
        }

        WallSide s = null;
        while ((s = ForEachWallSide(s)) != null) {
            for (int i = 0; i < s.transform.childCount; i++) {
                ObjectInfo obj = s.transform.GetChild(i).GetComponent<ObjectInfo>();
                if (obj != null && !obj.HasBit(BaseFlags.AddedToUndo))
                    UndoAction.Add(UndoType.ChangeObject, obj.gameObject, ioFlags, true);
            }
        }

        ObjectInfo obj1 = storey.firstObject;
        while (obj1 != null) {
            if (obj1.IsSnappedToWall(this))
                UndoAction.Add(UndoType.ChangeObject, obj1.gameObject, 0, true);
            obj1 = obj1.nextInStorey;
        }

        ArchRoom room = wallVecs[0].room;
        if (room != null && room.isInterior) {
            UndoAction.Add(UndoType.ChangeRoom, room.gameObject, 0, true);
        }
        room = wallVecs[1].room;
        if (room != null && room.isInterior) {
            UndoAction.Add(UndoType.ChangeRoom, room.gameObject, 0, true);
        }
    }
    /// <summary>
    /// The fields are written in the order Read expects. Read skips isHeightLocked below version 27
    /// and reads arcCentre instead of arcHeight below version 12, while Write always uses the
    /// current layout.
    /// </summary>
    public void Write(ApexFormat io, short ioFlags = ApexFormat.INIT, bool deep = true,
        bool includeObjects = true, bool forceDeep = false) {

        io.WriteObjectHeader(Token.Wall, ioFlags, gameObject);

        io.WriteFloat(startHeight);
        io.WriteFloat(endHeight);
        io.WriteFloat(thickness);
        io.WriteBool(isThicknessLocked);
        io.WriteBool(isHeightLocked);
        io.WriteBool(autoReachCeiling);
        io.WriteBool(reachesCeiling);

        io.WriteFloat(wallVecs[0].arcHeight);
        io.Write(ref materialRefs);

        io.WriteGroupStart(Token.CurrentWall, gameObject);
        wallVecs[0].Write(io, ApexFormat.INIT);
        wallVecs[1].Write(io, ApexFormat.INIT);

        // Openings and side objects are only written for a deep write, and are left out while an
        // undo action is open unless forceDeep is set.
        if (deep && (!UndoAction.isOpen || forceDeep)) {
            for (int i = 0; i < openings.Count; i++) {
                Opening op = openings[i];
                if (op.door != null)
                    op.door.Write(io, ioFlags);
                else if (op.window != null)
                    op.window.Write(io, ioFlags);
                else if (op.emptyOpening != null)
                    op.emptyOpening.Write(io, ioFlags);
            }

            // write wallsides

            if (includeObjects) {
                WallSide side = null;
                while ((side = ForEachWallSide(side)) != null) {
                    ObjectInfo obj = null;
                    // Every ObjectInfo child has its parentWallRef pointed at this side before the
                    // first child's ref is used to get the side index. Sides without such children
                    // write no group.
                    for (int i = 0; i < side.transform.childCount; i++) {
                        ObjectInfo info = side.transform.GetChild(i).GetComponent<ObjectInfo>();
                        if (info != null) {
                            if (obj == null)
                                obj = info;
                            info.parentWallRef.Set(side);
                        }
                    }

                    if (obj != null) {
                        int index = obj.parentWallRef.GetIndexWithinWall();
                        io.WriteGroupStart(Token.CurrentWallSideIndex, null, index);
                        ObjectInfo.WriteChildObjects(io, side.transform, ioFlags);
                        io.WriteGroupEnd(Token.CurrentWallSideIndex);
                    }
                }
            }
        }

        io.WriteGroupEnd(Token.CurrentWall);
    }
    /// <summary>
    /// Builds a new wall under the storey on an INIT read inside a storey, and otherwise fills in
    /// the wall found through the header. Returns null when neither yields a Wall.
    /// </summary>
    public static GameObject Read(ApexFormat io, short ioFlags = ApexFormat.INIT) {

        // This only logs. Without a storey, the INIT creation branch below is skipped, and the
        // wall is looked up from the header instead.
        if (Utils.HasBit(ioFlags, ApexFormat.INIT) && io.storey == null) {
            Utils.LogError("Wall.Read(): not called within a Token.CurrentStorey group");
        }

        string name;
        int id;
        GameObject go = io.ReadObjectHeader(ioFlags, out name, out id);

        if (Utils.HasBit(ioFlags, ApexFormat.MOD)) {
            io.skipNextGroup = true;
        }

        DefineCurveUsing curveMethod;
        // Files before version 12 defined curves by radius, with a stored arc centre shifted by
        // readOffset. Later files store an arc height.
        if (io.version < 12) {
            curveMethod = DefineCurveUsing.Radius;
        } else {
            curveMethod = DefineCurveUsing.ArcHeight;
        }

        Wall wall = null;

        if (Utils.HasBit(ioFlags, ApexFormat.INIT) && io.storey != null) {

            // CREATE NEW WALL

            Transform parent = io.storey.transform;
            wall = CreateWallObject(name, parent, id, curveMethod);
            go = wall.gameObject;

            if (io.newWalls != null) {
                io.newWalls.Add(wall);
            }
        } else if (go != null) {
            wall = go.GetComponent<Wall>();
            if (wall != null)
                wall.wallVecs[0].curveMethod = curveMethod;
        }

        if (wall == null) {
            if (io.debug > 0)
                io.Log(" Wall.Read, flags " + ApexFormat.FlagNames(ioFlags) + ": null, id " + id);

            return null;
        }

        if (io.debug > 0)
            io.Log(" Wall.Read, flags " + ApexFormat.FlagNames(ioFlags) + ", before: " + wall.description);

        wall.isTransformBasedOnWallVecs = true;

        // The old internal height is taken before the new heights overwrite it, so the ceiling
        // test below can compare the wall before and after the read.
        float oldCeiling = wall.internalHeight;
        float newCeilingEst = 0f;

        if (io.storey != null)
            newCeilingEst = io.storey.CalcCeilingHeight(false);

        wall.SetStartHeight(io.ReadFloat("startHeight"), false, false);
        wall.SetEndHeight(io.ReadFloat("endHeight"), false, false);
        wall._thickness = io.ReadFloat("thickness");
        wall.isThicknessLocked = io.ReadBool("isThicknessLocked");
        if (io.version >= 27)
            wall.isHeightLocked = io.ReadBool("isHeightLocked");

        wall.autoReachCeiling = io.ReadBool("autoReachCeiling");
        wall.reachesCeiling = io.ReadBool("reachesCeiling");

        if (io.version < 12) {
            wall.arcCentre = io.ReadVector3("arcCentre", true) + io.readOffset;
        } else {
            wall.wallVecs[0].arcHeight = io.ReadFloat("arcHeight");
        }

        // if the defining points of the storey ceiling height have changed,
        // update all storey objects etc
        if (io.storey != null && io.readType != ReadType.Copy) {
            // For example, with an estimated ceiling of 2.4, an old height of 2.4 or a new height
            // of 2.6 triggers a ceiling change, but 2.2 going to 2.3 does not. Object heights are
            // requested in every non-copy read.
            if (oldCeiling >= newCeilingEst || wall.internalHeight > newCeilingEst) {
                io.storey.OnCeilingHeightChanged();
            }
            io.storey.RequestUpdateObjectHeights();
        }

        io.Read(ref wall.materialRefs, false);

        return go;
    }

    public static void DrawWallIds() {
    }

}
