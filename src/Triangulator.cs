using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ear-clipping triangulator over 2D points. Untriangulate rebuilds outlines from triangles.
/// </summary>
public class Triangulator
{
    private List<Vector2> mPoints = new List<Vector2>();

    public int[] mMapNewToOld;
    const float defaultEps = 0.001f;

    float eps = defaultEps;     // don't allow points to come within this close to each other

    /// <summary>
    /// pts is replaced with the list left by FixDegeneracies. Indices returned by Triangulate refer
    /// to that array, not the input.
    /// </summary>
    public Triangulator(ref Vector2[] pts, float customEps = defaultEps)
    {
        eps = customEps;

        mPoints = new List<Vector2>(pts);

        List<Vector3> pts3D = null;
        mMapNewToOld = Utils.FixDegeneracies(ref mPoints, ref pts3D, eps);

        pts = mPoints.ToArray();
    }

    /// <summary>
    /// A null pts3D stays null.
    /// </summary>
    public Triangulator(ref Vector2[] pts, ref Vector3[] pts3D, float customEps = defaultEps)
    {
        eps = customEps;

        mPoints = new List<Vector2>(pts);
        List<Vector3> vec3D = null;
        if (pts3D != null)
            vec3D = new List<Vector3>(pts3D); 
        
        mMapNewToOld = Utils.FixDegeneracies(ref mPoints, ref vec3D, eps);

        pts = mPoints.ToArray();
        if (vec3D != null)
            pts3D = vec3D.ToArray();
    }

    public int[] Triangulate()
    {
        if ( CameraController.self.triangulationLoggingEnabled )
            Utils.LogPolygon(mPoints.ToArray(), "Triangulate", "f4");

        List<int> indices = new List<int>();

        int n = mPoints.Count;
        // Fewer than 3 points yield an empty array.
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // A positive area means counterclockwise order. Any other order, including zero area, is
        // reversed, so V is counterclockwise for Snip's corner test.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++) V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++) V[v] = (n - 1) - v;
        }

        int nv = n;
        // If 2*nv candidates in a row fail to clip, the loop stops and returns only the triangles
        // found so far.
        int count = 2 * nv;
        int numTris = 0;
        for (int v = nv - 1; nv > 2;)
        {
            if (count-- <= 0)
                break;

            // u, v and w are consecutive in V with wraparound. For example, nv = 5 and v = 4 give
            // u = 4, v = 0, w = 1.
            int u = v;
            if (u >= nv) u = 0;
            v = u + 1;
            if (v >= nv)
                v = 0;

            int w = v + 1;
            if (w >= nv)
                w = 0;

            if (Snip(u, v, w, nv, V))
            {
                int a = V[u];
                int b = V[v];
                int c = V[w];
                indices.Add(a);
                indices.Add(b);
                indices.Add(c);
                numTris++;
                // Removes the clipped ear tip V[v] by shifting later entries down. Each success
                // resets the failure budget.
                int s = v;
                for (int t = v + 1; t < nv; t++)
                {
                    V[s] = V[t];
                    s++;
                }
                nv--;
                count = 2 * nv;
            }
        }

        if ( CameraController.self.triangulationLoggingEnabled )
        {
            Utils.Log(" " + indices.Count / 3 + " Triangles:");
            for (n = 0; n < indices.Count; n += 3)
                Utils.Log(" " + n + ": " + indices[n] + ", " + indices[n + 1] + ", " + indices[n + 2]);
        }

        return indices.ToArray();
    }

    /// <summary>
    /// Shoelace formula. The square (0,0),(1,0),(1,1),(0,1) gives 1, a positive value for
    /// counterclockwise order.
    /// </summary>
    private float Area()
    {
        int n = mPoints.Count;
        float A = 0.0f;
        int p = (n - 1);
        for (int q = 0; q < n; q++)
        {
            Vector2 pval = mPoints[p];
            Vector2 qval = mPoints[q];
            A += pval.x * qval.y - qval.x * pval.y;
            p = q;
        }
        return (A * 0.5f);
    }

    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = mPoints[V[u]];
        Vector2 B = mPoints[V[v]];
        Vector2 C = mPoints[V[w]];

        if ( Utils.AlmostColinear( A, B, C, eps ) )
            return false;

        // Rejects clockwise (reflex) corners. The cross product must be positive for an ear.
        if (((B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x)) < Mathf.Epsilon)
            return false;

        // An ear is valid only if no other remaining vertex falls inside it. The following vertex
        // is passed so points lying on an edge can be judged.
        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector2 P = mPoints[V[p]];
            if (InsideTriangle(A, B, C, P, mPoints[V[Utils.IncMod(p, n)]]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Divides by the Manhattan length rather than the true length, avoiding a square root. A zero
    /// vector gives NaN components.
    /// </summary>
    Vector2 RoughlyNormalise(Vector2 vec)
    {
        return vec / ( Mathf.Abs(vec.x) + Mathf.Abs(vec.y) );
    }

    /// <summary>
    /// Each test measures P against one edge. A value below -eps places P outside the triangle.
    /// </summary>
    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P, Vector2 P2)
    {
        Vector2 AtoC = RoughlyNormalise(Utils.CounterClock90(A - C));
        if (Vector2.Dot(P - C, AtoC) < -eps)
            return false;

        Vector2 BtoA = RoughlyNormalise(Utils.CounterClock90(B - A));
        float AtoPdotN = Vector2.Dot(P - A, BtoA);
        if (AtoPdotN < -eps)
            return false;

        Vector2 CtoB = RoughlyNormalise(Utils.CounterClock90(C - B));
        float BtoPdotN = Vector2.Dot(P - B, CtoB);
        if (BtoPdotN < -eps)
            return false;

        // Clearly inside edges AB and BC.
        if ( AtoPdotN > eps && BtoPdotN > eps )
            return true;

        // If P lies on AB and its following vertex P2 also stays on or outside AB, the polygon
        // only touches that edge. The ear is then not blocked.
        if (AtoPdotN <= eps && Vector2.Dot(P2 - A, BtoA) <= eps)
            return false;

        if (BtoPdotN <= eps && Vector2.Dot(P2 - B, CtoB) <= eps)
            return false;

        return true;
    }

    //============================================================
    // Untriangulate
    //============================================================

    public class Edge
    {
        /// <summary>
        /// end comes from next, so next must be linked before end is read.
        /// </summary>
        public Vector3 start;       // start of edge. connection to another mesh will snap their edges together
        public Vector3 end { get { return next.start; } }
        public Edge otherWay;       // connected in the other direction, not shared
        public Edge next;           // next edge in this polygon
        public Edge prev;           // previous edge in this polygon (used when creating the next of the chain)
        public bool done;

        public string desc(List<Edge> edges)
        {
            return edges.IndexOf(this) + " " + start.ToString("f3") + "-" + end.ToString("f3");
        }
    }

    // Take a bunch of connected shapes (in the form of triangles), and find the original shapes

    // It creates a chain of edges for each shape (where adjacent triangles share edges), then searches
    // for the mirror edge in the other direction to join the end of each edge with another chain, until
    // they meet back at the beginning.

    // Usually the polygons are simple loops, but to coare with more complex polygons with holes, each 
    // polygon is a list of a list of vertices. The first list is the outside of the polygon, any additional
    // lists are loops that are cut out of the polygon.

    // We can assume that the orientation of the polygon doesn't matter. Triangulator always generates
    // the same orientation anyway.

    public static List<List<Vector3>> Untriangulate(List<List<Vector3>> polygons)
    {
        List<Edge> edges = new List<Edge>();

        for (int p = 0; p < polygons.Count; p++)
        {
            List<Vector3> fullMesh = polygons[p];

            int realEdgeStart = edges.Count;
            Edge firstEdge = null;
            Edge prevEdge = null;

            // Collect all the vertices into connected edges
            // If edges go in each direction, we will connect them later 

            for( int i = 0 ; i < fullMesh.Count ; i++ )
            {
                // Consecutive points closer than defaultEps produce no edge.
                int j = Utils.IncMod(i, fullMesh.Count);
                if (!Utils.AlmostEqual(fullMesh[i], fullMesh[j], defaultEps))
                {
                    Edge e = new Edge() { start = fullMesh[i], done = false, otherWay = null, prev = prevEdge, next = null };
                    if (firstEdge == null)
                        firstEdge = e;
                    else
                        prevEdge.next = e;
                    edges.Add(e);
                    prevEdge = e;
                }
            }

            // If this vertex chain went all the way around the mesh, check the loops in the other direction

            if (firstEdge != null)
            {
                // Loops of fewer than 3 edges are dropped entirely.
                if (edges.Count - realEdgeStart < 3)
                {
                    // Polygons with less 3 edges produce unnecessary noise - ignore them
                    for (int i = edges.Count - 1; i >= realEdgeStart; i--)
                        edges.RemoveAt(i);
                }
                else
                { 
                    // connect substitute last to real first
                    prevEdge.next = firstEdge;
                    firstEdge.prev = prevEdge;

                    Edge tempCurEdge = firstEdge;
                    do
                    {
                        // check this connection against all the other edges

                        for (int i = 0; i < edges.Count; i++)
                        {
                            Edge oppositeEdge = edges[i];
                            // Pairs this edge with an unpaired edge running the opposite way
                            // between the same points. Only edges not yet paired are taken, so
                            // each edge receives at most one partner.
                            if (Utils.AlmostEqual(oppositeEdge.start, tempCurEdge.end, defaultEps) &&
                                Utils.AlmostEqual(oppositeEdge.end, tempCurEdge.start, defaultEps) &&
                                    oppositeEdge.otherWay == null)
                            {
                                tempCurEdge.otherWay = oppositeEdge;
                                oppositeEdge.otherWay = tempCurEdge;
                                break;
                            }
                        }
                        tempCurEdge = tempCurEdge.next;
                    }
                    while (tempCurEdge != firstEdge);
                }
            }
        }

        // Now find all the shapes in the edges and output a loop of each shape

        List<List<Vector3>> untriangulatedPolygons = new List<List<Vector3>>();
        for (int i = 0; i < edges.Count; i++)
        {
            Edge edge = edges[i];
            // Each walk starts from an unpaired edge, which lies on an outline rather than between
            // two triangles.
            if ( !edge.done && edge.otherWay == null )
            {
                // Create a polygon from first edge - that never has any connection

                List<Vector3> poly = new List<Vector3>();
                Edge first = edge;

                do
                {
                    // Reaching a done edge means the walk did not close. The partial loop is
                    // cleared, so the size check below drops it.
                    if (edge.done)
                    {
                        Utils.LogError("Untriangulate: edge already done");
                        poly.Clear();
                        break;
                    }

                    poly.Add(edge.start);
                    edge.done = true;

                    // Usually, there is no otherWay, and we carry on around the triangle
                    // where the two triangles join, carry on going around that triangle
                    
                    // During that other triangle, we may come across another connection, so today it finds
                    // the correct loop inside each other

                    var origEdge = edge;
                    // Moves to the next edge. If that edge is shared, the walk crosses to its
                    // partner and continues, until it finds an unpaired edge or returns to
                    // origEdge.
                    do
                    {
                        edge = edge.next;
                        if (edge.otherWay == null)
                            break;
                        edge = edge.otherWay;
                    }
                    while (edge != origEdge);
                }
                while (edge != first);      // until we get back to the first edge of this polygon where we started

                if ( poly.Count >= 3 )      // if the polygon only had 2 points, it can't be a valid exterior walll or hole
                    untriangulatedPolygons.Add(poly);
            }
        }

        return untriangulatedPolygons;
    }
}
