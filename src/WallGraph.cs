/*
 * Builds a graph of wall segments on the XZ plane and works out where the sides of the walls meet.
 * Edges are created as EdgeXZLine segments. GenerateGraphData then groups endpoints that nearly
 * coincide into NodeLineJunction nodes and merges pairs of collinear edges that meet at a two-edge
 * node. For each node it intersects the offset side lines of neighbouring walls and stores the
 * results in wallSideJoints. A straight cutter line, whose ends follow two spheres each frame, can
 * be tested against the edges and used to split them and insert connecting edges, after which the
 * graph data is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallGraph : MonoBehaviour {

    /// <summary>
    /// Rebuilt from scratch by GenerateJunctionData; each node holds the edges whose endpoints meet
    /// there.
    /// </summary>
    List<NodeLineJunction> nodes = new List<NodeLineJunction>();
    List<EdgeXZLine> edges = new List<EdgeXZLine>();
    /// <summary>
    /// Filled in pairs by FindWallSideJoints: each matched pair of walls adds the two points where
    /// their offset sides cross.
    /// </summary>
    List<Vector3> wallSideJoints = new List<Vector3>();

    /// <summary>
    /// Distance under which a new junction point joins an existing node instead of making a new
    /// one; it is also the scale of the two cutter spheres.
    /// </summary>
    const float JUNCTION_THRESHOLD = 0.2f;

    /// <summary>
    /// Cutter line whose endpoints Update copies from the start and end spheres each frame;
    /// GetCollidingLine tests edges against it.
    /// </summary>
    LineBase edgeCutter;
    Transform start;
    Transform end;

    /// <summary>
    /// One crossing found by GetCollidingLine: the edge crossed, and the fraction along it, from 0
    /// at its start to 1 at its end, where the cutter meets it.
    /// </summary>
    struct EdgeSplitData {
        public EdgeXZLine edge;
        public float ratio;
    }

    void Start()
    {
        edgeCutter = new StraightXZLine();

        Vector3 ptA = new Vector3(-1, 0, 1);
        Vector3 ptB = new Vector3(-1, 0, 0);
        Vector3 ptC = new Vector3(-1f, 0, -1f);
        Vector3 ptD = new Vector3(1, 0, -1);
        Vector3 ptE = new Vector3(0.25f, 0, 0.25f);
        Vector3 ptF = new Vector3(1, 0, 0);
        Vector3 ptG = new Vector3(1, 0, 1);

        // Unity's primitive sphere is one unit across, so scaling it by JUNCTION_THRESHOLD makes
        // it 0.2 across; the two spheres mark and control the cutter's ends.
        start = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
        start.position = ptB;
        start.localScale = Vector3.one * JUNCTION_THRESHOLD;
        
        end = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
        end.position = ptF;
        end.localScale = Vector3.one * JUNCTION_THRESHOLD;

        CreateEdge(ptB, ptA, "ba");
        CreateEdge(ptB, ptC, "bc");
        CreateEdge(ptE, ptC, "ec");

        CreateEdge(ptE, ptD, "ed");
        CreateEdge(ptD, ptC, "dc");
        
        CreateEdge(ptF, ptD, "fd");
        CreateEdge(ptF, ptG, "fg");
        CreateEdge(ptA, ptG, "ag");
        // Edges carry no junctions until this runs.
        GenerateGraphData();
        
        Debug.Log("Total Nodes: " + nodes.Count);
    }

    /// <summary>
    /// Order matters: junctions must exist before collinear two-edge nodes can be merged, and the
    /// merge rebuilds the junctions before the wall-side joints are computed from them.
    /// </summary>
    void GenerateGraphData() {
        GenerateJunctionData();
        ResolveDegenerateJunction();
        FindWallSideJoints();
    }

    void GenerateJunctionData() {
        nodes.Clear();

        int i = 0;
        int eLen = edges.Count;
        for(i = 0; i < eLen; i ++) {
            EdgeXZLine edge1 = edges[i];

            Vector3 startpt1 = edge1.line.startPt;
            Vector3 endpt1 = edge1.line.endPt;
            
            // Each unordered pair of edges is visited once, because j starts after i.
            for(int j = (i + 1); j < eLen; j ++) {
                EdgeXZLine edge2 = edges[j];

                Vector3 startpt2 = edge2.line.startPt;
                Vector3 endpt2 = edge2.line.endPt;

                bool canJoin = false;

                // Only the first endpoint pair that nearly coincides is used. canJoin holds the
                // out value of the last call actually evaluated, and ?? stops at the first
                // non-null result, so canJoin is true exactly when jt has a value.
                var jt = GetJunctionPoint(startpt1, startpt2, out canJoin) ??
                         GetJunctionPoint(startpt1, endpt2, out canJoin) ??
                         GetJunctionPoint(endpt1, startpt2, out canJoin) ??
                         GetJunctionPoint(endpt1, endpt2, out canJoin);

                if(canJoin) {
                    NodeLineJunction seenJunction = null;
                    // A junction point within JUNCTION_THRESHOLD of an existing node joins that
                    // node, so several edges meeting near one spot can share a single node.
                    foreach(NodeLineJunction junction2 in nodes) {
                        if(Vector3.Distance(junction2.position, jt.Value) < JUNCTION_THRESHOLD) {
                            seenJunction = junction2;
                            break;
                        }
                    }

                    if (seenJunction == null) {
                        seenJunction = new NodeLineJunction();
                        seenJunction.position = jt.Value;
                        nodes.Add(seenJunction);
                    }

                    seenJunction.AddLines(edges[i], edges[j]);
                }
            }
        }
    }

    /// <summary>
    /// Intersects the cutter's direction with each edge's line in 2D and keeps only the crossings
    /// that lie within both segments. With no argument, the whole edge list is checked.
    /// </summary>
    List<EdgeSplitData> GetCollidingLine(List<EdgeXZLine> edgesToCheck = null) {
        List<EdgeSplitData> collidingEdges = new List<EdgeSplitData>();
        Vector3 dir = (edgeCutter.endPt - edgeCutter.startPt).normalized;

        edgesToCheck = edgesToCheck != null ? edgesToCheck : edges;

        foreach(EdgeXZLine edge in edgesToCheck) {
            Vector2 intersectionPt;    
            if(Utils.IsectRays(out intersectionPt, Utils.To2D(edgeCutter.startPt), Utils.To2D(dir), Utils.To2D(edge.line.startPt), Utils.To2D(edge.GetDirection()))) {
                Vector3 intersectionPt3d = Utils.To3D(intersectionPt);
                float ratioA = Utils.Ratio(intersectionPt3d, edgeCutter.startPt, edgeCutter.endPt);
                // Each ratio places the crossing along a segment as a fraction from its start (0)
                // to its end (1). For example, a crossing at the middle of an edge gives a ratioB
                // of 0.5, and that is the value stored for splitting.
                float ratioB = Utils.Ratio(intersectionPt3d, edge.line.startPt, edge.line.endPt);

                // In edgecutter threshold, In edge segment threshold
                if(ratioB >= 0 && ratioB <= 1f && ratioA >= 0 && ratioA <= 1f) {
                    EdgeSplitData splitData = new EdgeSplitData();
                    splitData.edge = edge;
                    splitData.ratio = ratioB;
                    collidingEdges.Add(splitData);
                }
            }
        }

        return collidingEdges;
    }

    /// <summary>
    /// Wraps one edge and builds, around it, the outline of a wall of half-thickness TMP_THICKNESS.
    /// </summary>
    public class WallLine {
        public const int FIRST = 0;
        /// <summary>
        /// Indices into lineSide of the two long sides, one on each side of the edge.
        /// </summary>
        public const int OPPOSITE = 2;

        public EdgeXZLine edge { get; private set; }

        /// <summary>
        /// Refilled on every read of lineSide, so every caller shares the same array and sees its
        /// latest contents.
        /// </summary>
        private LineBase[] m_CachedLine = new LineBase[4];

        private WallLine() { }

        public static WallLine Create(EdgeXZLine edge) {
            return new WallLine() { edge = edge };
        }

        public const float TMP_THICKNESS = .05f;

        public LineBase[] lineSide {
            get {    
                Vector3 start = edge.line.startPt;
                Vector3 end = edge.line.endPt;
                
                // Each long side is the edge shifted by TMP_THICKNESS along its normal, one in
                // each direction.
                Vector3 normal = edge.line.GetNormal() * TMP_THICKNESS;
                Vector3 pt1 = start + normal;
                Vector3 pt2 = end + normal;
                Vector3 pt3 = start - normal;
                Vector3 pt4 = end - normal;

                // Index 0 runs from start to end on the +normal side and index 2 runs from end to
                // start on the -normal side, so the two long sides point in opposite directions;
                // index 1 caps the end.
                m_CachedLine[0] = StraightXZLine.Create(pt1, pt2);
                m_CachedLine[1] = StraightXZLine.Create(pt2, pt4);
                m_CachedLine[2] = StraightXZLine.Create(pt4, pt3);
                m_CachedLine[3] = StraightXZLine.Create(pt3, pt2);
                return m_CachedLine;
            }
        }
    }
    

    static Vector3 LineIntersectionPoint(LineBase line1, LineBase line2) {
        // Drops both lines to 2D with Utils.To2D, intersects them as infinite lines, and lifts the
        // result back with Utils.To3D.
        return Utils.To3D(LineIntersectionPoint(Utils.To2D(line1.startPt), Utils.To2D(line1.endPt), Utils.To2D(line2.startPt), Utils.To2D(line2.endPt)));
    }
        
    /// <summary>
    /// Solves the two lines in the form Ax + By = C with Cramer's rule. For (0,0)-(2,2) and
    /// (0,2)-(2,0): A1=2, B1=-2, C1=0, A2=-2, B2=-2, C2=-4 and delta=-8, which gives (1,1).
    /// </summary>
    static Vector2 LineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2)
    {
        // Get A,B,C of first line - points : ps1 to pe1
        float A1 = pe1.y-ps1.y;
        float B1 = ps1.x-pe1.x;
        float C1 = A1*ps1.x+B1*ps1.y;
    
        // Get A,B,C of second line - points : ps2 to pe2
        float A2 = pe2.y-ps2.y;
        float B2 = ps2.x-pe2.x;
        float C2 = A2*ps2.x+B2*ps2.y;
    
        // Get delta and check if the lines are parallel
        float delta = A1*B2 - A2*B1;
        // Only an exact zero delta throws; nearly parallel lines give a very distant point.
        if(delta == 0) { throw new System.Exception("Lines are parallel"); }
    
        // now return the Vector2 intersection point
        return new Vector2(
            (B2*C1 - B1*C2)/delta,
            (A1*C2 - A2*C1)/delta
        );
    }

    /// <summary>
    /// Pairs the long sides of two walls that meet at a junction and outputs the points where they
    /// cross, one for each side of the joint. It returns false, with both points at zero, when the
    /// sides are parallel or when both of wall2's sides report the same closest end.
    /// </summary>
    bool FindMatchingWallLineSide(out Vector3 pt1, out Vector3 pt2, WallLine wall1, WallLine wall2, NodeLineJunction junction) {
        const int FIRST = WallLine.FIRST;
        const int OPPOSITE = WallLine.OPPOSITE;

        LineBase[] wall1LineSide = wall1.lineSide;
        LineBase[] wall2LineSide = wall2.lineSide;

        LineBase side1A = wall1LineSide[0];
        LineBase side1B = wall1LineSide[2];

        LineBase side2A = wall2LineSide[0];
        LineBase side2B = wall2LineSide[2];

        pt1 = Vector3.zero; 
        pt2 = Vector3.zero;

        // This is the 2D cross product of the XZ directions of the first long sides. Zero means
        // the walls are parallel, which would also make LineIntersectionPoint throw.
        Vector3 d1 = side1A.endPt - side1A.startPt;
        Vector3 d2 = side2A.endPt - side2A.startPt;
        if(Mathf.Approximately(d1.x * d2.z - d1.z * d2.x, 0f)) {
            // parallel sides have no intersection point
            return false;
        }

        // Which end of each side lies nearest the junction decides which sides of the two walls
        // are paired.
        WhichEnd w1a = NodeLineJunction.GetClosestEndWithJunction(junction, side1A);
        WhichEnd w1b = NodeLineJunction.GetClosestEndWithJunction(junction, side1B);
        WhichEnd w2a = NodeLineJunction.GetClosestEndWithJunction(junction, side2A);
        WhichEnd w2b = NodeLineJunction.GetClosestEndWithJunction(junction, side2B);

        if(w2a == w2b) {
            // only one of the edge of this junction
            // all the other end is not in junction
            return false;
        }

        // Line side1A is closer to junction then side1B
        var ptPrev1 = LineBase.GetPoint(side1A, w1a);
        var dirPrev1 = LineBase.GetDirection(side1A, w1a);
        
        var ptPrev2 = LineBase.GetPoint(side1B, w1b);
        var dirPrev2 = LineBase.GetDirection(side1B, w1b);

        // If side1A and side2A reach the junction at different ends, they are paired with each
        // other and the two B sides likewise; otherwise side1A is tried against side2B.
        if(w1a != w2a) {
            Debug.Log(string.Format("{0}/{1}: {2}/{3}", wall1.edge.name, wall2.edge.name, w1a, w2a));
            pt1 = LineIntersectionPoint(side1A, side2A);
            pt2 = LineIntersectionPoint(side1B, side2B);
            return true;
        } else if(w1a != w2b) {
            Debug.Log(string.Format("{0}/{1}: {2}/{3}", wall1.edge.name, wall2.edge.name, w1a, w2b));
            pt1 = LineIntersectionPoint(side1A, side2B);
            pt2 = LineIntersectionPoint(side1B, side2A);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// For every node, computes the joints between the walls meeting there. A two-edge node is
    /// treated as a single corner; for any other count, the edges are ordered by angle and each
    /// wall is joined with its neighbour.
    /// </summary>
    void FindWallSideJoints() {
        wallSideJoints.Clear();

        for(int i = 0; i < nodes.Count; i ++) {
            
            NodeLineJunction junction = nodes[i];

            if(junction.edges.Count == 2) { 
                // Corner
                var wall1 = WallLine.Create(junction.edges[0]);
                var wall2 = WallLine.Create(junction.edges[1]);

                Vector3 intPt1, intPt2;
                bool hasMatchingPt = FindMatchingWallLineSide(out intPt1, out intPt2, wall1, wall2, junction);

                if(hasMatchingPt == true) {
                    wallSideJoints.Add(intPt1);
                    wallSideJoints.Add(intPt2);
                } else {
                    Debug.LogError("WallSide can't be joined together");
                }
            } else { // > 2
                // Sort Edge based on junction
                var limit = junction.edges;
                limit.Sort((e1, e2) => {
                    return NodeLineJunction.GetAngle(junction, e1).CompareTo(NodeLineJunction.GetAngle(junction, e2));
                });

                string compareString = "";
                foreach(EdgeXZLine edge in limit) {
                    compareString += "-" + NodeLineJunction.GetAngle(junction, edge).ToString();
                }
                
                Debug.Log("Check Junction Comparison: " + compareString);

                // Connect Matching Through the limit
                int len = limit.Count;
                for(int i2 = 0; i2 < len; i2 ++) {
                    // The index wraps around so the last wall pairs with the first; with three
                    // walls the pairs are (0,1), (1,2) and (2,0).
                    int i3 = (i2 + 1) % len;

                    Vector3 intPt1, intPt2;
                    bool hasMatchingPt = FindMatchingWallLineSide(out intPt1, out intPt2, WallLine.Create(limit[i2]), WallLine.Create(limit[i3]), junction);

                    if(hasMatchingPt == true) {
                        wallSideJoints.Add(intPt1);
                        wallSideJoints.Add(intPt2);
                        Debug.Log("Matching Lines at: " + limit[i2].name + " - " + limit[i3].name);
                    }
                }
            }
        
            
        }
    }

    /// <summary>
    /// Splits every edge the cutter crosses at its crossing ratio, joins consecutive crossing
    /// points with new edges, and then rebuilds the graph. The crossings follow the order of the
    /// edges list.
    /// </summary>
    void SliceThrough() {
        
        var limit = GetCollidingLine();

        if(limit.Count < 2) {
            Debug.LogError("Invalid Split Count: " + limit.Count + "Split Must Always be 2");
            return;
        }

        int i;
        int count = limit.Count;
        for(i = 0; i < count; i ++) {
            var ed = limit[i];

            Debug.Log("SPLITTING: " + ed.edge.name);

            EdgeXZLine e1, e2;
            EdgeXZLine.SplitLine(ed.edge, out e1, out e2, ed.ratio);
            
            // Create New Edge In Between Split
            if(i + 1 < count) {
                // Because i + 1 < count, the modulo below never wraps, so n crossings add n - 1
                // connecting edges.
                Vector3 endPointNewEdge1 = ed.edge.line.GetPoint(ed.ratio);
                
                var ed2 = limit[(i + 1) % count];
                Vector3 endPointNewEdge2 = ed2.edge.line.GetPoint(ed2.ratio);

                CreateEdge(endPointNewEdge1, endPointNewEdge2, ed.edge.name + "_" + ed2.edge.name);
            }
                        
            // The original edge is detached from its junctions and replaced by its two halves; the
            // junctions are recreated by GenerateGraphData.
            ed.edge.RemoveFromJunctions();
            edges.Remove(ed.edge);
            edges.Add(e1);
            edges.Add(e2);
        }

        GenerateGraphData();
    }

    List<NodeLineJunction> GetHitJunction(Vector3 start, Vector3 end) {
        List<NodeLineJunction> junctions = new List<NodeLineJunction>();

        Debug.Log("Snap Through");
        
        Vector3 from = start;
        Vector3 endDir = (end - start).normalized;

        Debug.DrawRay(from, endDir, Color.black, 3f, false);

        for(int i = 0; i < nodes.Count; i ++) {
            var node = nodes[i];
            Vector3 pt1, pt2;

            // The 0.1 radius is half of JUNCTION_THRESHOLD, which is the radius of the cutter
            // spheres.
            if(Utils.CircleIsectLine(out pt1, out pt2, node.position, 0.1f, from, endDir) > 0) {
                Debug.Log("Hit Junction: " + node.position);
            }
        }

        return junctions;
    }

    /// <summary>
    /// Merges each pair of collinear edges that meet at a two-edge node into one edge, then
    /// rebuilds all junctions.
    /// </summary>
    void ResolveDegenerateJunction() {

        // Merge Degenerate Edge
        for(int i = nodes.Count - 1; i >= 0; i --) {
            NodeLineJunction junction = nodes[i];

            if(junction.edges.Count == 2 && junction.IsCollinear()) {
                
                string debugPos = "";
                foreach(EdgeXZLine j in junction.edges) {
                    debugPos += "-" + j.name;
                }
                Debug.Log(string.Format("Degenerate Junction: {0}", debugPos));
                
                EdgeXZLine mergedLine = EdgeXZLine.MergeLine(junction.edges[0], junction.edges[1]);

                // Remove Two Edge From Edges!
                edges.Remove(junction.edges[0]);
                edges.Remove(junction.edges[1]);
                
                edges.Add(mergedLine);

                // Other nodes are pointed at the merged edge, so later iterations of this pass,
                // which may merge again, see the merged edge rather than the removed ones.
                foreach(NodeLineJunction other in nodes) {
                    for(int k = 0; other != junction && k < other.edges.Count; k ++) {
                        if(other.edges[k] == junction.edges[0] || other.edges[k] == junction.edges[1]) {
                            other.edges[k] = mergedLine;
                        }
                    }
                }

                nodes.RemoveAt(i);
            }
        }

        // The node data patched above is discarded and rebuilt from the updated edge list.
        GenerateJunctionData();
    }

    /// <summary>
    /// Returns the midpoint of a and b when Utils.AlmostEqual treats them as the same point, and
    /// null otherwise, with isClose set to match.
    /// </summary>
    static Vector3? GetJunctionPoint(Vector3 a, Vector3 b, out bool isClose) {
        isClose = Utils.AlmostEqual(a, b);
        if(isClose == false) {
            return null;
        }

        return Vector3.Lerp(a, b, 0.5f);
    }

    /// <summary>
    /// Only appends the edge; junctions are not updated until GenerateGraphData runs.
    /// </summary>
    void CreateEdge(Vector3 start, Vector3 end, string name) {
        EdgeXZLine e1 = EdgeXZLine.Create(start, end, name);
        edges.Add(e1);
    }

    // Update is called once per frame
    void Update() {
        // Moving either sphere, for example in the editor, moves the cutter on the next frame.
        Vector3 pt1 = start.position;
        Vector3 pt2 = end.position;
		edgeCutter.startPt = pt1;
        edgeCutter.endPt = pt2;
    }

}
