/*
 * Builds the 3D geometry of a bay window that projects out from one face of its wall.
 * PopulatePanel first picks the wall side. ComputeSections then lays out three sections (start,
 * mid, end), and AddSectionPanels splits them into panels. ComputeSubPanels derives inner, mid and
 * outer outlines for each section, mitred at the joints and clipped to the wall. OnCreate3D then
 * makes one child per panel, a cap mesh over any open top or bottom, and a cap collider; the
 * chosen side, sections and normal pass between these steps in fields, so they must run in that
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * @brief Generates a Bay window, not a normal Window.
 *   The three panels share the same parent, which is made from the
 *   intersection of the bay panels with the opening itself.
 *
 *   Structure:
 *
 *          width
 *          <--->
 *          _____             <- sidepanel
 *   depth |
 *        _|       |          <- midpanel
 *         |______ | ____     <- sidepanel
 *      /-\
 *   ___ ---        |     |       |
 *  V Wall          |-----|-------| <- Gap between wall panel and opening
 *      \-/         |     |       |     (can kinda see through)
 *                _ |_____|       |
 *                 |  Main panel  |
 *                 |______________|
 *
 **/

public class BayWindow3DBuilder : Window3DBuilder {

    /// <summary>
    /// Distance the mid section is pushed out along the side's normal. It also sets the cap
    /// collider's depth and drives the depth checks in ComputeSubPanels.
    /// </summary>
    public float depth = 1f;
    /// <summary>
    /// Number of equal panels each angled side section is split into; with 2, the panels list gets
    /// 2 + 1 + 2 = 5 panels.
    /// </summary>
    public int sidePanelCount = 2;

    /// <summary>
    /// Index (0 or 1) of the wall side the bay projects from. -1 means none is chosen yet, and
    /// PopulatePanel replaces it with a valid side.
    /// </summary>
    private int whichWallSide = -1;
    private const float DEFAULT_DEPTH = 1f;

    /// <summary>
    /// The bay width may range from a quarter of the opening width up to its full width.
    /// </summary>
    public float widthMin { get { return openingRect.width * 0.25f; } }
    public float widthMax { get { return openingRect.width; } }

    /// <summary>
    /// Cached width ratio. It stays null until first read, when it is filled from the window type's
    /// ratio.
    /// </summary>
    private float? _widthRatio;


    /// <summary>
    /// Bay width in metres, stored as a ratio of the opening width so it follows opening resizes.
    /// For example, an opening of 2 m with ratio 0.5 gives 1 m, and setting 1.5 m stores 0.75.
    /// </summary>
    public float width {
        get => openingRect.width * widthRatio;
        set => widthRatio = (value / openingRect.width);
    }

    public float widthRatio {
        // The first read stores the type ratio, so later changes to the type's ratio have no
        // effect unless the setter is used.
        get => (_widthRatio = _widthRatio ?? metadata.type.ratio).Value;
        set => _widthRatio = value;
    }

    public float height { get { return openingRect.height; } }

    public int sideIndex { get { return whichWallSide; } }

    /// <summary>
    /// Room on the far side of the chosen wall side, returned only when it is interior; it is null
    /// before a side is chosen.
    /// </summary>
    public ArchRoom sourceRoom {
        get {
            if (whichWallSide == -1) return null;
            ArchRoom room = opening.wall.wallVecs[whichWallSide].otherWay.room;
            return room.isInterior ? room : null;
        }
    }

    public bool isOnFloor = false;
    public bool isOnCeiling = false;
    /// <summary>
    /// Remembers whether the opposite sill was enabled when the bay was dropped to the floor, so
    /// its skirting can be restored when the bay is lifted.
    /// </summary>
    private bool isSillEnable = false;

    public int subPanelCount { get { return _areaPanel.Count; } }
    public IList<SubPanel> areaPanel { get { return _areaPanel; } }

    /// <summary>
    /// Filled by ComputeSubPanels with three entries in start, mid, end order.
    /// </summary>
    List<SubPanel> _areaPanel = new List<SubPanel>(3);

    public Panel2D midPanel { get { return midSection; } }
    private Panel2D startSection;
    private Panel2D midSection;
    private Panel2D endSection;

    /// <summary>
    /// Parametric z of the outer wall line that the first and last sub-panels are clipped against.
    /// It is set in ComputeSections and may be zeroed in ComputeSubPanels.
    /// </summary>
    private float externalZOffset;

    /// <summary>
    /// Holds the side normal; spaceOutline subtracts it to place its two wall-side corners.
    /// </summary>
    private Vector3 directionalOffset;

    //  sample the space as a rectangle
    //  having two points hit the opening and two on the wall outline
    public Vector2[] spaceOutline {
        // Reads the current sections, so it is valid only after ComputeSections. The six points
        // run from behind the start section's wall end, along the three sections, to behind the
        // end section's wall end.
        get {
            return new Vector2[] {
                Utils.To2D(startSection.line.startPt - directionalOffset),
                Utils.To2D(startSection.line.startPt),
                Utils.To2D(midSection.line.startPt),
                Utils.To2D(midSection.line.endPt),
                Utils.To2D(endSection.line.endPt),
                Utils.To2D(endSection.line.endPt - directionalOffset),
            };
        }
    }

    public Vector3 normal { get; private set; }

    private float halfWallThickness;

    /// <summary>
    /// Set by RequestFloorStyleChange and cleared by OnCreate3D once it has asked the rooms to
    /// rebuild.
    /// </summary>
    private bool needsRoomUpdate = false;

    private bool hasVerticalExtend {
        get {
            return isOnFloor || isOnCeiling;
        }
    }

    private GameObjectSimPool _panelPool;

    /// <summary>
    /// Pool callbacks that instantiate the window type's panel prefab; destroy and recycle do
    /// nothing extra.
    /// </summary>
    private class PoolAllocator : GameObjectSimPool.IPoolEvent {
        private ArchWindowMetadata metadata;

        public PoolAllocator(ArchWindowMetadata metadata) {
            this.metadata = metadata;
        }

        public GameObject OnCreateNew() {
            return GameObject.Instantiate<GameObject>(metadata.type.panelPrefab);
        }

        public void OnDestroy(GameObject go) { }
        public void OnRecycle(GameObject go) { }
    }

    private GameObjectSimPool panelPool {
        get {
            // Created on first access, since the allocator needs metadata.
            this._panelPool = this._panelPool ?? new GameObjectSimPool(new PoolAllocator(this.metadata));
            return this._panelPool;
        }
    }

    /// <summary>
    /// Scene node placed at the centroid of spaceOutline, facing the normal and parented under the
    /// window. It is repositioned on each ComputeSections and destroyed in Destroy.
    /// </summary>
    public Transform bayObjectNode { get; private set; }

    //  for undo action
    public void Copy(BayWindow3DBuilder builder) {
        // Copies only the settings, not the computed sections or panels. Reading
        // builder.widthRatio fixes that builder's lazy ratio if it was still unset.
        depth = builder.depth;
        isOnFloor = builder.isOnFloor;
        isOnCeiling = builder.isOnCeiling;
        sidePanelCount = builder.sidePanelCount;
        whichWallSide = builder.whichWallSide;
        needsRoomUpdate = builder.needsRoomUpdate;
        widthRatio = builder.widthRatio;
    }

    public void RequestFloorStyleChange(bool _isOnFloor, bool _isOnCeiling) {
        // Throws instead of returning, so callers must only use this on a window placed in a wall.
        if (window == null || window.opening == null || window.opening.wall == null) throw new Exception("Invalid request due to null required states");

        bool wasOnFloor = isOnFloor ? !_isOnFloor : false;
        bool wasOnCeiling = isOnCeiling ? !_isOnCeiling : false;
        needsRoomUpdate = true;
        isOnFloor = _isOnFloor;
        isOnCeiling = _isOnCeiling;
        // Sill on the side opposite the bay: side 1 maps to 0, and 0 or an unset -1 map to 1.
        int which = whichWallSide == 1 ? 0 : 1;

        // When the bay reaches neither floor nor ceiling, it spans the middle half of the wall
        // height; for an internal height of 2.8, bottom is 0.7 and top is 2.1.
        float maxHeight = wall.internalHeight / 2;
        float halfHeight = maxHeight / 2;
        float posLowerY = maxHeight - halfHeight;
        float posHigherY = maxHeight + halfHeight;

        opening.top = isOnCeiling ? wall.internalHeight : posHigherY;
        opening.bottom = isOnFloor ? 0 : posLowerY;

        // Dropping to the floor saves the sill state and hides its skirting. Otherwise the saved
        // state is put back, which stays false if the bay was never on the floor.
        if (isOnFloor) {
            isSillEnable = opening.sill[which].isEnabled;
            if (isSillEnable) {
                opening.sill[which].EnableSkirting(false);
            }
        } else {
            opening.sill[which].EnableSkirting(isSillEnable);
        }

        // The wall is flagged for rebuild and the resize handles are re-initialised, because the
        // opening's top and bottom just changed.
        opening.wall.NeedUpdate();

        ResizeHandler.ResetOpeningResizeInitialization(opening);
        ResizeHandler.InitializeOpeningResize(opening);
    }

    /// <summary>
    /// Runs the layout pipeline. The sections must exist before AddSectionPanels, and the panels
    /// list must be filled before ComputeSubPanels, which averages it.
    /// </summary>
    protected override void PopulatePanel(List<Panel2D> panel) {
        //  wallThickness could be changed since last world position
        //  so update the transform ourselves
        this.halfWallThickness = wall.thickness / 2;

        //  if the provided whichSide is invalid,
        //  pick a preferred side
        int preferredWallSide = GetPreferredSide();

        //  we still allow manual whichSide provided
        //  so we can maintain the state while user drags the opening around
        if (whichWallSide >= 0) {
            // Keeps the existing side when both faces are equally interior or exterior, or when
            // the existing side faces outward. On a mixed wall, an interior-facing side is swapped
            // for the preferred exterior one.
            if ((wall.wallVecs[0].isInterior == wall.wallVecs[1].isInterior
                || !wall.wallVecs[whichWallSide].isInterior)) {
                //  if provided side's interiorExterior state matches
                //  with our preferredSide (ie both itself and our preferred sides
                //  point to the same direction)
                //  properceed with it
                preferredWallSide = whichWallSide;
            }
        }

        whichWallSide = preferredWallSide;

        WallVec wallVec = wall.wallVecs[preferredWallSide];

        var openingWorldCenter = (opening.GetWorldStartPt() + opening.GetWorldEndPt()) / 2;
        // The side normal is sampled at the opening's centre point.
        normal = wallVec.GetNormal(openingWorldCenter);
        directionalOffset = normal;

        ComputeSections();
        AddSectionPanels();
        ComputeSubPanels();
    }

    private void ComputeSections() {
        Vector3 midSecOffset = Vector3.zero;
        float nearestRadius, farthestRadius;

        // Radii of the two wall faces. A straight wall uses the chosen side's face radius as
        // parametric z, while a curved wall uses plus or minus half the thickness.
        opening.wall.GetRadii(out nearestRadius, out farthestRadius, false);
        if (opening.wall.IsCurved()) {
            midSecOffset.z += whichWallSide == 0 ?
                halfWallThickness : -halfWallThickness;
        } else {
            midSecOffset.z = whichWallSide == 1 ?
                nearestRadius : farthestRadius;
        }

        // The mid section is centred on the opening. For example, startDist 3, opening width 2 and
        // ratio 0.5 give centre x 4 and ends at 3.5 and 4.5, both then pushed out by normal *
        // depth.
        float half = openingRect.width / 2;
        midSecOffset.x = opening.startDist + half;

        float widthRatio = this.widthRatio;
        float width = (openingRect.width * widthRatio) / 2;
        Vector3 depthOffset = normal * depth;

        Vector3 localA = midSecOffset;
        localA.x -= width;
        Vector3 a = wall.ParametricToStoreySpace(localA) + depthOffset;

        Vector3 localB = midSecOffset;
        localB.x += width;
        Vector3 b = wall.ParametricToStoreySpace(localB) + depthOffset;

        midSection = new Panel2D(a, b);

        Vector3 startSecOffset = Vector3.zero;
        startSecOffset.x = opening.startDist;
        startSecOffset.z = midSecOffset.z;
        if (this.wall.transform.localPosition == Vector3.zero) {
            // to update wallthickness
            wall.UpdateTransform();
        }
        // The negated face z is recorded before startSecOffset is converted to storey space.
        externalZOffset = startSecOffset.z * -1;
        startSecOffset = wall.ParametricToStoreySpace(startSecOffset);
        // Each side section joins an opening end on the chosen face to a mid section end, so the
        // three sections form a connected chain.
        startSection = new Panel2D(startSecOffset, midSection.line.startPt);

        Vector3 endSecOffset = Vector3.zero;
        endSecOffset.x = opening.endDist;
        endSecOffset.z = midSecOffset.z;
        endSecOffset = wall.ParametricToStoreySpace(endSecOffset);
        endSection = new Panel2D(midSection.line.endPt, endSecOffset);

        if (bayObjectNode == null)
            bayObjectNode = new GameObject("BayObjectNode").transform;

        var spaceVertices = spaceOutline;
        var centroid = Vector2.zero;

        foreach (var point in spaceVertices) {
            centroid += point;
        }
        centroid /= spaceVertices.Length;

        // The node is detached first so localPosition and rotation act in world space; SetParent
        // keeps that world pose when it is reattached to the window.
        bayObjectNode.SetParent(null);
        bayObjectNode.localRotation = Quaternion.identity;
        bayObjectNode.localPosition = Vector3.zero;
        bayObjectNode.localPosition = Utils.To3D(centroid);
        bayObjectNode.rotation = Quaternion.LookRotation(normal, Vector3.up);

        bayObjectNode.SetParent(opening.window.transform);
    }

    /// <summary>
    /// The sub-panel normal is the line direction turned 90 degrees in XZ, flipped if needed so it
    /// points away from the average of the panel points.
    /// </summary>
    private void AddSubPanels(StraightXZLine line, Vector3 panelCenter) {
        SubPanel subPanel = new SubPanel();
        _areaPanel.Add(subPanel);

        var normal = (line.endPt - line.startPt).normalized;
        normal = new Vector3(normal.z, 0, -normal.x);
        if (Vector3.Dot(panelCenter - line.startPt, normal) > 0) normal *= -1;
        subPanel.normal = normal;

        StraightXZLine side = StraightXZLine.Create(line.startPt, line.endPt);
        subPanel.internalSide = side;
        // Separate Create calls give two line objects, so later clipping of noWallInternalSide's
        // ends leaves internalSide unchanged.
        subPanel.noWallInternalSide = StraightXZLine.Create(line.startPt, line.endPt);
    }

    /// <summary>
    /// Derives outer (full wall thickness) and mid (half thickness) outlines for the three
    /// sections. Neighbours are joined at the intersections of their offset lines, and the chain's
    /// open ends are clipped to the outer wall line.
    /// </summary>
    private void ComputeSubPanels() {
        _areaPanel.Clear();

        var panelCenter = Vector3.zero;
        foreach (var panel in panels) {
            panelCenter += panel.line.startPt;
            panelCenter += panel.line.endPt;
        }
        // Average of all panel endpoints; 5 panels give 10 points. It is used only to orient the
        // sub-panel normals.
        panelCenter /= panels.Count * 2;

        AddSubPanels(startSection.line, panelCenter);
        AddSubPanels(midSection.line, panelCenter);
        AddSubPanels(endSection.line, panelCenter);

        var totalCount = subPanelCount;
        // One joint per neighbouring pair: index 0 is start/mid and index 1 is mid/end.
        var externalWallIntersections = new Vector3[totalCount - 1];
        var midWallIntersections = new Vector3[totalCount - 1];

        var internalThickness = wall.thickness;
        var midThickness = internalThickness / 2;

        // When depth is at least half the wall thickness but less than the full thickness, the
        // clip line moves to parametric z 0. Deeper bays keep the face z from ComputeSections.
        if (depth < wall.thickness / 2) {
            this.externalZOffset *= 1;
        } else if (depth < wall.thickness) {
            this.externalZOffset = 0;
        }

        // Clip line spanning the full wall length at z = externalZOffset in parametric space.
        var externalWall = new StraightXZLine {
            startPt = new Vector3(0, 0, externalZOffset),
            endPt = new Vector3(wall.Length(), 0, externalZOffset),
        };

        for (int i = 0; i < totalCount; ++i) {
            var panel = _areaPanel[i];

            int indexRight = i + 1;
            int indexLeft = i - 1;
            bool hasRight = indexRight < totalCount;
            bool hasLeft = indexLeft >= 0;

            var normal = panel.normal;

            //  offset internal and external side
            StraightXZLine side = panel.internalSide;
            // Offset copies of this side, pushed along its outward normal.
            StraightXZLine externalSide = side.CreateMovedLine(normal * internalThickness);
            StraightXZLine midSide = side.CreateMovedLine(normal * midThickness);

            // The offset lines of this section and the next are intersected so adjacent outlines
            // meet in a mitre instead of overlapping or leaving a gap.
            if (hasRight) {
                var otherPanel = _areaPanel[indexRight];
                var otherNormal = otherPanel.normal;

                var otherOriginalSide = otherPanel.internalSide;

                var intersection = new Vector3();
                var otherExternalSide =
                    otherOriginalSide.CreateMovedLine(otherNormal * internalThickness);
                Utils.IsectLineSegmentsXZ(out intersection,
                    externalSide.startPt, externalSide.endPt,
                    otherExternalSide.startPt, otherExternalSide.endPt);

                externalWallIntersections[i] = intersection;

                var otherMidSide =
                    otherOriginalSide.CreateMovedLine(otherNormal * midThickness);

                Utils.IsectLineSegmentsXZ(out intersection,
                    midSide.startPt, midSide.endPt,
                    otherMidSide.startPt, otherMidSide.endPt);
                midWallIntersections[i] = intersection;
            }

            // Inner ends use the shared joints; the chain's outer ends keep the raw offset points
            // until they are clipped below.
            panel.externalSide = StraightXZLine.Create(
                hasLeft ? externalWallIntersections[i - 1] : externalSide.startPt,
                hasRight ? externalWallIntersections[i] : externalSide.endPt
            );

            panel.midSide = StraightXZLine.Create(
                hasLeft ? midWallIntersections[i - 1] : midSide.startPt,
                hasRight ? midWallIntersections[i] : midSide.endPt
            );

            //  projected to parametric space
            //  with intersection between left/right sub-panels
            var externalPanelLine = panel.GetParamatericExternal(wall);
            // Lines are converted to parametric space so they can be intersected with
            // externalWall, which is defined there.
            var midPanelLine = panel.GetParametricMid(wall);
            var internalPanelLine = panel.GetParametricInternal(wall);

            // Only the chain's outer ends are clipped: the first panel's start and the last
            // panel's end are moved onto the wall line and converted back to storey space.
            if (i == 0) {
                //  first segment, intersect with left wall
                panel.externalSide.startPt = GetStoreySpaceOverlap(wall,
                    externalWall, externalPanelLine);

                panel.midSide.startPt = GetStoreySpaceOverlap(wall,
                    externalWall, midPanelLine);

                panel.noWallInternalSide.startPt = GetStoreySpaceOverlap(wall,
                    externalWall, internalPanelLine);
            } else if (i == (totalCount - 1)) {
                // last segment, intersect with right wall
                panel.externalSide.endPt = GetStoreySpaceOverlap(wall,
                    externalWall, externalPanelLine);

                panel.midSide.endPt = GetStoreySpaceOverlap(wall,
                    externalWall, midPanelLine);

                panel.noWallInternalSide.endPt = GetStoreySpaceOverlap(wall,
                    externalWall, internalPanelLine);
            }
        }
    }

    /// <summary>
    /// Intersects a parametric panel line with the parametric wall line and returns the point in
    /// storey space.
    /// </summary>
    private Vector3 GetStoreySpaceOverlap(Wall wall,
        StraightXZLine externalWall, StraightXZLine panelSide) {
        Vector3 @out;
        Utils.IsectLineSegmentsXZ(out @out,
            externalWall.startPt, externalWall.endPt,
            panelSide.startPt, panelSide.endPt);
        var output = wall.ParametricToStoreySpace(@out);
        return output;
    }

    /// <summary>
    /// Returns the first side (0 before 1) that is not interior, or 0 if both are interior.
    /// </summary>
    private int GetPreferredSide() {
        //  we'll provide a preferred side for the new set of panels
        //  in order to hide the z-fighting

        //  with that said, our preference is:
        //  - the side closest to exposed wall, aka other side is exterior
        //  - else, just use the original other side

        for (int i = 0; i < 2; ++i) {
            if (!wall.wallVecs[i].isInterior) {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Panels run start pieces, mid, then end pieces, following the bay outline from the opening's
    /// start to its end.
    /// </summary>
    private void AddSectionPanels() {
        AddSidePanels(startSection.line);
        panels.Add(midSection);
        AddSidePanels(endSection.line);
    }

    private void AddSidePanels(StraightXZLine sectionLine) {

        var direction = LineBase.GetDirection(sectionLine, WhichEnd.Start);

        // Splits the line at equal parameter steps; with 2 panels the pieces span 0 to 0.5 and 0.5
        // to 1. A count of 0 adds nothing.
        float unit = 1f / sidePanelCount;
        for (int i = 0; i < sidePanelCount; i++) {
            Vector3 a = sectionLine.GetPoint(i * unit);
            Vector3 b = sectionLine.GetPoint((i + 1) * unit);
            panels.Add(new Panel2D(a, b));
        }
    }


    /// <summary>
    /// Also destroys the bay node created in ComputeSections.
    /// </summary>
    public override void Destroy() {
        base.Destroy();

        GameObject.Destroy(bayObjectNode.gameObject);
        bayObjectNode = null;
    }

    protected override void OnCreate3D() {
        // Bays reaching the floor or ceiling get one collider per panel.
        this.addColliderPerPanel = this.hasVerticalExtend;
        
        foreach (Panel2D panel in panels) {
            CreatePanelChild(panel.line.startPt, panel.line.endPt);
        }

        // The cap is extruded along the outward normal by the panel thickness.
        CreateCap(normal * THICKNESS_3D);

        // Rooms on both sides are rebuilt after a floor or ceiling change, or whenever the bay
        // reaches the floor or ceiling.
        if (needsRoomUpdate || this.hasVerticalExtend) {
            RequestRoomGeometryUpdate();
            needsRoomUpdate = false;
        }

        MainSystem.shared.sketch.AddModifiedObjects(this.window.gameObject);
    }

    public void RequestRoomGeometryUpdate() {
        // Does nothing unless the wall has a room on each side.
        if (wall == null) return;

        //  we are dealing with interior wall
        //  so do a recalculation for unit adjustment
        if (wall.wallVecs[0].room == null
            || wall.wallVecs[1].room == null) return;

        wall.wallVecs[0].room.RequestGeometryUpdate();
        wall.wallVecs[1].room.RequestGeometryUpdate();
    }

    /// <summary>
    /// Builds closing loops for each open end: a bottom pair when not on the floor and a top pair
    /// when not on the ceiling, each pair a forward and a reversed copy slightly apart. The mesh is
    /// built only when an end is open (2 or 4 loops); with both ends filled, the CAP object stays
    /// empty.
    /// </summary>
    private void CreateCap(Vector3 extrudeOffset) {
        bool noFloorFill = !isOnFloor;
        bool noCeilingFill = !isOnCeiling;

        GameObject cap = new GameObject("CAP");
        MeshFilter mf = cap.AddComponent<MeshFilter>();
        MeshRenderer mr = cap.AddComponent<MeshRenderer>();
        GameObjectMeshFiltersCleaner oMeshCleaner = cap.AddComponent<GameObjectMeshFiltersCleaner>();
        GameObjectMaterialsCleaner omaterialCleaner = cap.AddComponent<GameObjectMaterialsCleaner>();

        List<LinkedList<Vector3>> holes = new List<LinkedList<Vector3>>();

        float bottom = holderTransform.position.y;
        List<Vector3> entries = GetPanelPoints(this.window.panels);

        // MovePts edits entries in place, so the extrude offset applied here carries into every
        // later loop, and later calls only reset y.
        MovePts(entries, bottom, extrudeOffset);
        if (noFloorFill) {
            holes.Add(new LinkedList<Vector3>(entries));
        }

        List<Vector3> reversedEntries = new List<Vector3>(entries);
        reversedEntries.Reverse();
        MovePts(reversedEntries, bottom + Mathf.Epsilon, Vector3.zero);
        if (noFloorFill) {
            holes.Add(new LinkedList<Vector3>(reversedEntries));
        }

        // The top loop sits 1 mm above the opening height, and its reversed copy sits exactly at
        // bottom + height.
        float top = bottom + openingRect.height + 0.001f;
        MovePts(entries, top, Vector3.zero);
        if (noCeilingFill) {
            holes.Add(new LinkedList<Vector3>(entries));
        }

        MovePts(reversedEntries, top - 0.001f, Vector3.zero);
        if (noCeilingFill) {
            holes.Add(new LinkedList<Vector3>(reversedEntries));
        }

        cap.transform.SetParent(holderTransform);

        //	window with dragged floor will have 4 surrounding panel forming a rectangle which duplicated the original entries
        if (holes.Count > 1) {
            mf.sharedMesh = Utils.CreatePolygons(holes, false, null, null, false);
            // A copy of the wall's first-face material gives the cap the wall's look.
            mr.material = new Material(wall.firstSide.GetComponent<MeshRenderer>().material);
            GenerateCapCollider(cap);
        }
    }

    private List<Vector3> GetPanelPoints(List<Panel2D> panels) {
        List<Vector3> entries = new List<Vector3>();
        foreach (Panel2D panel in panels) {
            Vector3 start = panel.line.startPt;
            Vector3 end = panel.line.endPt;
            entries.Add(start);
            entries.Add(end);
        }

        return entries;
    }

    /// <summary>
    /// One box over the bay's floor or roof: a 1 mm slab when on the floor or ceiling, otherwise
    /// the full opening height.
    /// </summary>
    private void GenerateCapCollider(GameObject cap) {
        GameObject oColliderObject = new GameObject("CapCollider");
        var oCapCollider = oColliderObject.AddComponent<BoxCollider>();
        this.capColliderObject = oCapCollider;


        float thickness = (isOnFloor || isOnCeiling) ? 0.001f : openingRect.height;

        // On the floor the slab sits at the opening top, on the ceiling at the holder's base, and
        // otherwise at half height.
        float offsetY = isOnFloor ? openingRect.height :
            isOnCeiling ? 0 : thickness / 2;

        Vector3 size = Utils.GetTotalBounds(cap.transform).size;
        size.x = openingRect.width;
        // Depth covers half the wall plus the bay's projection.
        size.z = halfWallThickness + depth;
        size.y = thickness;
        oCapCollider.size = size;

        oCapCollider.transform.SetParent(holderGameobject.transform);
        oCapCollider.transform.localPosition = new Vector3(0, offsetY, 0);

        // Shifted by half the horizontal offset toward the mid section's midpoint, then given the
        // wall's local rotation.
        var radiusVector = (midSection.line.midpoint -
            oCapCollider.transform.position) * 0.5f;

        oCapCollider.transform.Translate(radiusVector.x, 0, radiusVector.z);
        oCapCollider.transform.localRotation = wall.transform.localRotation;
    }

    private Collider capColliderObject;

    /// <summary>
    /// Adds the offset to each point and then forces y, so the offset's y component never survives.
    /// </summary>
    private void MovePts(List<Vector3> pts, float y, Vector3 extrudeOffset) {
        for (int i = 0; i < pts.Count; i++) {
            var vec = pts[i];
            vec += extrudeOffset;
            vec.y = y;
            pts[i] = vec;
        }
    }

    /// <summary>
    /// Outlines of one bay section. internalSide is the section line, midSide and externalSide are
    /// offset by half and full wall thickness, and noWallInternalSide is the section line with its
    /// open end clipped to the wall.
    /// </summary>
    public class SubPanel {
        public StraightXZLine externalSide { get; internal set; }
        public StraightXZLine midSide { get; internal set; }
        public StraightXZLine internalSide { get; internal set; }
        public StraightXZLine noWallInternalSide { get; internal set; }

        public Vector3 normal { get; internal set; }

        public StraightXZLine GetParametricInternal(Wall wall) {
            return GetParametric(wall, internalSide);
        }

        public StraightXZLine GetParamatericExternal(Wall wall) {
            return GetParametric(wall, externalSide);
        }

        public StraightXZLine GetParametricMid(Wall wall) {
            return GetParametric(wall, midSide);
        }

        /// <summary>
        /// Converts both endpoints from storey space to the wall's parametric space.
        /// </summary>
        private static StraightXZLine GetParametric(Wall wall,
            StraightXZLine storeySpaceLine) {
            var output = new StraightXZLine {
                startPt = wall.StoreySpaceToParametric(storeySpaceLine.startPt),
                endPt = wall.StoreySpaceToParametric(storeySpaceLine.endPt),
            };
            return output;
        }
    }
}
