/*
 * Lays out drag handles (face, edge and corner meshes plus a wire box) around the selected object
 * or wall opening, tints them each frame by whether they face the camera, and turns a drag on one
 * of them into new dimensions. UpdateWidget and UpdateWidgetTarget pick the opening or object
 * layout path. For objects, StartScaling (through PreScale) records the start bounds, pivot, drag
 * plane and child positions. DoScaling then intersects each ray with that plane, scales the start
 * box about the pivot and sends the result through UpdateScale, which clamps, applies, snaps and
 * re-lays out; EndScaling clears the drag state. Openings use StartOpeningScaling and
 * DoOpeningScaling, which work in wall parametric space. Conversions during a drag use
 * origTransform and origCurve, the start-of-drag frame, and origCurve is reused only while
 * isScaling is true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ScaleWidget : MonoBehaviour
{
    public Material normalMaterial;
    public Material backMaterial;
    public Material highlightMaterial;

    public Transform leftWidgets;
    public Transform rightWidgets;

    public GameObject[] faces;
    public GameObject[] edges;
    public GameObject[] verts;
    public GameObject wireBox;

    /// <summary>
    /// Caps the per-axis lower bound set in PreScale (min of this and the start size), and half of
    /// it (0.05) is the thickness below which UpdateObjectWidget treats an axis as flattened.
    /// </summary>
    public const float minimumSize = 0.1f;

    /// <summary>
    /// Corner indices whose localDir.y stays +1 in GetVertWidgetInfo (bit 1 set), used to hide top
    /// corners of openings with a bay ceiling.
    /// </summary>
    static readonly int[] TOP_VERT_INDICES = { 2, 3, 7, 6 };
    /// <summary>
    /// Edge indices within the first group of four whose axis1 component stays +1 in
    /// GetEdgeWidgetInfo (index not below 2), hidden together with the top corners.
    /// </summary>
    static readonly int[] TOP_EDGE_INDICES = { 2, 3 };

    const float faceWidgetHeight = 0.05f;
    const float faceWidgetRadius = 0.05f;
    const float faceWidgetFlatRadius = 0.1f;
    const float vertWidgetLength = 0.2f;
    const float vertWidgetWidth = 0.03f;
    const float vertWidgetCorner = 0.05f;
    const float edgeWidgetRadius = 0.1f;
    const float edgeWidgetWidth = 0.03f;
    const float edgeWidgetSpike = 0.05f;
    /// <summary>
    /// 0.03 + 0.05 = 0.08, the length at which CreateVertWidget starts the diagonal cut across the
    /// bracket's inner corner.
    /// </summary>
    const float totalEdgeWidth = vertWidgetWidth + edgeWidgetSpike;
    const float widgetSpacing = 0.05f;
    /// <summary>
    /// Added to every half extent so the handles and wire box sit 0.02 outside the bounds rather
    /// than on them.
    /// </summary>
    const float extraRadius = 0.02f;
    /// <summary>
    /// Besides the wire thickness, StartScaling reuses this 0.01 as the threshold that marks a
    /// scale direction component as positive when choosing pivot ratios.
    /// </summary>
    const float wireWidth = 0.01f;

    /// <summary>
    /// Half size of the current target plus extraRadius, written by both layout paths and read by
    /// SetWidgetScale and UpdateMaterial.
    /// </summary>
    Vector3 extents = Vector3.one;
    /// <summary>
    /// Stays -1 until StartScaling finds the touched handle, then 1 for a face, 2 for an edge and 3
    /// for a corner; StartScaling returns early while it is still negative.
    /// </summary>
    int numResizedDims = -1;
    /// <summary>
    /// Face axis or edge axis of the touched handle; when resize1D is false the drag plane normal
    /// is this local axis.
    /// </summary>
    int relatedAxis = -1;
    /// <summary>
    /// Fixed point of the scale in start-of-drag local space, lerped between startMin and startMax
    /// by pivotRatios in StoreChildPositions.
    /// </summary>
    Vector3 localPivot = Vector3.zero;
    /// <summary>
    /// Where the object origin sits inside the start box per axis, passed to ObjectInfo.SetSize
    /// with the pivot ratios.
    /// </summary>
    Vector3 originRatios = Vector3.zero;
    /// <summary>
    /// Per axis 0, 0.5 or 1: which part of the start box stays put (0 keeps the min side, 1 the max
    /// side, 0.5 the centre).
    /// </summary>
    Vector3 pivotRatios = Vector3.zero;
    /// <summary>
    /// Start bounds in local space; for a curved object x is rebased so startMin.x is 0 and
    /// startMax.x is the original width.
    /// </summary>
    public Vector3 startMin = Vector3.zero;
    public Vector3 startMax = Vector3.zero;
    Vector3 startPos = Vector3.zero;
    /// <summary>
    /// Snapshot of the object's transform at drag start so local/world conversions stay fixed while
    /// SetSize and snapping move the object.
    /// </summary>
    SimpleTransform origTransform = new SimpleTransform();
    /// <summary>
    /// Local drag direction of the touched handle; for corners and non-free edges it is weighted by
    /// the box size and normalised.
    /// </summary>
    Vector3 scaleDirection = Vector3.zero;
    /// <summary>
    /// Per-axis lower bound for dimensions, reset in PreScale and raised in StoreChildPositions so
    /// the shrinking box cannot cut through child objects.
    /// </summary>
    Vector3 minDims = Vector3.one;
    /// <summary>
    /// Together with planeD describes the drag plane as dot(planeNorm, p) + planeD = 0, set so the
    /// start hit point lies on it.
    /// </summary>
    Vector3 planeNorm = Vector3.zero;
    /// <summary>
    /// When true, drag offsets are projected onto scaleDirection; it is false only for an edge
    /// handle of a Free-scaling object, which moves freely in a plane.
    /// </summary>
    bool resize1D = true;

    /// <summary>
    /// Guards the one-time mesh build in Initialise.
    /// </summary>
    bool isInitialised = false;
    /// <summary>
    /// Curve of the current target, kept only when IsCurved() is true and null otherwise.
    /// </summary>
    Curve curve = null;
    /// <summary>
    /// World-space copy of the curve built by GetOriginalCurve; it is kept only while isScaling is
    /// true, so a drag uses one fixed curve.
    /// </summary>
    SelfContainedCurve origCurve = null;
    float planeD = 0f;
    /// <summary>
    /// World positions of direct child objects captured at drag start, in child order, consumed by
    /// UpdateChildPositions and cleared by FreeChildPositions.
    /// </summary>
    List<Vector3> childPositions = null;
    GameObject sketchSelection = null; // needed to override when scaling on sketch

    /// <summary>
    /// Opening start, end, bottom and top at the start of an opening drag; DoOpeningScaling adds
    /// the drag delta to these each frame instead of to the live values.
    /// </summary>
    float startO = 0f;
    float endO = 0f;
    float bottomO = 0f;
    float topO = 0f;

    /// <summary>
    /// Shortcut to the camera controller's opening snapper used during opening drags.
    /// </summary>
    SnapOpening snapOpening { get { return CameraController.self.snapOpening; } }

    /// <summary>
    /// Set from the "Window" tag in UpdateOpeningWidget and read by DoOpeningScaling to allow
    /// moving the bottom edge.
    /// </summary>
    bool isWindow = false;

    /// <summary>
    /// Set during drags; while true, Activate also asks the selection menu to refresh the object
    /// bounding box when visibility changes.
    /// </summary>
    public bool isUsingScaleWidget;
    /// <summary>
    /// True from the first DoScaling or DoOpeningScaling until PostScale; GetOriginalCurve drops
    /// its cached curve whenever this is false.
    /// </summary>
    public bool isScaling;

    public void InitialiseMaterials()
    {
    }

    /// <summary>
    /// Builds the three handle meshes once and gives every handle of a kind the same mesh instance,
    /// so handles differ only by transform.
    /// </summary>
    void Initialise()
    {
        if (isInitialised)
            return;
        isInitialised = true;
        Mesh mesh;

        mesh = CreateFaceWidget();
        for (int i = 0; i < faces.Length; ++i)
            Utils.SetObjectMesh(faces[i], mesh, null, 0);

        mesh = CreateEdgeWidget();
        for (int i = 0; i < edges.Length; ++i)
            Utils.SetObjectMesh(edges[i], mesh, null, 0);

        mesh = CreateVertWidget();
        for (int i = 0; i < verts.Length; ++i)
            Utils.SetObjectMesh(verts[i], mesh, null, 0);

        // The wire box gets an empty mesh here; UpdateObjectWidget fills it through
        // Utils.UpdateWireBoxMesh on every layout.
        mesh = new Mesh();
        mesh.name = "WireBox";
        Utils.SetObjectMesh(wireBox, mesh, null, 0);
    }

    /// <summary>
    /// Builds a small pyramid (apex at height 0.05 over a 0.1-wide base) on top of a two-sided 0.2
    /// by 0.2 square at y = 0.
    /// </summary>
    Mesh CreateFaceWidget()
    {
        Mesh mesh = new Mesh();
        mesh.name = "FaceScaler";
        Vector3[] verts = new Vector3[20];
        int[] triangles = new int[24];
        int numVerts = 0;
        int numIndices = 0;

        Vector3[] pts = new Vector3[3];

        // First side triangle faces -z; each loop pass swaps the two base points and negates the
        // second, which rotates the side to -x, then +z, then +x, giving four sides.
        pts[0] = new Vector3(faceWidgetRadius, 0, -faceWidgetRadius);
        pts[1] = new Vector3(-faceWidgetRadius, 0, -faceWidgetRadius);
        pts[2] = new Vector3(0, faceWidgetRadius, 0);
        Utils.AddConvexPolygon(verts, triangles, ref numVerts, ref numIndices, pts, false, false);
        for (int i = 0; i < 3; ++i)
        {
            Utils.Swap(ref pts[0], ref pts[1]);
            pts[1] = -pts[1];
            Utils.AddConvexPolygon(verts, triangles, ref numVerts, ref numIndices, pts, false, false);
        }
        // The flat square is two-sided, so it stays visible from below as well.
        pts = new Vector3[4];
        pts[0] = new Vector3(-faceWidgetFlatRadius, 0, -faceWidgetFlatRadius);
        pts[1] = new Vector3(faceWidgetFlatRadius, 0, -faceWidgetFlatRadius);
        pts[2] = -pts[0];
        pts[3] = -pts[1];
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);

        mesh.vertices = verts;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// Builds two perpendicular 0.2-long, 0.03-wide two-sided strips with a small triangular spike
    /// on each, forming an L cross-section around an edge.
    /// </summary>
    Mesh CreateEdgeWidget()
    {
        Mesh mesh = new Mesh();
        mesh.name = "EdgeScaler";
        // verts can only be double the number of vert indices
        Vector3[] verts = new Vector3[28];
        int[] triangles = new int[36];
        int numVerts = 0;
        int numIndices = 0;

        Vector3[] pts = new Vector3[4];

        // The first strip lies in the XZ plane, reaching toward -z from the edge line.
        pts[0] = new Vector3(edgeWidgetRadius, 0, 0);
        pts[1] = new Vector3(edgeWidgetRadius, 0, -edgeWidgetWidth);
        pts[2] = new Vector3(-edgeWidgetRadius, 0, -edgeWidgetWidth);
        pts[3] = new Vector3(-edgeWidgetRadius, 0, 0);
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);
        // Mirroring x and swapping y with z turns the strip into its twin in the XY plane,
        // reaching toward -y.
        for (int i = 0; i < pts.Length; ++i)
        {
            pts[i].x = -pts[i].x;
            Utils.Swap(ref pts[i].y, ref pts[i].z);
        }
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);

        // The spike runs from z = -0.03 to -0.08 and is rotated into the second plane the same
        // way.
        pts = new Vector3[3];
        pts[0] = new Vector3(edgeWidgetSpike, 0, -edgeWidgetWidth);
        pts[1] = new Vector3(0, 0, -(edgeWidgetSpike + edgeWidgetWidth));
        pts[2] = new Vector3(-edgeWidgetSpike, 0, -edgeWidgetWidth);
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);
        for (int i = 0; i < pts.Length; ++i)
        {
            pts[i].x = -pts[i].x;
            Utils.Swap(ref pts[i].y, ref pts[i].z);
        }
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);

        mesh.vertices = verts;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// Builds a corner bracket: three copies of an L-shaped two-sided plate, one in each axis
    /// plane, meeting at the origin.
    /// </summary>
    Mesh CreateVertWidget()
    {
        Mesh mesh = new Mesh();
        mesh.name = "VertScaler";
        // verts can only be double the number of vert indices
        Vector3[] verts = new Vector3[42];
        int[] triangles = new int[90];
        int numVerts = 0;
        int numIndices = 0;

        // Arms are 0.2 long and 0.03 wide; the inner corner is cut diagonally between (-0.03,
        // -0.08) and (-0.08, -0.03) in x/z.
        float hypotenuse = totalEdgeWidth;
        Vector3[] pts = new Vector3[7];

        pts[0] = Vector3.zero;
        pts[1] = new Vector3(0, 0, -vertWidgetLength);
        pts[2] = new Vector3(-edgeWidgetWidth, 0, -vertWidgetLength);
        pts[3] = new Vector3(-edgeWidgetWidth, 0, -hypotenuse);
        pts[4] = new Vector3(-hypotenuse, 0, -edgeWidgetWidth);
        pts[5] = new Vector3(-vertWidgetLength, 0, -edgeWidgetWidth);
        pts[6] = new Vector3(-vertWidgetLength, 0, 0);
        Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);
        // Each pass cycles coordinates (x takes y, y takes z, z takes x), moving the plate into
        // the next axis plane; point 0 is the origin and unaffected, so the loop skips it.
        for (int i = 0; i < 2; ++i)
        {
            for (int v = 1; v < pts.Length; ++v)
            {
                float p = pts[v].x;
                pts[v].x = pts[v].y;
                pts[v].y = pts[v].z;
                pts[v].z = p;
            }
            Utils.AddConvexPolygonTwoSided(verts, triangles, ref numVerts, ref numIndices, pts);
        }

        mesh.vertices = verts;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// Faces 0 to 2 point along -x, -y, -z and faces 3 to 5 along +x, +y, +z; for example index 4
    /// gives axis 1 and localDir (0, 1, 0).
    /// </summary>
    public void GetFaceWidgetInfo(int faceWidgetIndex, out Vector3 localDir, out Vector3 worldDir, out int axis, GameObject obj = null)
    {
        localDir = Vector3.zero;
        if (faceWidgetIndex < 3)
        {
            axis = faceWidgetIndex;
            localDir[axis] = -1;
        }
        else
        {
            axis = faceWidgetIndex - 3;
            localDir[axis] = 1;
        }
        Vector3 dirPt = Vector3.zero;
        // On a curved target the world direction depends on where along the arc the handle is, so
        // -x handles use the curve start, +x handles the end and the others the midpoint.
        if (GetOriginalCurve(obj) != null)
        {
            if (localDir.x < 0)
                dirPt = origCurve.curve.startPt;
            else if (localDir.x > 0)
                dirPt = origCurve.curve.endPt;
            else
                dirPt = origCurve.curve.GetPtAtRatio(0.5f);
        }
        worldDir = ToWorldVec(dirPt, localDir);
    }

    /// <summary>
    /// Twelve edges in groups of four: the group sets otherAxis (the axis the edge runs along,
    /// zeroed in localDir), and the position in the group sets the signs on the two axes derived
    /// from it with Utils.IncMod3.
    /// </summary>
    void GetEdgeWidgetInfo(int edgeWidgetIndex, out Vector3 localDir, out Vector3 worldDir, out int otherAxis, GameObject obj = null)
    {
        localDir = Vector3.one;
        if (edgeWidgetIndex < 4)
        {
            otherAxis = 0;
        }
        else if (edgeWidgetIndex < 8)
        {
            otherAxis = 1;
            edgeWidgetIndex -= 4;
        }
        else
        {
            otherAxis = 2;
            edgeWidgetIndex -= 8;
        }
        int axis1 = Utils.IncMod3(otherAxis);
        int axis2 = Utils.IncMod3(axis1);

        // Within a group, 0 gives (-, -), 1 gives (-, +), 2 gives (+, -) and 3 gives (+, +) on
        // (axis1, axis2).
        if (edgeWidgetIndex < 2)
            localDir[axis1] = -1;
        if ((edgeWidgetIndex & 1) == 0)
            localDir[axis2] = -1;
        localDir[otherAxis] = 0;
        Vector3 dirPt = Vector3.zero;
        if (GetOriginalCurve(obj) != null)
        {
            if (localDir.x < 0)
                dirPt = origCurve.curve.startPt;
            else if (localDir.x > 0)
                dirPt = origCurve.curve.endPt;
            else
                dirPt = origCurve.curve.GetPtAtRatio(0.5f);
        }
        worldDir = ToWorldVec(dirPt, localDir);
    }

    /// <summary>
    /// Index bits pick the corner: below 4 means -x, bit 1 clear means -y, bit 0 clear means -z;
    /// for example 6 gives (1, 1, -1).
    /// </summary>
    void GetVertWidgetInfo(int vertWidgetIndex, out Vector3 localDir, out Vector3 worldDir, GameObject obj = null)
    {
        localDir = Vector3.one;
        if (vertWidgetIndex < 4)
            localDir.x = -1;
        if ((vertWidgetIndex & 2) == 0)
            localDir.y = -1;
        if ((vertWidgetIndex & 1) == 0)
            localDir.z = -1;
        Vector3 dirPt = Vector3.zero;
        if (GetOriginalCurve(obj) != null)
        {
            if (localDir.x < 0)
                dirPt = origCurve.curve.startPt;
            else if (localDir.x > 0)
                dirPt = origCurve.curve.endPt;
            else
                dirPt = origCurve.curve.GetPtAtRatio(0.5f);
        }
        worldDir = ToWorldVec(dirPt, localDir);
    }

    /// <summary>
    /// Decides whether a handle whose world direction is vec may be shown, using a 0.1 tolerance on
    /// direction components.
    /// </summary>
    public bool IsDirectionAllowed(ObjectInfo objInfo, SharedObjectInfo sharedInfo, Vector3 vec)
    {
        const float ANGLE_EPSILON = 0.1f;
        const float MIN_EXTENT = 0.05f;

        Stairs stairs = objInfo.GetStairs();
        Column column = objInfo.GetColumn();

        // Stairs and columns only get handles whose direction has no real vertical component.
        if ((stairs != null) || (column != null))
        {
            if (!Utils.AlmostZero(vec.y, ANGLE_EPSILON))
            {
                return false;
            }
        }

        // For an axis flattened below 0.05 (outside uniform scaling), any handle with a local
        // component over 0.1 along it is refused, so the thin axis gets no handles.
        if ((sharedInfo != null) && (sharedInfo.scaleType != ScaleType.AspectOverall))
        {
            // limit the movement to avoid reverse flipping
            Vector3 localPt = ToLocalUncurved(vec);
            if (sharedInfo.extents.x < MIN_EXTENT && Mathf.Abs(localPt.x) > ANGLE_EPSILON)
                return false;
            if (sharedInfo.extents.y < MIN_EXTENT && Mathf.Abs(localPt.y) > ANGLE_EPSILON)
                return false;
            if (sharedInfo.extents.z < MIN_EXTENT && Mathf.Abs(localPt.z) > ANGLE_EPSILON)
                return false;
        }

        // The remaining checks follow placement: floor objects refuse downward handles, ceiling
        // objects upward ones, wall-bottom objects behave like floor objects.
        if (!(CameraController.IsAllowedOnWall(objInfo.gameObject) || CameraController.IsAllowedOnCeiling(objInfo.gameObject)))
        {
            return vec.y >= -ANGLE_EPSILON;
        }
        else if (CameraController.IsOnCeiling(objInfo.gameObject))
        {
            return vec.y <= ANGLE_EPSILON;
        }
        else if (CameraController.IsAllowedOnWallBottom(objInfo.gameObject))
        {
            return vec.y >= -ANGLE_EPSILON;
        }
        else
        {
            // Wall-mounted objects refuse handles pointing into the wall, using the parent's
            // WallSide or else the last good touched parent's; with neither, the floor rule
            // applies.
            WallSide wallSide = objInfo.transform.parent.GetComponent<WallSide>();
            if (wallSide == null)
            {
                GameObject wallObj = CameraController.self.touchingLastGoodParent;
                if (wallObj != null)
                    wallSide = wallObj.GetComponent<WallSide>();
            }
            if (wallSide != null)
            {
                Vector3 pos = transform.localPosition;
                return Vector3.Dot(vec, wallSide.GetNormal(pos)) >= -ANGLE_EPSILON;
            }
            return vec.y >= -ANGLE_EPSILON;
        }
    }

    /// <summary>
    /// A 2D refresh is requested on every activation, even when already active; the active state
    /// and bounding box refresh change only when visibility actually changes.
    /// </summary>
    void Activate(bool activate)
    {
        if (activate)
        {
            MainSystem.shared.InformFor2DRefresh(gameObject);
        }

        if (this.gameObject.activeSelf == activate)
            return;
        this.gameObject.SetActive(activate);
        if (this.isUsingScaleWidget)
            SelectionMenuDelegate3D.Instance.UpdateObjectBBox();
    }

    /// <summary>
    /// Converts a scale given in the widget frame into each handle's own frame by undoing its local
    /// rotation.
    /// </summary>
    void SetScale(GameObject[] array, Vector3 widgetScale)
    {
        for (int i = 0; i < array.Length; ++i)
        {
            Transform trans = array[i].transform;
            // Rotation can turn components negative, so absolute values are taken; for example
            // (0.5, 1, 1) under a -90° y rotation comes out near (-1, 1, 0.5), which becomes (1,
            // 1, 0.5).
            Vector3 localScale = Quaternion.Inverse(trans.localRotation) * widgetScale;
            localScale.x = Mathf.Abs(localScale.x);
            localScale.y = Mathf.Abs(localScale.y);
            localScale.z = Mathf.Abs(localScale.z);
            trans.localScale = localScale;

        }
    }

    /// <summary>
    /// Shrinks handles along any axis where the target is smaller than the given radius, so handles
    /// on thin objects do not overlap.
    /// </summary>
    void SetWidgetScale(Vector3 minRadii)
    {
        Vector3 widgetScale = Vector3.one;

        // For example extents.x 0.1125 against minRadii.x 0.225 gives 0.5; since extents include
        // extraRadius, a zero radius leaves that axis at 1.
        if (extents.x < minRadii.x)
            widgetScale.x = extents.x / minRadii.x;
        if (extents.y < minRadii.y)
            widgetScale.y = extents.y / minRadii.y;
        if (extents.z < minRadii.z)
            widgetScale.z = extents.z / minRadii.z;
        SetScale(faces, widgetScale);
        SetScale(edges, widgetScale);
        SetScale(verts, widgetScale);
    }

    /// <summary>
    /// Keeps only the handles on one z side of the widget, rederiving each active handle's localDir
    /// from its index and from which of "vert" or "edge" the name contains (otherwise a face).
    /// </summary>
    public void DisableWidgetBaseOnDistance(GameObject[] array, float totalFront, float totalBack, string name)
    {
        for (int i = 0; i < array.Length; ++i)
        {
            if (array[i].activeSelf)
            {
                Vector3 localDir;
                Vector3 worldDir;
                if (name.Contains("vert"))
                    GetVertWidgetInfo(i, out localDir, out worldDir);
                else if (name.Contains("edge"))
                {
                    int otherAxis;
                    GetEdgeWidgetInfo(i, out localDir, out worldDir, out otherAxis);
                }
                else
                {
                    int axis;
                    GetFaceWidgetInfo(i, out localDir, out worldDir, out axis);
                }
                // Callers pass the summed camera distances of the +z handles as totalFront; when
                // that side is farther, only -z handles stay. Handles with z = 0 are hidden in
                // both cases.
                if (totalFront > totalBack)
                {
                    // if localDir.z < 0 then closer to wall so extend only towards camera
                    // if localDir.z > 0 then farther from the wall so extend only away from camera
                    // if the sum of all localDir.z at localDir.z < 0 then it is closer to wall
                    array[i].SetActive(localDir.z < 0);
                }
                else
                {
                    array[i].SetActive(localDir.z > 0);
                }
            }
        }
    }

    /// <summary>
    /// Lays out corner and edge handles around a wall opening; faces and the wire box are always
    /// hidden for openings.
    /// </summary>
    public void UpdateOpeningWidget(GameObject obj)
    {
        Initialise();
        Opening opening = CameraController.GetOpening(obj);

        Wall wall = opening.wall;
        CameraController camCtrlr = CameraController.self;

        isWindow = obj.CompareTag("Window");

        // An empty opening flagged as a window opening is exempt from the bottom and top handle
        // hiding below.
        bool isWindowOpening = (opening.door == null) && (opening.window == null) && opening.emptyOpening.isWindowOpening;

        int wallSideIndex = wall.WhichSideIsPointOn(camCtrlr.transform.position, obj.transform.position);
        float halfArch = opening.arch[wallSideIndex].GetHeight();
        // Only windows and window openings get a frame allowance, the absolute difference between
        // arch height and sill plus apron height on the camera's side.
        float frame = (isWindow || isWindowOpening) ? Mathf.Abs(opening.arch[wallSideIndex].GetHeight() - (opening.sill[wallSideIndex].GetHeight() + opening.apron[wallSideIndex].GetHeight())) : 0.0f;
        float w = opening.ArcWidth();
        float h = opening.Height();
        float depth = wall.thickness;

        // For example width 1, height 2, arch 0.05, thickness 0.2 and no frame give (0.55, 1.05,
        // 0.1), then (0.57, 1.07, 0.12) after extraRadius.
        extents = new Vector3((w + halfArch * 2) / 2, (h + halfArch * 2 + frame) / 2, depth / 2);

        Vector3 pos = opening.GetCenter();
        float hf = h / 2f;

        // Vertical centre: wall base plus opening bottom plus half the height, lowered by half the
        // frame, plus the opening's height offset.
        pos.y = wall.transform.position.y + opening.bottom + hf - frame / 2f + opening.GetHeightOffset(); ;

        Transform selfTrans = transform;
        Transform objTrans = obj.transform;
        selfTrans.position = pos;
        selfTrans.localRotation = objTrans.rotation;

        extents.x += extraRadius;
        extents.y += extraRadius;
        extents.z += extraRadius;

        // 0.09 / 0.4 = 0.225 is the radius below which handles are shrunk on an axis.
        const float baseSize = 0.09f / 0.4f;
        float worldSize = baseSize;

        Vector3 minRadii = new Vector3(worldSize, worldSize, worldSize);
        SetWidgetScale(minRadii);

        float leftDist = 0;
        float rightDist = 0;

        for (int i = 0; i < verts.Length; ++i)
        {
            verts[i].SetActive(true);
            Vector3 localDir, worldDir;
            GetVertWidgetInfo(i, out localDir, out worldDir, obj);
            if (!isWindowOpening)
            {
                // Indices 0, 1, 4 and 5 are the corners with localDir.y = -1, hidden unless the
                // opening is a window without a bay floor.
                if (!isWindow || opening.HasBayFloor)
                {
                    if (i == 0 || i == 1 || i == 5 || i == 4)
                    {
                        verts[i].SetActive(false);
                    }
                }
                if (opening.HasBayCeiling && IsIndexTopVert(i))
                {
                    verts[i].SetActive(false);
                }
            }
            
            // Positions are set even for hidden handles, so the distance sums below include them.
            verts[i].transform.localPosition = new Vector3(localDir.x * extents.x, localDir.y * extents.y, localDir.z * extents.z);

            // Camera distances are summed per z side so DisableWidgetBaseOnDistance can keep one
            // side of the wall.
            if (localDir.z > 0)
                leftDist += Vector3.Distance(verts[i].transform.position, camCtrlr.transform.position);
            else if (localDir.z < 0)
                rightDist += Vector3.Distance(verts[i].transform.position, camCtrlr.transform.position);
        }
        DisableWidgetBaseOnDistance(verts, leftDist, rightDist, "vert");

        leftDist = 0; rightDist = 0;

        for (int i = 0; i < edges.Length; ++i)
        {
            Vector3 localDir, worldDir;
            int otherAxis;
            GetEdgeWidgetInfo(i, out localDir, out worldDir, out otherAxis, obj);
            edges[i].SetActive(true);
            // Edges 8 to 11 form the group whose otherAxis is 2 (running along z) and are never
            // shown for openings.
            if (i >= 8 && i <= 11)
                edges[i].SetActive(false);
            else if (!isWindowOpening)
            {
                if (!isWindow || opening.HasBayFloor)
                {
                    if (i == 0 || i == 1)
                    {
                        edges[i].SetActive(false);
                    }
                }
                if (opening.HasBayCeiling && IsIndexTopEdge(i))
                {
                    edges[i].SetActive(false);
                }
            }
            edges[i].transform.localPosition = new Vector3(localDir.x * extents.x, localDir.y * extents.y, localDir.z * extents.z);

            if (localDir.z > 0)
                leftDist += Vector3.Distance(edges[i].transform.position, camCtrlr.transform.position);
            else if (localDir.z < 0)
                rightDist += Vector3.Distance(edges[i].transform.position, camCtrlr.transform.position);
        }

        DisableWidgetBaseOnDistance(edges, leftDist, rightDist, "edge");

        // Openings are resized only through corners and edges.
        for (int i = 0; i < faces.Length; ++i)
        {
            faces[i].SetActive(false);
        }
        wireBox.SetActive(false);

        Activate(true);
    }

    

    bool IsIndexTopVert(int index)
    {        
        return IsIndexOnArray(index,TOP_VERT_INDICES);
    }

    bool IsIndexTopEdge(int index)
    {        
        return IsIndexOnArray(index,TOP_EDGE_INDICES);
    }

    bool IsIndexOnArray(int index, int[] indexes)
    {       
        foreach (int i in indexes)
        {
            if (i == index)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Lays out handles for a scalable object; with no shared info the scale type stays Fixed, and
    /// the widget is hidden.
    /// </summary>
    public void UpdateObjectWidget(GameObject obj)
    {
        ObjectInfo objInfo = obj.GetComponent<ObjectInfo>();
        ScaleType scaleType = ScaleType.Fixed;
        SharedObjectInfo shared = ObjectIdMap.Find(obj);
        if (shared != null)
            scaleType = shared.scaleType;
        if (scaleType == ScaleType.Fixed)
        {
            Activate(false);
            return;
        }

        Initialise();

        Transform selfTrans = transform;
        Transform objTrans = obj.transform;
        Vector3 objMin, objMax;
        objInfo.GetLocalBBox(out objMin, out objMax);
        Vector3 localPos = (objMin + objMax) / 2;
        selfTrans.localPosition = objTrans.TransformPoint(localPos);
        selfTrans.localRotation = objTrans.rotation;


        // Half dimensions plus extraRadius; the layout below uses these instead of the bounding
        // box used for the centre.
        extents = objInfo.dimensions / 2;
        extents.x += extraRadius;
        extents.y += extraRadius;
        extents.z += extraRadius;
        curve = objInfo.GetCurve();
        // A curve that exists but is straight is treated as no curve, so the straight layout
        // applies.
        if ((curve != null) && !curve.IsCurved())
            curve = null;

        // 0.225, raised to 0.35 for non-uniform scaling so handles spread further apart.
        float baseSize = 0.09f / 0.4f;

        // want to make sure that the handles can be grabbed
        // minimum is 0.1, so need to further spread them out
        if (scaleType != ScaleType.AspectOverall)
            baseSize += 0.125f;

        float worldSize = baseSize;

        Vector3 minRadii = new Vector3(worldSize, worldSize, worldSize);
        // Flat-aspect objects keep the smaller 0.225 radius in x and z.
        if (scaleType == ScaleType.AspectFlat)
        {
            minRadii.x = 0.09f / 0.4f;
            minRadii.z = minRadii.x;
        }

        // set the scale only if less than minimum radii size
        if ((shared != null) && (shared.scaleType != ScaleType.AspectOverall))
        {
            // flipSize is 0.05. An axis thinner than that gets radius 0 (never shrunk) and the
            // other two 0.18; if several axes are thin, the z check wins over y, and y over x.
            const float flipSize = minimumSize * 0.5f;
            const float VERY_SMALL_RADIUS = 0.18f;
            if (shared.extents.x < flipSize)
            {
                minRadii.x = 0;
                minRadii.y = VERY_SMALL_RADIUS;
                minRadii.z = VERY_SMALL_RADIUS;
            }
            if (shared.extents.y < flipSize)
            {
                minRadii.x = VERY_SMALL_RADIUS;
                minRadii.y = 0;
                minRadii.z = VERY_SMALL_RADIUS;
            }
            if (shared.extents.z < flipSize)
            {
                minRadii.x = VERY_SMALL_RADIUS;
                minRadii.y = VERY_SMALL_RADIUS;
                minRadii.z = 0;
            }
        }
        SetWidgetScale(minRadii);

        float startRotation = 0;
        // The angle of the end point minus half the arc angle, in degrees and negated for
        // anticlockwise arcs, turns the side groups to follow the arc at its ends.
        if ((curve != null) && curve.IsCurved())
        {
            if (objInfo.snapShape != null)
                objInfo.snapShape.UpdateSnapShape();

            startRotation = curve.ArcAngle(curve.endPt) - (curve.ArcAngle() / 2);
            startRotation = Utils.RadToDeg(startRotation);
            if (!curve.arcClockwise)
                startRotation = -startRotation;
        }

        // Left and right handle groups sit at -extents.x and +extents.x; on a curve, x is shifted
        // by half the arc length and mapped through ParametricToLocal, and the left group gets the
        // mirrored rotation.
        for (int side = 0; side < 2; ++side)
        {
            Transform side_widget = leftWidgets;
            if (side > 0)
                side_widget = rightWidgets;
            Vector3 pos = Vector3.zero;
            pos.x = side == 0 ? -extents.x : extents.x;
            if (curve != null)
            {
                pos.x += curve.ArcLength() / 2;
                pos = curve.ParametricToLocal(pos);
                side_widget.localPosition = pos;
            }
            else
                side_widget.localPosition = pos;
            Vector3 euler = side_widget.localEulerAngles;
            euler.y = startRotation;
            if (side == 0)
                euler.y = -euler.y;
            side_widget.localEulerAngles = euler;
        }

        // Free objects show every allowed face; flat-aspect objects only the two y faces (axis 1).
        for (int i = 0; i < faces.Length; ++i)
        {
            Vector3 localDir, worldDir;
            int axis;
            GetFaceWidgetInfo(i, out localDir, out worldDir, out axis, obj);

            if ((scaleType == ScaleType.Free) || ((scaleType == ScaleType.AspectFlat) && (axis == 1)))
            {
                if (IsDirectionAllowed(objInfo, shared, worldDir))
                {
                    // x is zeroed here; handles parented under leftWidgets or rightWidgets take x
                    // from that group's position.
                    Vector3 pos = localDir * extents[axis];
                    pos.x = 0;
                    faces[i].transform.localPosition = pos;
                    faces[i].SetActive(true);
                    continue;
                }
            }
            faces[i].SetActive(false);
        }

        // Edges follow the same rule, with flat-aspect objects allowed only edges running along y.
        for (int i = 0; i < edges.Length; ++i)
        {
            Vector3 localDir, worldDir;
            int otherAxis;
            GetEdgeWidgetInfo(i, out localDir, out worldDir, out otherAxis, obj);
            if ((scaleType == ScaleType.Free) || ((scaleType == ScaleType.AspectFlat) && (otherAxis == 1)))
            {
                if (IsDirectionAllowed(objInfo, shared, worldDir))
                {
                    edges[i].transform.localPosition = new Vector3(0, localDir.y * extents.y, localDir.z * extents.z);
                    edges[i].SetActive(true);
                    continue;
                }
            }
            edges[i].SetActive(false);
        }


        // Corner handles show for every scale type that reaches here, including uniform scaling,
        // if the direction is allowed.
        for (int i = 0; i < verts.Length; ++i)
        {
            Vector3 localDir, worldDir;
            GetVertWidgetInfo(i, out localDir, out worldDir, obj);

            if (IsDirectionAllowed(objInfo, shared, worldDir))
            {
                verts[i].transform.localPosition = new Vector3(0, localDir.y * extents.y, localDir.z * extents.z);
                verts[i].SetActive(true);
            }
            else
                verts[i].SetActive(false);
        }

        // wireframe update
        Vector3 maxPos, minPos;
        // minPos starts as the positive corner pulled in by the wire width and maxPos is its
        // negation; the next step pulls in the contact side.
        minPos = extents;
        minPos.x -= wireWidth;
        minPos.y -= wireWidth;
        minPos.z -= wireWidth;
        maxPos = -minPos;

        // The side touching the support moves inward by 0.015: the top for ceiling objects, the z
        // side for wall objects, and the bottom otherwise.
        if (CameraController.IsOnCeiling(objInfo.gameObject))
        {
            minPos.y -= wireWidth * 1.5f;
        }
        else
        {
            WallSide wallSide = objInfo.transform.parent.GetComponent<WallSide>();
            if (wallSide == null)
            {
                GameObject wallObj = CameraController.self.touchingLastGoodParent;
                if (wallObj != null)
                    wallSide = wallObj.GetComponent<WallSide>();
            }
            if (wallSide != null)
            {
                minPos.z -= wireWidth * 1.5f;
            }
            else
            {
                maxPos.y += wireWidth * 1.5f;
            }
        }

        Utils.UpdateWireBoxMesh(Utils.GetObjectMesh(wireBox), maxPos, minPos, wireWidth, curve);
        wireBox.SetActive(true);
        Activate(true);
    }

    /// <summary>
    /// Hides first, so any early return leaves the widget hidden; it re-lays out only with a
    /// selection and the resize panel open.
    /// </summary>
    public void UpdateWidget()
    {
        Activate(false);

        GameObject obj = GetSelectedObject();
        if (obj == null)
            return;

        if (!SelectionMenuDelegate3D.Instance.IsResizePanelOpen())
            return;

        // Clears the curve and resets both side groups so a straight object or opening does not
        // keep the previous target's arc offsets.
        curve = null;
        leftWidgets.localPosition = Vector3.zero;
        leftWidgets.localEulerAngles = Vector3.zero;
        rightWidgets.localPosition = Vector3.zero;
        rightWidgets.localEulerAngles = Vector3.zero;

        Opening opening = CameraController.GetOpening(obj);

        ObjectInfo objectInfo = obj.GetComponent<ObjectInfo>();


        // An opening found from the object takes precedence over the object's own ObjectInfo.
        if (opening != null)
        {
            UpdateOpeningWidget(opening.GetGameObject());
        }
        else if (objectInfo != null)
        {
            UpdateObjectWidget(obj);
        }
        else
        {
            Activate(false);
        }
    }

    /// <summary>
    /// Same layout as UpdateWidget for a given object, without the selection and resize panel
    /// checks.
    /// </summary>
    public void UpdateWidgetTarget(GameObject obj)
    {
        Activate(false);

        if (obj == null)
            return;

        curve = null;
        leftWidgets.localPosition = Vector3.zero;
        leftWidgets.localEulerAngles = Vector3.zero;
        rightWidgets.localPosition = Vector3.zero;
        rightWidgets.localEulerAngles = Vector3.zero;

        Opening opening = CameraController.GetOpening(obj);

        ObjectInfo objectInfo = obj.GetComponent<ObjectInfo>();


        if (opening != null)
        {
            UpdateOpeningWidget(opening.GetGameObject());
        }
        else if (objectInfo != null)
        {
            UpdateObjectWidget(obj);
        }
        else
        {
            Activate(false);
        }
    }

    /// <summary>
    /// Picks highlight, front or back material for one handle, given the camera position in widget
    /// space.
    /// </summary>
    void UpdateMaterial(GameObject widget, Vector3 localCamPos)
    {
        MeshRenderer mr = widget.GetComponent<MeshRenderer>();

        if (mr != null)
        {
            // The handle under a new touch is highlighted whatever its orientation.
            if ((widget == CameraController.self.touchingObj) && CameraController.self.isNewTouch)
            {
                mr.sharedMaterial = highlightMaterial;
            }
            else
            {
                Vector3 widgetPosition = widget.transform.localPosition;

                // if it's one of the scaling widgets handled to adjust column scaling
                var selectedObject = GetSelectedObject();
                ObjectInfo columnInfo = null;
                if (selectedObject != null)
                {
                    columnInfo = selectedObject.GetComponent<ObjectInfo>();
                }

                // For handles inside a side group of a selected object, the camera is converted
                // into that group's space and shifted by ±extents.x, and the handle is treated as
                // sitting at that x.
                if ((columnInfo != null) && (widget.transform.parent == leftWidgets))
                {
                    localCamPos = Utils.InverseLocalTransformPt(widget.transform.parent, localCamPos);
                    localCamPos.x -= extents.x;
                    widgetPosition.x = -extents.x;
                }
                else if ((columnInfo != null) && (widget.transform.parent == rightWidgets))
                {
                    localCamPos = Utils.InverseLocalTransformPt(widget.transform.parent, localCamPos);
                    localCamPos.x += extents.x;
                    widgetPosition.x = extents.x;
                }

                // The per-axis product of handle position and direction to camera is positive on
                // an axis when the camera is beyond the handle on its outward side.
                Vector3 dirToCam = localCamPos - widgetPosition;

                Vector3 dotProduct = new Vector3(
                        widgetPosition.x * dirToCam.x,
                        widgetPosition.y * dirToCam.y,
                        widgetPosition.z * dirToCam.z);
                // For example a handle at (0, 0.5, 0) with the camera at (0, 2, 0) gives 0.75 on
                // y, so it uses the front material.
                if (dotProduct.x > 0.001f || dotProduct.y > 0.001f || dotProduct.z > 0.001f)
                    mr.sharedMaterial = normalMaterial;
                else
                    mr.sharedMaterial = backMaterial;
            }
        }
    }

    void LateUpdate()
    {
        if (!this.gameObject.activeSelf)
            return;
        Vector3 camPos = CameraController.self.GetCameraTransform().position;
        // The camera is converted into widget space once, and each active handle is tested against
        // it.
        camPos = transform.InverseTransformPoint(camPos);
        for (int i = 0; i < faces.Length; ++i)
        {
            if (faces[i].activeSelf)
                UpdateMaterial(faces[i], camPos);
        }

        for (int i = 0; i < edges.Length; ++i)
        {
            if (edges[i].activeSelf)
                UpdateMaterial(edges[i], camPos);
        }
        for (int i = 0; i < verts.Length; ++i)
        {
            if (verts[i].activeSelf)
                UpdateMaterial(verts[i], camPos);
        }
    }

    /// <summary>
    /// Fixes the pivot and records child objects, raising minDims.x and minDims.z so shrinking
    /// about the pivot cannot pass a child's bounds. PreScale must run first, since it resets
    /// minDims and sets startMin, startMax and startPos.
    /// </summary>
    public void StoreChildPositions(Transform objTransform, Vector3 _pivotRatios)
    {
        pivotRatios = _pivotRatios;
        CameraController camCtrlr = CameraController.self;
        // When the object sits on another object, the y pivot is moved to the origin's height
        // within the box.
        if ((objTransform.parent.GetComponent<ObjectInfo>() != null) ||
            ((camCtrlr.touchingParent != null) && (camCtrlr.touchingParent.GetComponent<ObjectInfo>() != null)))
        {
            pivotRatios.y = Utils.Ratio(startPos.y, startMin.y, startMax.y);
        }

        localPivot.x = Mathf.LerpUnclamped(startMin.x, startMax.x, pivotRatios.x);
        localPivot.y = Mathf.LerpUnclamped(startMin.y, startMax.y, pivotRatios.y);
        localPivot.z = Mathf.LerpUnclamped(startMin.z, startMax.z, pivotRatios.z);
        childPositions = new List<Vector3>();
        Vector3 objMin, objMax;
        Vector3 startSize = startMax - startMin;
        // Only children that are objects are recorded; UpdateChildPositions relies on the same
        // filter and order.
        for (int i = 0; i < objTransform.childCount; ++i)
        {
            Transform child = objTransform.GetChild(i);
            if (CameraController.IsObject(child.gameObject))
            {
                childPositions.Add(child.position);
                Utils.GetRelativeColliderBBox(child.gameObject, objTransform, out objMin, out objMax);
                // dangerPoint is where the min face would be at the current minimum. For example
                // pivot 2, box 0 to 2 and minDims.x 0.1 give 1.9; a child starting at 1.0 raises
                // minDims.x to 2 × 0.5 = 1.0.
                float dangerPoint = Mathf.LerpUnclamped(localPivot.x, startMin.x, minDims.x / startSize.x);
                if (objMin.x < dangerPoint)
                    minDims.x = Mathf.Max(minDims.x, startSize.x * Mathf.InverseLerp(localPivot.x, startMin.x, objMin.x));
                dangerPoint = Mathf.LerpUnclamped(localPivot.x, startMax.x, minDims.x / startSize.x);
                if (objMax.x > dangerPoint)
                    minDims.x = Mathf.Max(minDims.x, startSize.x * Mathf.InverseLerp(localPivot.x, startMax.x, objMax.x));
                dangerPoint = Mathf.LerpUnclamped(localPivot.z, startMin.z, minDims.z / startSize.z);
                if (objMin.z < dangerPoint)
                    minDims.z = Mathf.Max(minDims.z, startSize.z * Mathf.InverseLerp(localPivot.z, startMin.z, objMin.z));
                dangerPoint = Mathf.LerpUnclamped(localPivot.z, startMax.z, minDims.z / startSize.z);
                if (objMax.z > dangerPoint)
                    minDims.z = Mathf.Max(minDims.z, startSize.z * Mathf.InverseLerp(localPivot.z, startMax.z, objMax.z));
            }
        }
    }

    /// <summary>
    /// Restores every recorded child to its world position, then remaps its height from the start y
    /// range into the object's new y range.
    /// </summary>
    public void UpdateChildPositions(Transform objTransform)
    {
        if (childPositions == null)
            return;

        // A snappable dynamic object applies its geometry update first so the bounds read next
        // reflect the new size.
        ObjectInfo objInfo = objTransform.GetComponent<ObjectInfo>();
        if (objInfo != null)
        {
            ISnappableDynamicObject snappableDynamicObject = objInfo.GetSnappableDynamicObject();
            if (snappableDynamicObject != null)
            {
                snappableDynamicObject.ApplyGeometryUpdate();
            }
        }

        Vector3 objMin, objMax;
        // If the geometry bounds cannot be read, the start bounds are used, so the y remap leaves
        // heights unchanged.
        bool getObjBounds = Utils.GetRelativeColliderBBox(CameraController.GetGeometryObject(objTransform.gameObject), objTransform, out objMin, out objMax);
        if (!getObjBounds)
        {
            objMin = startMin;
            objMax = startMax;
        }

        float childBaseY = 0;
        int childCount = objTransform.childCount;
        if (childCount > 0)
        {
            childBaseY = objTransform.position.y;
        }
        // ci walks all children and pi only the recorded ones, keeping the two lists aligned while
        // non-object children are skipped.
        for (int ci = 0, pi = 0; ci < childCount && pi < childPositions.Count; ++ci)
        {
            Transform child = objTransform.GetChild(ci);
            if (CameraController.IsObject(child.gameObject))
            {
                child.position = childPositions[pi++];
                Vector3 pos = child.position;
                pos.y -= childBaseY;
                // Heights are taken relative to the object's world y before the remap and restored
                // after.
                pos.y = Utils.Interp(objMin.y, objMax.y, pos.y, startMin.y, startMax.y);
                pos.y += childBaseY;
                child.position = pos;
            }
        }
    }

    /// <summary>
    /// Dropping the list makes UpdateChildPositions a no-op until the next StoreChildPositions.
    /// </summary>
    public void FreeChildPositions()
    {
        childPositions = null;
    }

    /// <summary>
    /// Takes a snapshot of the object's current world transform as the conversion frame, falling
    /// back to the selection.
    /// </summary>
    public void UpdateOrigTransform(GameObject obj = null)
    {
        if (obj == null)
        {
            obj = GetSelectedObject();
            if (obj == null)
                return;
        }
        origTransform.FromWorld(obj.transform);
    }

    /// <summary>
    /// With a cached curve, local space is the curve's parametric space and a direction depends on
    /// the start point; otherwise the snapshot transform is used.
    /// </summary>
    Vector3 ToWorldVec(Vector3 startPt, Vector3 vec)
    {
        if (origCurve != null)
            return origCurve.curve.ParametricToLocalVec(startPt, vec);
        return origTransform.TransformVector(vec);
    }

    Vector3 ToWorld(Vector3 pt)
    {
        if (origCurve != null)
            return origCurve.curve.ParametricToLocal(pt);
        return origTransform.TransformPoint(pt);
    }

    Vector3 ToLocal(Vector3 pt)
    {
        if (origCurve != null)
            return origCurve.curve.LocalToParametric(pt);
        return origTransform.InverseTransformPoint(pt);
    }

    /// <summary>
    /// Rotation only, ignoring position and curve, for turning direction vectors into the start
    /// frame.
    /// </summary>
    Vector3 ToLocalUncurved(Vector3 pt)
    {
        return Quaternion.Inverse(origTransform.rotation) * pt;
    }

    /// <summary>
    /// On each axis with a non-zero drag component, keeps the point's ratio between pivot and start
    /// hit, but measured between pivot and new hit: ratio 0 stays at the pivot, 1 lands on the new
    /// hit, 0.5 at the midpoint.
    /// </summary>
    Vector3 ScalePt(Vector3 localPt, Vector3 localStartHitPt, Vector3 localNewHitPt)
    {
        Vector3 newPt = localPt;
        if (!Utils.AlmostZero(scaleDirection.x, 0.001f))
        {
            float ratio = Utils.Ratio(localPt.x, localPivot.x, localStartHitPt.x);
            newPt.x = Mathf.LerpUnclamped(localPivot.x, localNewHitPt.x, ratio);
        }
        if (!Utils.AlmostZero(scaleDirection.y, 0.001f))
        {
            float ratio = Utils.Ratio(localPt.y, localPivot.y, localStartHitPt.y);
            newPt.y = Mathf.LerpUnclamped(localPivot.y, localNewHitPt.y, ratio);
        }
        if (!Utils.AlmostZero(scaleDirection.z, 0.001f))
        {
            float ratio = Utils.Ratio(localPt.z, localPivot.z, localStartHitPt.z);
            newPt.z = Mathf.LerpUnclamped(localPivot.z, localNewHitPt.z, ratio);
        }
        return newPt;
    }

    // Start opening scaling
    public void StartOpeningScaling()
    {
        CameraController camCtrlr = CameraController.self;

        GameObject obj = GetSelectedObject();
        if (obj == null)
            return;

        Opening opening = CameraController.GetOpening(obj);
        if (opening == null)
            return;

        // Corners set numResizedDims to 2 and edges to 1 here; the touched handle's direction
        // becomes scaleDirection.
        GameObject selected = camCtrlr.touchingObj;

        int i;
        Vector3 dirPt;

        for (i = 0; i < verts.Length; ++i)
        {
            if (verts[i] == selected)
            {
                numResizedDims = 2;
                GetVertWidgetInfo(i, out scaleDirection, out dirPt, obj);
                break;
            }
        }

        for (i = 0; i < edges.Length; ++i)
        {
            if (edges[i] == selected)
            {
                numResizedDims = 1;
                GetEdgeWidgetInfo(i, out scaleDirection, out dirPt, out relatedAxis, obj);
                break;
            }
        }

        scaleDirection.Normalize();

        // Start values are kept so each drag frame works from them rather than compounding.
        startO = opening.startDist;
        endO = opening.endDist;
        bottomO = opening.bottom;
        topO = opening.top;

        ResizeHandler.StartResizeOpening(opening, UndoType.ResizeOpening, false);
    }

    // Do opening scaling
    public void DoOpeningScaling(Ray ray)
    {
        // Each frame maps the ray hit into wall parametric space, moves the opening sides the
        // handle controls by the drag delta, enforces the minimum size, snaps, resizes and re-lays
        // out the widget.
        CameraController camCtrlr = CameraController.self;

        GameObject obj = GetSelectedObject();
        if (obj == null)
            return;

        Opening opening = CameraController.GetOpening(obj);
        if (opening == null)
            return;

        // Here any opening with neither door nor window counts as a window opening.
        bool isWindowOpening = (opening.door == null) && (opening.window == null);

        isUsingScaleWidget = true;
        isScaling = true;

        Wall wall = opening.wall;

        int mask = ~(1 << 2); // ignore the Ignore Raycast layer
        RaycastHit hit;

        // When the ray hits nothing, it is intersected with the wall's plane through the start hit
        // point.
        if (!Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            Plane plane = new Plane(wall.wallVecs[0].GetNormalUncurved3D(), camCtrlr.startHitPt);
            float dist;
            if (plane.Raycast(ray, out dist))
                hit.point = ray.GetPoint(dist);
        }

        Vector3 startParametricPoint = wall.StoreySpaceToParametric(camCtrlr.startHitPt);
        Vector3 hitParametricPoint = wall.StoreySpaceToParametric(hit.point);

        int wallSideIndex = wall.WhichSideIsPointOn(camCtrlr.transform.position, hit.point);

        float startLeftDist = startO;
        float startRightDist = endO;
        float startBottom = bottomO;
        float startTop = topO;

        // Deltas are parametric along the wall (x) and vertically (y), taken from the start hit,
        // not from the previous frame.
        Vector3 delta = hitParametricPoint - startParametricPoint;
        float w = delta.x;
        float h = delta.y;

        // Which sides move follows the sign of scaleDirection with a 0.001 tolerance.
        RectSide.SideResult sideResult = new RectSide.SideResult()
        {
            left = scaleDirection.x < -0.001f,
            right = scaleDirection.x > 0.001f,
            top = scaleDirection.y > 0.001f,
            bottom = scaleDirection.y < -0.001f
        };

        if (opening != null)
        {
            if (sideResult.left)
            {
                startLeftDist = startO + w;
            }
            else if (sideResult.right)
            {
                startRightDist = endO + w;
            }

            // The top follows the drag; the bottom moves only for windows and window openings.
            if (sideResult.top)
            {
                startTop = topO + h;
            }
            else if (isWindow || isWindowOpening)
            {
                if (sideResult.bottom)
                    startBottom = bottomO + h;
            }

            // For example start 1, end 2, minimum 0.3 and a left drag of 0.9 give start 1.9; width
            // 0.1 is too small, so start becomes 1.7.
            if (startRightDist - startLeftDist < opening.minimumSize)
            {
                if (sideResult.left)
                {
                    startLeftDist = startRightDist - opening.minimumSize;
                }
                else if (sideResult.right)
                {
                    startRightDist = startLeftDist + opening.minimumSize;
                }
                else
                {
                    startLeftDist = opening.startDist;
                    startRightDist = opening.endDist;
                }
            }

            if (startTop - startBottom < opening.minimumSize)
            {
                if (sideResult.top)
                {
                    startTop = startBottom + opening.minimumSize;
                }
                else if ((isWindow || isWindowOpening) && sideResult.bottom)
                {
                    startBottom = startTop - opening.minimumSize;
                }
                else
                {
                    startTop = opening.top;
                    startBottom = opening.bottom;
                }
            }

            WallSide wallSide = wall.GetSide(wallSideIndex);

            // The desired rectangle is snapped against the wall side the camera sees, then
            // unpacked back into the four limits.
            Rect desiredOpeningRect = default(Rect);
            Opening.GenerateRect(startTop, startBottom, startLeftDist, startRightDist, ref desiredOpeningRect);
            snapOpening.GetSideSnappedOpeningRect(opening, wallSide, hit.distance, sideResult, ref desiredOpeningRect);
            Opening.ApplyRect(desiredOpeningRect, out startTop, out startBottom, out startLeftDist, out startRightDist);
            OpeningHandler.ResizeOpening(opening, startLeftDist, startRightDist, startTop, startBottom, scaleDirection, wallSideIndex);
            snapOpening.InitializeSnap(opening, scaleDirection);
            snapOpening.TryScaleSnap();
            snapOpening.DrawLines();
        }

        SelectionMenuDelegate3D.Instance.UpdateResizeData();
        UpdateWidget();
    }

    /// <summary>
    /// Raises dims to minDims in a way that keeps the aspect the scale type requires, then, for a
    /// curve, clamps depth to the radius and corrects arc length.
    /// </summary>
    public Vector3 LimitToMinimumDimensions(ObjectInfo objectInfo, Vector3 dims, bool dimXIncludesAdjustment)
    {
        if (objectInfo == null)
            return dims;

        ScaleType scaleType = ScaleType.Fixed;
        SharedObjectInfo shared = ObjectIdMap.Find(objectInfo.gameObject);
        if (shared != null)
            scaleType = shared.scaleType;
        Vector3 size = startMax - startMin;
        // Uniform scaling: if any axis is too small, the start size is scaled by the largest
        // minDims/size ratio. For example size (2, 1, 0.5), minDims 0.1 and dims (0.2, 0.1, 0.05)
        // give scale 0.2 and (0.4, 0.2, 0.1).
        if (scaleType == ScaleType.AspectOverall)
        {
            if (dims.x < minDims.x || dims.y < minDims.y || dims.z < minDims.z)
            {
                float scale = minDims.x / size.x;
                float test = minDims.y / size.y;
                if (test > scale)
                    scale = test;
                test = minDims.z / size.z;
                if (test > scale)
                    scale = test;
                dims.x = size.x * scale;
                dims.y = size.y * scale;
                dims.z = size.z * scale;
            }
        }
        else if (scaleType == ScaleType.AspectFlat)
        {
            // Flat aspect clamps height on its own and scales x and z together from the start
            // size.
            if (dims.y < minDims.y)
            {
                dims.y = minDims.y;
            }
            if (dims.x < minDims.x || dims.z < minDims.z)
            {
                float scale = minDims.x / size.x;
                float test = minDims.z / size.z;
                if (test > scale)
                    scale = test;
                dims.x = size.x * scale;
                dims.z = size.z * scale;
            }
        }
        else
        {
            // Other scale types clamp each axis on its own.
            if (dims.x < minDims.x)
                dims.x = minDims.x;
            if (dims.y < minDims.y)
                dims.y = minDims.y;
            if (dims.z < minDims.z)
                dims.z = minDims.z;
        }

        if (origCurve != null)
        {
            // The pivot z ratio sets how much of the depth change shifts the object's arc radius;
            // with the pivot in the middle the radius does not move.
            float offsetZRatio = (0.5f - pivotRatios.z);
            float sign = origCurve.arcClockwise ? 1 : -1;
            float dimsOffsetZ = (dims.z - size.z) * offsetZRatio * sign;
            float origRadiusWithOffset = origCurve.radius + dimsOffsetZ;
            if (dims.z / 2 > origRadiusWithOffset)
            {
                // Solves dims.z / 2 = radius + (dims.z - size.z) × k for dims.z, with k =
                // offsetZRatio × sign, so the half depth equals the shifted radius.
                dims.z = 2 * (origCurve.radius - size.z * offsetZRatio * sign) / (1 - 2 * offsetZRatio * sign);

                origRadiusWithOffset = dims.z / 2;
            }
            float objectOffsetZ = 0;
            if (dimXIncludesAdjustment)
                objectOffsetZ = (objectInfo.dimensions.z - size.z) * offsetZRatio * sign;
            // The object's current radius gets the same offset when its x dimension already
            // includes the adjustment.
            float objectRadiusWithOffset = origCurve.radius + objectOffsetZ;
            // keep the arc length constant with changes in radius
            dims.x *= origRadiusWithOffset / objectRadiusWithOffset;
        }

        return dims;
    }

    /// <summary>
    /// Builds a world-space copy of the target's curve from its transformed end points and arc
    /// height. During a drag the first copy is returned again; outside one it is rebuilt on every
    /// call.
    /// </summary>
    SelfContainedCurve GetOriginalCurve(GameObject obj = null)
    {
        if ((curve == null) || (!curve.IsCurved()))
            return null;

        if (!isScaling)
            origCurve = null;
        if (origCurve != null)
            return origCurve;

        if (obj == null)
        {
            obj = GetSelectedObject();
            if (obj == null)
                return null;
        }
        // This also refreshes origTransform from the object, which later conversions rely on.
        UpdateOrigTransform(obj);
        Vector3 startPt = origTransform.TransformPoint(curve.startPt);
        Vector3 endPt = origTransform.TransformPoint(curve.endPt);
        origCurve = new SelfContainedCurve();
        origCurve.DefineCurve(startPt, endPt, curve.arcHeight);
        origCurve.curve.method = DefineCurveUsing.Radius;
        return origCurve;
    }

    /// <summary>
    /// Captures the start state for an object drag: curve, transform snapshot, start bounds, origin
    /// ratios and minimum dims; returns false without a selection, ObjectInfo or readable bounds.
    /// </summary>
    public bool PreScale(GameObject obj = null)
    {
        if (obj == null)
        {
            obj = GetSelectedObject();
            if (obj == null)
                return false;
        }
        var objInfo = obj.GetComponent<ObjectInfo>();
        if (objInfo == null)
            return false;
        curve = objInfo.GetCurve();
        if ((curve != null) && !curve.IsCurved())
            curve = null;
        // Clearing the cached curve makes GetOriginalCurve rebuild it from the current transform.
        origCurve = null;
        UpdateOrigTransform(obj);

        // Curved objects use the ObjectInfo box with x rebased to begin at 0, matching parametric
        // x along the arc; straight ones use the geometry collider box.
        if (GetOriginalCurve(obj) != null)
        {
            objInfo.GetLocalBBox(out startMin, out startMax);
            startMax.x -= startMin.x;
            startMin.x = 0;
        }
        else
        {
            bool success = Utils.GetRelativeColliderBBox(CameraController.GetGeometryObject(obj), obj.transform, out startMin, out startMax);
            if (!success)
                return false;
        }

        startPos = ToLocal(origTransform.position);
        // On a curve the origin is taken as the middle of x and z and the bottom of y, without
        // being measured.
        if (origCurve != null)
            originRatios = new Vector3(0.5f, 0, 0.5f);
        else
            originRatios = new Vector3(Utils.Ratio(startPos.x, startMin.x, startMax.x),
                                                       Utils.Ratio(startPos.y, startMin.y, startMax.y),
                                                       Utils.Ratio(startPos.z, startMin.z, startMax.z));
        // minDims never exceeds the start size, so objects already smaller than 0.1 are not forced
        // to grow; for example size (0.05, 1, 2) gives (0.05, 0.1, 0.1).
        Vector3 size = startMax - startMin;
        minDims.x = Mathf.Min(minimumSize, size.x);
        minDims.y = Mathf.Min(minimumSize, size.y);
        minDims.z = Mathf.Min(minimumSize, size.z);

        return true;
    }

    /// <summary>
    /// Public entry that discards the pre-snap position.
    /// </summary>
    public void UpdateScale(Vector3 dims, GameObject obj, bool dimXIncludesAdjustment, bool allowRotate = true)
    {
        Vector3 dummy;
        UpdateScale(dims, obj, dimXIncludesAdjustment, allowRotate, out dummy);
    }

    /// <summary>
    /// Applies new dimensions: snaps arc angle, limits by connected sockets, clamps to minima, sets
    /// size, records the pre-snap position, snaps, moves children and re-lays out the widget.
    /// </summary>
    private void UpdateScale(Vector3 dims, GameObject obj, bool dimXIncludesAdjustment, bool allowRotate, out Vector3 posBeforeSnapping)
    {
        posBeforeSnapping = Vector3.zero;

        if (obj == null)
        {
            obj = GetSelectedObject();
            if (obj == null)
                return;
        }
        var objInfo = obj.GetComponent<ObjectInfo>();
        if (objInfo == null)
            return;

        Curve curve = objInfo.GetCurve();
        const float ANGLE_EPSILON = 0.001f;
        const float DEGREE_SNAP_EPSILON = 10;
        const float GRID_PADDING = 0.1f;
        // On a curved object dragged along x, the width becomes an angle in degrees, is snapped by
        // Utils.SnapToMultiple with 45 and 10, and converted back; for example radius 2 and width
        // 3.14 give about 90°.
        if (curve != null && curve.IsCurved() && !Utils.AlmostZero(scaleDirection.x, ANGLE_EPSILON))
        {
            float arcLengths = Utils.RadToDeg(dims.x / curve.radius);
            Utils.SnapToMultiple(ref arcLengths, DEGREE_SNAP_EPSILON * 4.5f, DEGREE_SNAP_EPSILON);
            dims.x = Utils.DegToRad(arcLengths) * curve.radius;
        }

        // limit the scaling in snap dimension if sockets are connected
        if (objInfo.snapShape != null)
        {
            float minX, maxX, minZ, maxZ;
            objInfo.snapShape.GetSnappedExtentsInCurvedSpace(out minX, out maxX, out minZ, out maxZ);
            SnapSocket leftSocket = objInfo.snapShape.GetLeftSocket();
            SnapSocket rightSocket = objInfo.snapShape.GetRightSocket();

            // A socket on the fixed side (pivot ratio 0 for left, 1 for right) is ignored, since
            // that side does not move.
            if (leftSocket == null || !leftSocket.IsConnected() || Utils.AlmostZero(pivotRatios.x, ANGLE_EPSILON))
                leftSocket = null;
            if (rightSocket == null || !rightSocket.IsConnected() || Utils.AlmostEqual(pivotRatios.x, 1, ANGLE_EPSILON))
                rightSocket = null;
            if (leftSocket != null || rightSocket != null)
            {
                // Once the width comes within 0.1 of the snapped span, it is set to fit the span.
                if (dims.x >= maxX - minX - GRID_PADDING)
                {
                    if (pivotRatios.x > ANGLE_EPSILON && pivotRatios.x < 0.999f)
                    {
                        if (leftSocket == null || rightSocket == null)
                        {
                            // With a centred pivot and a single connected socket, the span is
                            // shifted by half the width and the nearer side, doubled, is used so
                            // the object grows evenly both ways.
                            float center = -objInfo.dimensions.x / 2;
                            minX += center;
                            maxX += center;
                            dims.x = Mathf.Min(-minX, maxX) * 2;
                        }
                        else
                        {
                            dims.x = maxX - minX;
                        }
                    }
                    else
                        dims.x = maxX - minX;
                }
            }

            // The same limit applies to depth using front and back sockets, without the centre
            // shift.
            leftSocket = objInfo.snapShape.GetFrontSocket();
            rightSocket = objInfo.snapShape.GetBackSocket();

            if (leftSocket == null || !leftSocket.IsConnected() || Utils.AlmostZero(pivotRatios.z, ANGLE_EPSILON))
                leftSocket = null;
            if (rightSocket == null || !rightSocket.IsConnected() || Utils.AlmostEqual(pivotRatios.z, 1, ANGLE_EPSILON))
                rightSocket = null;
            if (leftSocket != null || rightSocket != null)
            {
                if (dims.z >= maxZ - minZ - GRID_PADDING)
                {
                    if (pivotRatios.z > ANGLE_EPSILON && pivotRatios.z < 0.999f)
                    {
                        if (leftSocket == null || rightSocket == null)
                        {
                            dims.z = Mathf.Min(-minZ, maxZ) * 2;
                        }
                        else
                        {
                            dims.z = maxZ - minZ;
                        }
                    }
                    else
                        dims.z = maxZ - minZ;
                }
            }
        }

        // lower bound by minimum dims
        dims = LimitToMinimumDimensions(objInfo, dims, dimXIncludesAdjustment);
        // Stairs keep their current height whatever the drag asks.
        if (objInfo.GetStairs() != null)
            dims.y = objInfo.dimensions.y;
        objInfo.SetSize(dims, pivotRatios, originRatios);

        // The position before snapping is kept so DoScaling can measure how far snapping moved the
        // object.
        posBeforeSnapping = obj.transform.localPosition;
        if (objInfo.snapShape != null)
            objInfo.snapShape.UpdateSnapShape();
        objInfo.UpdateSnap(true, allowRotate);

        // Children are repositioned after SetSize and snapping, when the new bounds are known.
        UpdateChildPositions(obj.transform);

        UpdateWidget();
    }

    /// <summary>
    /// Ends a drag: drops the cached curve and child list, finishes an opening resize, updates
    /// holes, highlight and bounding box, then clears isScaling.
    /// </summary>
    public void PostScale(GameObject obj = null)
    {
        origCurve = null;
        FreeChildPositions();
        if (obj == null)
        {
            obj = GetSelectedObject();
            if (obj == null)
                return;
        }
        Opening opening = CameraController.GetOpening(obj);
        if (opening != null)
        {
            ResizeHandler.EndResizeOpening(opening);
        }

        ObjectInfo objInfo = obj.GetComponent<ObjectInfo>();
        if (objInfo != null)
        {
            objInfo.UpdateHoles();
            if (CameraController.sceneHighlighter.IsObjectHighlighted(obj))
                CameraController.sceneHighlighter.UpdateHighlight(obj);
            SelectionMenuDelegate3D.Instance.UpdateObjectBBox();
        }

        isScaling = false;
    }

    /// <summary>
    /// Finds the touched handle, sets the drag direction, plane and pivot ratios, and records
    /// children; faces are checked before corners, and corners before edges.
    /// </summary>
    public void StartScaling()
    {
        CameraController camCtrlr = CameraController.self;
        GameObject obj = GetSelectedObject();

        if (!PreScale(obj))
            return;

        GameObject selected = camCtrlr.touchingObj;
        // One-dimensional dragging is the default; only a Free object's edge switches it off.
        resize1D = true;

        Vector3 size = startMax - startMin;

        numResizedDims = -1;
        relatedAxis = -1;
        Vector3 dirPt;
        for (int i = 0; i < faces.Length; ++i)
        {
            if (faces[i] == selected)
            {
                numResizedDims = 1;
                GetFaceWidgetInfo(i, out scaleDirection, out dirPt, out relatedAxis, obj);
                break;
            }
        }

        if (numResizedDims < 0)
        {
            for (int i = 0; i < verts.Length; ++i)
            {
                if (verts[i] == selected)
                {
                    numResizedDims = 3;
                    GetVertWidgetInfo(i, out scaleDirection, out dirPt, obj);
                    // Weighting by size makes the drag follow the box diagonal: size (2, 1, 1) and
                    // corner (1, 1, 1) give (2, 1, 1) / √6.
                    scaleDirection.x *= size.x;
                    scaleDirection.y *= size.y;
                    scaleDirection.z *= size.z;
                    scaleDirection.Normalize();
                    break;
                }
            }
        }

        if (numResizedDims < 0)
        {
            for (int i = 0; i < edges.Length; ++i)
            {
                if (edges[i] == selected)
                {
                    numResizedDims = 2;
                    GetEdgeWidgetInfo(i, out scaleDirection, out dirPt, out relatedAxis, obj);

                    ScaleType scaleType = ScaleType.Fixed;
                    SharedObjectInfo shared = ObjectIdMap.Find(obj);
                    if (shared != null)
                        scaleType = shared.scaleType;
                    if (scaleType == ScaleType.Free)
                    {
                        resize1D = false;
                        break;
                    }
                    scaleDirection.x *= size.x;
                    scaleDirection.y *= size.y;
                    scaleDirection.z *= size.z;
                    scaleDirection.Normalize();
                    break;
                }
            }
        }

        // No recognised handle was touched, so no plane, pivot or children are set up.
        if (numResizedDims < 0)
            return;

        // Dragging a curved object along x or z uses a horizontal plane.
        if ((origCurve != null)
            && (!Utils.AlmostZero(scaleDirection.x, 0.001f) || !Utils.AlmostZero(scaleDirection.z, 0.001f)))
        {
            planeNorm = new Vector3(0, 1, 0);
        }
        else if (resize1D)
        {
            Vector3 scaleDir = ToWorldVec(camCtrlr.startHitPt, scaleDirection);
            // In order to get a stable normal for the plane, we cross the line from the camera to the hit point with the scaling axis
            Vector3 normTest = camCtrlr.GetCameraTransform().position - camCtrlr.startHitPt;
            normTest = Vector3.Cross(normTest, scaleDir);
            // The plane to intersect with should have the relevant axis as the normal, and go the whole length of the resize widget
            // Taking the cross product of the resizing axis with the 'stable' normal gives the axis of the line - we can cross that with the axis to get the normal
            planeNorm = Vector3.Cross(scaleDir, normTest);
            planeNorm.Normalize();
        }
        else
        {
            // A free edge drags in the plane spanned by the two scaled axes, whose normal is the
            // edge's own axis.
            planeNorm = Vector3.zero;
            planeNorm[relatedAxis] = 1;
            planeNorm = ToWorldVec(camCtrlr.startHitPt, planeNorm);
        }
        if (sketchSelection != null)
        {
            planeNorm = Vector3.up;
            planeD = 0;
        }
        // planeD is computed so the start hit point lies on the plane.
        planeD = -Vector3.Dot(planeNorm, camCtrlr.startHitPt);

        // A positive component (over 0.01) fixes the min side (0), a near-zero one the centre
        // (0.5), a negative one the max side (1).
        pivotRatios = Vector3.one;
        if (scaleDirection.x > wireWidth)
            pivotRatios.x = 0;
        else if (scaleDirection.x > -0.01f)
            pivotRatios.x = 0.5f;
        if (scaleDirection.y > wireWidth)
            pivotRatios.y = 0;
        else if (scaleDirection.y > -0.01f)
            pivotRatios.y = 0.5f;
        if (scaleDirection.z > wireWidth)
            pivotRatios.z = 0;
        else if (scaleDirection.z > -0.01f)
            pivotRatios.z = 0.5f;
        // Must follow the pivot ratios, since children are measured against the resulting pivot.
        StoreChildPositions(obj.transform, pivotRatios);
    }

    /// <summary>
    /// Each frame intersects the ray with the drag plane, scales the start box about the pivot and
    /// applies it; for objects snapped to a wall, it runs a second pass correcting dims for how far
    /// snapping moved the object.
    /// </summary>
    public void DoScaling(Ray ray)
    {
        CameraController camCtrlr = CameraController.self;
        GameObject obj = GetSelectedObject();
        if (obj == null)
            return;
        var objInfo = obj.GetComponent<ObjectInfo>();
        if (objInfo == null)
            return;


        isUsingScaleWidget = true;
        isScaling = true;

        Vector3 rayIsect;
        // A ray parallel to the plane produces no change this frame.
        if (!Utils.PlaneIsectLine(out rayIsect, planeNorm, planeD, ray.origin, ray.direction))
            return;
        Vector3 newLocalHitPt = ToLocal(rayIsect);
        Vector3 localStartHitPt = ToLocal(camCtrlr.startHitPt);
        Vector3 offset = newLocalHitPt - localStartHitPt;
        float ddd;
        // The drag offset keeps only its component along the scale direction.
        if (resize1D)
        {
            ddd = Vector3.Dot(offset, scaleDirection);
            offset = scaleDirection * ddd;
        }
        // The start hit is moved onto the line through the pivot along the drag direction, so
        // ScalePt ratios are measured along that line; for example pivot (0, py, pz) and hit (2,
        // 0.3, 0.4) along x give (2, py, pz).
        if (resize1D)
        {
            Vector3 offsetPivot = localStartHitPt - localPivot;
            ddd = Vector3.Dot(offsetPivot, scaleDirection);
            offsetPivot = scaleDirection * ddd;
            localStartHitPt = localPivot + offsetPivot;
        }
        newLocalHitPt = localStartHitPt + offset;


        Vector3 tryMin = ScalePt(startMin, localStartHitPt, newLocalHitPt);
        Vector3 tryMax = ScalePt(startMax, localStartHitPt, newLocalHitPt);
        Vector3 newDims = tryMax - tryMin;
        Vector3 posBeforeSnapping;
        Vector3 origDims = objInfo.dimensions;
        // Rotation while snapping is allowed only when snapped to a curved wall at the snapped
        // angle.
        bool allowRotate = objInfo.snappedWall != null && objInfo.snappedWall.IsCurved() && objInfo.IsAtSnappedAngle(objInfo.snappedWall);
        UpdateScale(newDims, obj, false, allowRotate, out posBeforeSnapping);
        camCtrlr.UpdateObjectOutOfBoundsValue();
        camCtrlr.EvaluateSnapToWall(objInfo);

        if (objInfo.snappedWall != null)
        {
            objInfo.UpdateWallSnap(true, allowRotate);
        }
        // The correction runs for a wall snap without a third snapped wall.
        if (objInfo.snappedWall != null && objInfo.snappedWall3 == null)
        {
            // The object is put back where it was before snapping so the offsets below are
            // measured from there; the UpdateScale at the end snaps it again.
            Vector3 preScaleSnappedPos = obj.transform.localPosition;
            obj.transform.localPosition = posBeforeSnapping;

            // New (intended) pivot point after scaling (corresponds to where the mouse is at), if we were resizing a column
            Vector3 scalePivot = ToLocal(posBeforeSnapping);
            // The center of the wall
            Vector3 scaleCenter = scalePivot + (scalePivot - localPivot);
            // Heights are dropped so only the horizontal offset is considered.
            scaleCenter.y = 0;
            scalePivot.y = 0;

            // Local offset vector from the wall center to the new pivot point
            Vector3 localOffsetVec = scalePivot - scaleCenter;
            // World offset vector for adjustment of dims. Without this, it is placed at a bad angle and doesn't move along the wall correctly

            // Vector from the wall center to the original pivot point of the column
            Vector3 localPrePivot = ToLocal(preScaleSnappedPos) - scalePivot;
            localPrePivot.y = 0;
            // When shrinking on an axis the component is reversed, and a result below -0.1 is
            // zeroed.
            if (newDims.x < origDims.x) { localPrePivot.x *= -1; if (localPrePivot.x < -0.1f) localPrePivot.x = 0; }
            if (newDims.z < origDims.z) { localPrePivot.z *= -1; if (localPrePivot.z < -0.1f) localPrePivot.z = 0; }


            // Offset components whose sign disagrees with the pre-pivot vector are dropped.
            if ((Utils.Sign(localOffsetVec.x * localPrePivot.x)) <= 0)
            { localOffsetVec.x = 0; }
            if ((Utils.Sign(localOffsetVec.z * localPrePivot.z)) <= 0)
            { localOffsetVec.z = 0; }


            Vector3 worldOffsetVec = ToWorldVec(scaleCenter, localOffsetVec);
            Vector3 worldScaleCenter = ToWorld(scaleCenter);
            worldScaleCenter.y = 0;
            worldOffsetVec.Normalize();


            // We need the distance to the line of scaling from snappedWall and ONe from snappedWall2 or snappedWall3 but not snappedWall1/snappedWall3
            // Hence subtracting the scaleCenter from the compare point

            Vector3 offsetPivotToMousePos = preScaleSnappedPos - posBeforeSnapping;
            // Dividing the snap shift's component along the wall normal by the offset direction's
            // component gives the distance along that direction that covers the shift.
            float dotOP;
            Vector3 planePoint = objInfo.snappedWall.GetNormal(worldScaleCenter);
            dotOP = Vector3.Dot(offsetPivotToMousePos, planePoint);
            float wtfd = Vector3.Dot(worldOffsetVec, planePoint);
            Vector3 extraOffset = Vector3.zero;
            // If the offset runs nearly parallel to the first wall, the second snapped wall's
            // normal is tried.
            if (!Utils.AlmostZero(wtfd, 0.001f))
            {
                extraOffset = worldOffsetVec * (dotOP / wtfd);
            }
            else if (objInfo.snappedWall2 != null)
            {
                planePoint = objInfo.snappedWall2.GetNormal(worldScaleCenter);
                dotOP = Vector3.Dot(offsetPivotToMousePos, planePoint);
                wtfd = Vector3.Dot(worldOffsetVec, planePoint);
                if (!Utils.AlmostZero(wtfd, 0.001f))
                {
                    extraOffset = worldOffsetVec * (dotOP / wtfd);
                }
            }

            Vector3 worldAdjustedPoint = worldScaleCenter + extraOffset;

            // The correction is taken back into local space as magnitudes on x and z only.
            Vector3 adjustedAmount = (ToLocal(worldAdjustedPoint) - ToLocal(worldScaleCenter));
            adjustedAmount.x = Mathf.Abs(adjustedAmount.x);
            adjustedAmount.y = 0;
            adjustedAmount.z = Mathf.Abs(adjustedAmount.z);
            // Shrinking axes get a negative correction, and one below -0.1 is zeroed.
            if (newDims.x < origDims.x)
            {
                adjustedAmount.x = -adjustedAmount.x;
                if (adjustedAmount.x < -0.1f) adjustedAmount.x = 0;
            }
            if (newDims.z < origDims.z)
            {
                adjustedAmount.z = -adjustedAmount.z;
                if (adjustedAmount.z < -0.1f) adjustedAmount.z = 0;
            }

            // The corrected dims go through the full UpdateScale path again.
            newDims -= adjustedAmount;
            UpdateScale(newDims, obj, false, allowRotate);

        }
    }


    /// <summary>
    /// Finishes the drag for the current selection.
    /// </summary>
    public void EndScaling()
    {
        PostScale();
    }

    /// <summary>
    /// A non-null selection overrides the camera selection in GetSelectedObject and forces a
    /// horizontal drag plane in StartScaling.
    /// </summary>
    public void SetSketchSelection(GameObject selection)
    {
        sketchSelection = selection;
    }

    /// <summary>
    /// The sketch selection wins, then the camera controller's selection, then the selection menu's
    /// main transform.
    /// </summary>
    GameObject GetSelectedObject()
    {
        GameObject selectedObj = sketchSelection ?? CameraController.self.selectedObj;
        if (selectedObj == null && SelectionMenuDelegate3D.Instance != null && SelectionMenuDelegate3D.Instance.mainSelectedTrans != null)
        {
            return SelectionMenuDelegate3D.Instance.mainSelectedTrans.gameObject;
        }

        return selectedObj;
    }

};
