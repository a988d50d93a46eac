public static partial class Utils {
    /// <summary>
    /// Reset to zero by InsertHoles before each batch of holes is inserted.
    /// </summary>
    public static int debugHoleIndex = 0;    // index of the hole being inserted, for debugging
    // Summary:
    //     Hole has to be clockwise if polygon points are counter-clockwise and vice versa
    public static bool InsertHole(System.Collections.Generic.List<System.Collections.Generic.LinkedList<PolygonPt>> polygons, PolygonPt[] hole, bool twoSided = true, bool useHoleY = false, float eps = 0.001f) {
        // With no polygons there is no reference plane, so nothing is changed and false is
        // returned. The first polygon defines the plane used for every polygon and for the hole.
        if (polygons.Count < 1) {
            return false;
        }
        UnityEngine.Vector3 pt = UnityEngine.Vector3.zero;
        // The first polygon's directed-area vector is used as the plane normal, and its dominant
        // component picks the axis that is treated as "up" while the hole is inserted.
        UnityEngine.Vector3 normal = GetDirectedArea(polygons[0]);
        int majorAxis = GetMajorAxis(normal);
        // axisU and axisV are derived from majorAxis. They become the x and z of the remapped
        // points, while majorAxis becomes y, as the loop below shows.
        int axisU = DecMod3(majorAxis);
        int axisV = DecMod3(axisU);
        float sign = 1f;
        // Negating the major coordinate is a mirror, and so is swapping U and V. Doing both keeps
        // the handedness of the remapped frame, so the winding of the polygons is preserved when
        // the normal points the negative way.
        if (normal[majorAxis] < 0f) {
            sign = -1f;
            Swap(ref axisU, ref axisV);
        }
        normal.Normalize();
        // The plane is built from the first polygon's first point in original coordinates. It must
        // be computed before the loop below overwrites every point with its remapped version.
        UnityEngine.Vector4 plane = new UnityEngine.Vector4(normal.x, normal.y, normal.z, -UnityEngine.Vector3.Dot(polygons[0].First.Value.pt, normal));
        System.Collections.Generic.LinkedListNode<PolygonPt> node;
        for (int p = 0; p < polygons.Count; p++) {
            // Points are rewritten in place into the (U, major*sign, V) frame. The loop after
            // InsertHoleXZ maps them back, so the two loops must stay exact inverses of each
            // other.
            for (node = polygons[p].First; node != null; node = node.Next) {
                pt = node.Value.pt;
                node.Value.pt = new UnityEngine.Vector3(pt[axisU], pt[majorAxis] * sign, pt[axisV]);
            }
        }
        for (int h = 0; h < hole.Length; h++) {
            if (!useHoleY) {
                // Unless useHoleY is set, each hole point keeps its U and V coordinates, and its
                // major coordinate is recomputed by FindPtInPlane so that the hole lies in the
                // first polygon's plane.
                hole[h].pt = FindPtInPlane(axisU, axisV, majorAxis, hole[h][axisU], hole[h][axisV], plane);
            }
            // The hole is remapped with the same swizzle and sign as the polygons, so InsertHoleXZ
            // sees both in one frame.
            hole[h].pt = new UnityEngine.Vector3(hole[h][axisU], hole[h][majorAxis] * sign, hole[h][axisV]);
        }
        // InsertHoleXZ works in the remapped frame, where y is the normal axis and x/z span the
        // plane.
        bool inserted = InsertHoleXZ(polygons, hole, twoSided, eps);
        // This is the inverse mapping: x goes back to axisU, y*sign to majorAxis, and z to axisV.
        // Any nodes that InsertHoleXZ added to the polygons are converted back too. The pt
        // variable is fully overwritten for each node.
        for (int p = 0; p < polygons.Count; p++) {
            for (node = polygons[p].First; node != null; node = node.Next) {
                pt[axisU] = node.Value.x;
                pt[majorAxis] = node.Value.y * sign;
                pt[axisV] = node.Value.z;
                node.Value.pt = pt;
            }
        }
        return inserted;
    }
    public static bool InsertHoles(System.Collections.Generic.List<System.Collections.Generic.LinkedList<PolygonPt>> polygons, System.Collections.Generic.List<UnityEngine.Vector3[]> holes, bool twoSided, bool useHoleY = false, float eps = 0.001f) {
        // Holes are inserted one after another, so each later hole is cut into the polygons as
        // already modified by the earlier ones.
        debugHoleIndex = 0;
        bool anyInserted = false;
        for (int i = 0; i < holes.Count; i++) {
            // Each Vector3 hole is converted to PolygonPt form. The result is true as soon as any
            // one hole was inserted, and failures of other holes are not reported.
            if (InsertHole(polygons, ToPolygonPtArray(holes[i], null), twoSided, useHoleY, eps)) {
                anyInserted = true;
            }
        }
        return anyInserted;
    }
    public static void AddTriangleStrip(System.Collections.Generic.List<int> triangles, int firstVert, int numVerts, bool reverse = false) {
        // Each step of two vertices emits two triangles: (v-2, v-1, v) and (v, v-1, v+1), or (v-2,
        // v, v-1) and (v, v+1, v-1) when reversed. Example with firstVert 0 and numVerts 4: the
        // loop runs once with v = 2, giving 0,1,2 and 2,1,3.
        for (int i = 2; i < numVerts; i += 2) {
            int v = firstVert + i;
            triangles.Add(v - 2);
            // The reverse flag only moves v-1 from second to third place in each triangle, which
            // flips the winding without changing which vertices are used.
            if (!reverse) {
                triangles.Add(v - 1);
            }
            triangles.Add(v);
            if (reverse) {
                triangles.Add(v - 1);
            }
            triangles.Add(v);
            if (!reverse) {
                triangles.Add(v - 1);
            }
            triangles.Add(v + 1);
            if (reverse) {
                triangles.Add(v - 1);
            }
        }
    }
    /// <summary>
    /// The returned array holds every triangle followed by a copy with its second and third index
    /// swapped. For example, [0,1,2] becomes [0,1,2,0,2,1]. The input array is only read.
    /// </summary>
    public static int[] AddReversedTriangles(ref int[] tris) {
        int[] result = new int[tris.Length * 2];
        // The limit of tris.Length - 2 keeps i+2 in range. Output triangle i starts at 2*i because
        // each input triangle takes six output slots.
        for (int limit = tris.Length - 2, i = 0; i < limit; i += 3) {
            int j = i * 2;
            result[j] = tris[i];
            result[j + 1] = tris[i + 1];
            result[j + 2] = tris[i + 2];
            result[j + 3] = tris[i];
            result[j + 4] = tris[i + 2];
            result[j + 5] = tris[i + 1];
        }
        return result;
    }
    /// <summary>
    /// The caller must size both arrays: poly.Length vertices and 3*(poly.Length-2) indices per
    /// side, twice that when twoSided. Both indices are advanced past what was written.
    /// </summary>
    public static void AddConvexPolygon(UnityEngine.Vector3[] vertices, int[] triangles, ref int vertIdx, ref int triIdx, UnityEngine.Vector3[] poly, bool reversed = false, bool twoSided = false) {
        // poly[0] is always the fan's hub. When reversed, the remaining points follow in backward
        // order, so a quad a,b,c,d is written as a,d,c,b.
        vertices[vertIdx] = poly[0];
        int i;
        if (reversed) {
            for (i = 1; i < poly.Length; i++) {
                vertices[vertIdx + i] = poly[poly.Length - i];
            }
        } else {
            for (i = 1; i < poly.Length; i++) {
                vertices[vertIdx + i] = poly[i];
            }
        }
        // This is a fan triangulation around the first written vertex. It is only valid for convex
        // polygons. For example, 5 points give triangles (0,1,2), (0,2,3) and (0,3,4), offset by
        // vertIdx.
        for (i = 2; i < poly.Length; i++) {
            triangles[triIdx++] = vertIdx;
            triangles[triIdx++] = vertIdx + i - 1;
            triangles[triIdx++] = vertIdx + i;
        }
        // After the fan loop, i equals poly.Length whenever the polygon has at least two points,
        // so vertIdx moves to the first free slot.
        vertIdx = vertIdx + i;
        if (twoSided) {
            // The back face is a second, separate set of vertices with reversed order. The
            // recursive call passes twoSided = false so it stops after one extra copy.
            AddConvexPolygon(vertices, triangles, ref vertIdx, ref triIdx, poly, !reversed, false);
        }
    }
    /// <summary>
    /// This version appends to lists. The fan starts at the current vertices.Count, so the triangle
    /// indices stay valid when several polygons are added to the same lists.
    /// </summary>
    public static void AddConvexPolygon(System.Collections.Generic.List<UnityEngine.Vector3> vertices, System.Collections.Generic.List<UnityEngine.Vector3> normals, System.Collections.Generic.List<UnityEngine.Vector2> uvs, System.Collections.Generic.List<int> triangles, UnityEngine.Vector3[] poly, UnityEngine.Vector3 polyNorm, UnityEngine.Vector3[] polyNorms, UnityEngine.Vector2[] polyUVs = null, bool reversed = false, bool twoSided = false) {
        int firstVert = vertices.Count;
        int i;
        for (i = 0; i < poly.Length; i++) {
            // src maps each output slot to a source point. It is i when not reversed, and
            // poly.Length - i otherwise, so with 4 points the order is 0,3,2,1. Normals and UVs
            // use the same src so they stay attached to their point.
            int src = reversed && i > 0 ? poly.Length - i : i;
            vertices.Add(poly[src]);
            // A null normals or uvs list skips that channel. When uvs is given, polyUVs must be
            // given too. Per-vertex polyNorms override the single polyNorm.
            if (normals != null) {
                if (polyNorms == null) {
                    normals.Add(polyNorm);
                } else {
                    normals.Add(polyNorms[src]);
                }
            }
            if (uvs != null) {
                uvs.Add(polyUVs[src]);
            }
        }
        for (i = 2; i < poly.Length; i++) {
            triangles.Add(firstVert);
            triangles.Add(firstVert + i - 1);
            triangles.Add(firstVert + i);
        }
        if (twoSided) {
            // The back copy reuses the same normals and UVs unchanged. Only the vertex order, and
            // therefore the winding, is flipped.
            AddConvexPolygon(vertices, normals, uvs, triangles, poly, polyNorm, polyNorms, polyUVs, !reversed, false);
        }
    }
    public static void AddConvexPolygon(System.Collections.Generic.List<UnityEngine.Vector3> vertices, System.Collections.Generic.List<UnityEngine.Vector3> normals, System.Collections.Generic.List<UnityEngine.Vector2> uvs, System.Collections.Generic.List<int> triangles, UnityEngine.Vector3[] poly, UnityEngine.Vector3 polyNorm = default, UnityEngine.Vector2[] polyUVs = null, bool reversed = false, bool twoSided = false) {
        // The typed null selects the overload above with no per-vertex normals, so every vertex
        // gets polyNorm.
        AddConvexPolygon(vertices, normals, uvs, triangles, poly, polyNorm, (UnityEngine.Vector3[])null, polyUVs, reversed, twoSided);
    }
    public static void AddConvexPolygonTwoSided(UnityEngine.Vector3[] vertices, int[] triangles, ref int vertIdx, ref int triIdx, UnityEngine.Vector3[] poly) {
        AddConvexPolygon(vertices, triangles, ref vertIdx, ref triIdx, poly, false, true);
    }
    public static void AddPolygon(System.Collections.Generic.List<UnityEngine.Vector3> vertices, System.Collections.Generic.List<UnityEngine.Vector3> normals, System.Collections.Generic.List<UnityEngine.Vector2> uvs, System.Collections.Generic.List<int> triangles, UnityEngine.Vector3[] poly, UnityEngine.Vector3 polyNorm = default, UnityEngine.Vector2[] polyUVs = null, bool reversed = false, bool twoSided = false) {
        int firstVert = vertices.Count;
        // Triangulate takes poly and polyUVs by ref and may replace them. The loops below
        // therefore read the returned arrays, and the indices in tris refer to them.
        int[] tris = Triangulate(ref poly, ref polyUVs, mmEps);
        int i;
        // Unlike AddConvexPolygon, both sides share one set of vertices. twoSided only adds a
        // second triangle with swapped winding.
        for (i = 0; i < poly.Length; i++) {
            vertices.Add(poly[i]);
            if (normals != null) {
                normals.Add(polyNorm);
            }
            if (uvs != null) {
                uvs.Add(polyUVs[i]);
            }
        }
        for (i = 0; i < tris.Length; i += 3) {
            // The non-short-circuit | evaluates both flags. Front-facing triangles are added
            // unless reversed, back-facing ones when reversed, and both when twoSided.
            if (!reversed | twoSided) {
                triangles.Add(tris[i] + firstVert);
                triangles.Add(tris[i + 1] + firstVert);
                triangles.Add(tris[i + 2] + firstVert);
            }
            if (reversed | twoSided) {
                triangles.Add(tris[i] + firstVert);
                triangles.Add(tris[i + 2] + firstVert);
                triangles.Add(tris[i + 1] + firstVert);
            }
        }
    }
    /// <summary>
    /// Each vertex gets a planar-projected UV. When a vertex is shared by several triangles, the
    /// projection of the largest such triangle wins. Passing zero for xAxis or yAxis selects axes
    /// per triangle from its facing.
    /// </summary>
    public static void AddUVCoords(UnityEngine.Mesh mesh, UnityEngine.GameObject obj = null, UnityEngine.Vector3 xAxis = default, UnityEngine.Vector3 yAxis = default, float eps = 0.001f) {
        UnityEngine.Vector2[] uv = new UnityEngine.Vector2[mesh.vertices.Length];
        float[] bestArea = new float[mesh.vertices.Length];
        UnityEngine.Vector3[] triPts = new UnityEngine.Vector3[3];
        UnityEngine.Vector3 givenX = xAxis;
        UnityEngine.Vector3 givenY = yAxis;
        UnityEngine.Vector3 cross;
        float area;
        int[] triIdx = new int[3];
        int t;
        int k;
        // Starting at -1 means the first usable triangle always claims a vertex, even if its area
        // is zero. Vertices that appear only in skipped triangles keep UV (0,0).
        for (k = 0; k < mesh.vertices.Length; k++) {
            bestArea[k] = -1f;
        }
        for (t = 0; t < mesh.triangles.Length; t += 3) {
            for (k = 0; k < 3; k++) {
                triIdx[k] = mesh.triangles[t + k];
                triPts[k] = mesh.vertices[triIdx[k]];
                // With obj given, points are taken to world space, so UVs follow world positions
                // and scale rather than mesh-local ones.
                if (obj != null) {
                    triPts[k] = obj.transform.TransformPoint(triPts[k]);
                }
            }
            // Nearly colinear triangles have no reliable facing, so they neither choose axes nor
            // assign UVs.
            if (!AlmostColinear(triPts[0], triPts[1], triPts[2], eps)) {
                cross = Cross(triPts[0], triPts[1], triPts[2]);
                // The squared length of the cross product is only compared against other values of
                // the same kind, so squaring keeps the order of areas.
                area = cross.sqrMagnitude;
                if (givenX == UnityEngine.Vector3.zero || givenY == UnityEngine.Vector3.zero) {
                    int majorAxis = GetMajorAxis(cross);
                    int uAxis = IncMod3(majorAxis);
                    int vAxis = IncMod3(uAxis);
                    // For triangles not facing mostly along y, v is always the world y axis and u
                    // is the other horizontal axis. For example, majorAxis 0 (facing x) projects
                    // onto z and y, and majorAxis 2 (facing z) projects onto x and y.
                    if (majorAxis != 1) {
                        uAxis = 2 - majorAxis;
                        vAxis = 1;
                    }
                    xAxis = UnityEngine.Vector3.zero;
                    yAxis = UnityEngine.Vector3.zero;
                    xAxis[uAxis] = 1f;
                    yAxis[vAxis] = 1f;
                }
                for (k = 0; k < 3; k++) {
                    // A strictly larger area is required, so among equal areas the triangle met
                    // first keeps the vertex.
                    if (area > bestArea[triIdx[k]]) {
                        // The UV is the dot product of the point with the chosen axes. Given axes
                        // are used as passed, so their lengths scale the UVs.
                        uv[triIdx[k]].Set(UnityEngine.Vector3.Dot(triPts[k], xAxis), UnityEngine.Vector3.Dot(triPts[k], yAxis));
                        bestArea[triIdx[k]] = area;
                    }
                }
            }
        }
        mesh.uv = uv;
    }
    public static UnityEngine.Mesh CreatePolygon(UnityEngine.Vector3[] poly, bool createUVs = false, UnityEngine.GameObject obj = null, UnityEngine.Mesh mesh = null) {
        // A supplied mesh is cleared and reused instead of allocating a new one.
        if (mesh == null) {
            mesh = new UnityEngine.Mesh();
        } else {
            mesh.Clear();
        }
        // Triangulate may replace poly through ref, so the vertices are assigned from poly after
        // the call. Vertices are set before triangles because Unity checks triangle indices
        // against the current vertex count when triangles are assigned.
        int[] tris = Triangulate(ref poly, mmEps);
        mesh.vertices = poly;
        mesh.triangles = tris;
        if (createUVs) {
            AddUVCoords(mesh, obj, default(UnityEngine.Vector3), default(UnityEngine.Vector3), mmEps);
        }
        return mesh;
    }
    public static UnityEngine.Mesh CreatePolygons(System.Collections.Generic.List<System.Collections.Generic.LinkedList<UnityEngine.Vector3>> polygons, bool createUVs = false, UnityEngine.GameObject obj = null, UnityEngine.Mesh mesh = null, bool reverseVertexOrder = false, bool isUneven = false, float edgeDepth = 0f) {
        // An empty list returns null before any supplied mesh is touched. This differs from the
        // PolygonPt version below, which returns an empty mesh.
        if (polygons.Count == 0) {
            return null;
        }
        if (mesh == null) {
            mesh = new UnityEngine.Mesh();
        } else {
            mesh.Clear();
        }
        System.Collections.Generic.LinkedListNode<UnityEngine.Vector3> node;
        System.Collections.Generic.List<UnityEngine.Vector3> verts = new System.Collections.Generic.List<UnityEngine.Vector3>();
        System.Collections.Generic.List<int> tris = new System.Collections.Generic.List<int>();
        int i, k, firstVert;
        foreach (System.Collections.Generic.LinkedList<UnityEngine.Vector3> polygon in polygons) {
            firstVert = verts.Count;
            UnityEngine.Vector3[] pts = new UnityEngine.Vector3[polygon.Count];
            i = 0;
            node = polygon.First;
            while (node != null) {
                pts[i] = node.Value;
                node = node.Next;
                i++;
            }
            // Reversing before triangulation flips the winding of the caps and also the direction
            // in which the edge walls are walked.
            if (reverseVertexOrder) {
                System.Array.Reverse(pts);
            }
            int[] polyTris = Triangulate(ref pts, mmEps);
            // isUneven gives every triangle corner its own vertex, so no two triangles share one.
            // For example, triangle (0,2,3) adds copies of pts[0], pts[2] and pts[3] at firstVert,
            // firstVert+1 and firstVert+2.
            if (isUneven) {
                for (i = 0; i < polyTris.Length; i++) {
                    verts.Add(pts[polyTris[i]]);
                    tris.Add(firstVert + i);
                }
            } else {
                for (i = 0; i < pts.Length; i++) {
                    verts.Add(pts[i]);
                }
                for (i = 0; i < polyTris.Length; i++) {
                    tris.Add(polyTris[i] + firstVert);
                }
            }
            // Each edge from pts[i] to the next point, wrapping at the end, gets a vertical quad
            // of height edgeDepth along world y. Each quad has its own four vertices.
            if (edgeDepth != 0f) {
                for (i = 0; i < pts.Length; i++) {
                    firstVert = verts.Count;
                    UnityEngine.Vector3[] quad = new UnityEngine.Vector3[4];
                    quad[0] = pts[i];
                    quad[1] = quad[0];
                    quad[2] = pts[IncMod(i, pts.Length)];
                    quad[3] = quad[2];
                    quad[1].y += edgeDepth;
                    quad[2].y += edgeDepth;
                    // The quad's order 0,1,2,3 goes from bottom to raised to raised to bottom. It
                    // is reversed when reverseVertexOrder equals (edgeDepth < 0), so the wall
                    // turns the same way as the cap's winding and the sign of the depth.
                    if (reverseVertexOrder == (edgeDepth < 0f)) {
                        System.Array.Reverse(quad);
                    }
                    for (k = 0; k < 4; k++) {
                        verts.Add(quad[k]);
                    }
                    // Two triangles (0,1,2) and (0,2,3) cover the quad, relative to this quad's
                    // firstVert.
                    tris.Add(firstVert);
                    tris.Add(1 + firstVert);
                    tris.Add(2 + firstVert);
                    tris.Add(firstVert);
                    tris.Add(2 + firstVert);
                    tris.Add(3 + firstVert);
                }
            }
        }
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        if (createUVs) {
            AddUVCoords(mesh, obj, default(UnityEngine.Vector3), default(UnityEngine.Vector3), mmEps);
        }
        return mesh;
    }
    public static UnityEngine.Mesh CreatePolygons(this System.Collections.Generic.List<System.Collections.Generic.LinkedList<PolygonPt>> polygons, bool createUVs = false, UnityEngine.GameObject obj = null, UnityEngine.Mesh mesh = null, bool reverseVertexOrder = false, bool isUneven = false, float edgeDepth = 0f, bool useValuesAsMaxYForThickEdges = false) {
        if (mesh == null) {
            mesh = new UnityEngine.Mesh();
        } else {
            mesh.Clear();
        }
        // Unlike the Vector3 version, an empty list still yields the cleared or new mesh rather
        // than null.
        if (polygons.Count == 0) {
            return mesh;
        }
        System.Collections.Generic.LinkedListNode<PolygonPt> node, other;
        System.Collections.Generic.List<UnityEngine.Vector3> verts = new System.Collections.Generic.List<UnityEngine.Vector3>();
        System.Collections.Generic.List<int> tris = new System.Collections.Generic.List<int>();
        int i, k, firstVert;
        foreach (System.Collections.Generic.LinkedList<PolygonPt> polygon in polygons) {
            firstVert = verts.Count;
            UnityEngine.Vector3[] pts = new UnityEngine.Vector3[polygon.Count];
            i = 0;
            node = polygon.First;
            while (node != null) {
                pts[i] = node.Value.pt;
                node = node.Next;
                i++;
            }
            if (reverseVertexOrder) {
                System.Array.Reverse(pts);
            }
            int[] polyTris = Triangulate(ref pts, mmEps);
            if (isUneven) {
                for (i = 0; i < polyTris.Length; i++) {
                    verts.Add(pts[polyTris[i]]);
                    tris.Add(firstVert + i);
                }
            } else {
                for (i = 0; i < pts.Length; i++) {
                    verts.Add(pts[i]);
                }
                for (i = 0; i < polyTris.Length; i++) {
                    tris.Add(polyTris[i] + firstVert);
                }
            }
            // Walls are built here only for edges marked isOrigEdge. Their height comes either
            // from edgeDepth or, with useValuesAsMaxYForThickEdges, from values[0] of each
            // endpoint, used as an absolute top y.
            if (useValuesAsMaxYForThickEdges || edgeDepth != 0f) {
                UnityEngine.Vector3[] quad = new UnityEngine.Vector3[4];
                for (node = polygon.First; node != null; node = node.Next) {
                    // An edge belongs to the node at its start in the original order. When walking
                    // reversed, the edge from node to its previous node is therefore decided by
                    // the previous node's flag.
                    if (reverseVertexOrder) {
                        other = GetPrevCyclic(node, polygon);
                        if (!other.Value.isOrigEdge) {
                            continue;
                        }
                    } else {
                        if (!node.Value.isOrigEdge) {
                            continue;
                        }
                        other = GetNextCyclic(node, polygon);
                    }
                    // && binds tighter than ||. Without the values mode every original edge gets a
                    // wall; with it, both endpoints must carry at least one value or the edge is
                    // skipped.
                    if (!useValuesAsMaxYForThickEdges || node.Value.values != null && node.Value.values.Length >= 1 && other.Value.values != null && other.Value.values.Length >= 1) {
                        firstVert = verts.Count;
                        quad[0] = node.Value.pt;
                        quad[1] = quad[0];
                        quad[2] = other.Value.pt;
                        quad[3] = quad[2];
                        // In values mode the wall top is the absolute y from values[0], not an
                        // offset from the point, and edgeDepth is ignored for the height.
                        if (useValuesAsMaxYForThickEdges) {
                            quad[1].y = node.Value.values[0];
                            quad[2].y = other.Value.values[0];
                        } else {
                            quad[1].y += edgeDepth;
                            quad[2].y += edgeDepth;
                        }
                        // The same facing rule as the Vector3 version applies. Note that in values
                        // mode edgeDepth is usually 0, so the test reduces to reverseVertexOrder
                        // == false.
                        if (reverseVertexOrder == (edgeDepth < 0f)) {
                            System.Array.Reverse(quad);
                        }
                        for (k = 0; k < 4; k++) {
                            verts.Add(quad[k]);
                        }
                        tris.Add(firstVert);
                        tris.Add(1 + firstVert);
                        tris.Add(2 + firstVert);
                        tris.Add(firstVert);
                        tris.Add(2 + firstVert);
                        tris.Add(3 + firstVert);
                    }
                }
            }
        }
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        if (createUVs) {
            AddUVCoords(mesh, obj, default(UnityEngine.Vector3), default(UnityEngine.Vector3), mmEps);
        }
        return mesh;
    }
    // Summary:
    //     Copies the original mesh with reversed face winding order into the given mesh,
    //     or into a new one if none was given, and returns it.
    //     The reversed mesh can, for example, be shown from the other side.
    public static UnityEngine.Mesh CopyReversedMesh(UnityEngine.Mesh origMesh, UnityEngine.Mesh mesh = null, bool includeUVs = true) {
        if (mesh == null) {
            mesh = new UnityEngine.Mesh();
        } else {
            mesh.Clear();
        }
        // Only vertices, triangles and, optionally, the four UV channels are transferred. Normals
        // and other channels are not set on the result.
        mesh.vertices = origMesh.vertices;
        int triCount = origMesh.triangles.Length;
        int[] tris = new int[triCount];
        // Swapping the second and third index of each triangle flips its facing. For example,
        // [0,1,2] becomes [0,2,1]. Starting at 2 and stepping by 3 keeps every read within range.
        for (int i = 2; i < triCount; i += 3) {
            tris[i - 2] = origMesh.triangles[i - 2];
            tris[i - 1] = origMesh.triangles[i];
            tris[i] = origMesh.triangles[i - 1];
        }
        mesh.triangles = tris;
        if (includeUVs) {
            mesh.uv = origMesh.uv;
            mesh.uv2 = origMesh.uv2;
            mesh.uv3 = origMesh.uv3;
            mesh.uv4 = origMesh.uv4;
        }
        return mesh;
    }
    public static UnityEngine.Mesh CreateExtrusion(UnityEngine.Vector3[] poly, UnityEngine.Vector3 dir, float bot, float top, bool smoothSides = false) {
        // A negative winding relative to dir is reversed so the caps and sides face outward
        // consistently. Array.Reverse works in place, so the caller's array is reordered too.
        if (GetPolygonWindingNumber(poly, dir, mmEps) < 0) {
            System.Array.Reverse(poly);
        }
        int i, next, idx;
        int[] capTris = Triangulate(ref poly, mmEps);
        UnityEngine.Mesh mesh = new UnityEngine.Mesh();
        // The vertices are laid out in blocks of poly.Length: top, bottom, top copy and bottom
        // copy, plus a further top and bottom copy when the sides are not smooth. With 4 points
        // and hard sides this gives 24 vertices.
        int vertCount = poly.Length * 4;
        if (!smoothSides) {
            vertCount += poly.Length * 2;
        }
        UnityEngine.Vector3[] verts = new UnityEngine.Vector3[vertCount];
        for (i = 0; i < poly.Length; i++) {
            verts[i] = poly[i] + top * dir;
            next = i + poly.Length;
            verts[next] = poly[i] + bot * dir;
            idx = next + poly.Length;
            // The caps and sides use separate copies so RecalculateNormals gives the caps flat
            // normals and leaves a hard edge at the rims.
            verts[idx] = verts[i];
            idx += poly.Length;
            verts[idx] = verts[next];
            if (!smoothSides) {
                idx += poly.Length;
                verts[idx] = verts[i];
                idx += poly.Length;
                verts[idx] = verts[next];
            }
        }
        // Two caps of capTris.Length indices each, plus one quad of six indices per polygon edge.
        int[] tris = new int[capTris.Length * 2 + poly.Length * 6];
        int triIdx = 0;
        for (i = 0; i < capTris.Length; i += 3) {
            tris[i] = capTris[i];
            tris[i + 1] = capTris[i + 1];
            tris[i + 2] = capTris[i + 2];
        }
        triIdx += capTris.Length;
        // The bottom cap reuses the cap triangulation with its first and third index swapped and
        // offset into the bottom block, so it faces the opposite way to the top.
        for (i = 0; i < capTris.Length; i += 3) {
            tris[triIdx + i] = capTris[i + 2] + poly.Length;
            tris[triIdx + i + 1] = capTris[i + 1] + poly.Length;
            tris[triIdx + i + 2] = capTris[i] + poly.Length;
        }
        triIdx += capTris.Length;
        int topSide = poly.Length * 2;
        int botSide = poly.Length * 3;
        for (i = 0; i < poly.Length; i++) {
            // With hard sides, next points into the last two blocks. Each side quad then uses
            // vertices of its own at the far edge, so neighbouring quads share none and get sharp
            // vertical edges. With smooth sides they share vertices and their normals are
            // averaged.
            next = (i + 1) % poly.Length;
            if (!smoothSides) {
                next += poly.Length * 2;
            }
            // Each side quad is made of (i bottom, next bottom, i top) and (next bottom, next top,
            // i top), taken from the side blocks.
            tris[triIdx] = i + botSide;
            tris[triIdx + 1] = next + botSide;
            tris[triIdx + 2] = i + topSide;
            tris[triIdx + 3] = next + botSide;
            tris[triIdx + 4] = next + topSide;
            tris[triIdx + 5] = i + topSide;
            triIdx += 6;
        }
        mesh.vertices = verts;
        mesh.triangles = tris;
        // UVs use per-triangle automatic axes. Normals and bounds are recomputed last, after
        // vertices and triangles are set.
        AddUVCoords(mesh, null, default(UnityEngine.Vector3), default(UnityEngine.Vector3), mmEps);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
    public static UnityEngine.Mesh CreateExtrusion(UnityEngine.Vector2[] profile, UnityEngine.Vector3 origin, UnityEngine.Vector3 xAxis, UnityEngine.Vector3 yAxis, UnityEngine.Vector3 startPt, UnityEngine.Vector3 startNorm, UnityEngine.Vector3 endPt, UnityEngine.Vector3 endNorm, bool invert, float eps) {
        if (profile == null) {
            return null;
        }
        int i, v;
        int count = profile.Length;
        UnityEngine.Vector3[] verts = new UnityEngine.Vector3[count * 2];
        // Profile points are laid out in the plane spanned by xAxis and yAxis and then pushed
        // along dir = xAxis × yAxis onto the start and end planes.
        UnityEngine.Vector3 dir = UnityEngine.Vector3.Cross(xAxis, yAxis);
        UnityEngine.Vector3 pt;
        // Each plane is stored as n·p + d = 0 with d = -n·pt, as PlaneIsectLine expects.
        float startD = -UnityEngine.Vector3.Dot(startPt, startNorm);
        float endD = -UnityEngine.Vector3.Dot(endPt, endNorm);
        float height = 0f;
        if (invert) {
            height = GetProfileHeight(profile);
        }
        int idx = 0;
        for (i = 0; i < count; i++) {
            pt = origin + profile[i].x * xAxis;
            // invert flips the profile vertically within its own height. For example, with height
            // 10 a point at y = 2 is placed at y = 8.
            if (invert) {
                pt += (height - profile[i].y) * yAxis;
            } else {
                pt += profile[i].y * yAxis;
            }
            // The vertices are interleaved: 2i lies on the start plane and 2i+1 on the end plane.
            // If either intersection fails, the whole extrusion is abandoned and null is returned.
            if (!PlaneIsectLine(out verts[idx++], startNorm, startD, pt, dir, eps)) {
                return null;
            }
            if (!PlaneIsectLine(out verts[idx++], endNorm, endD, pt, dir, eps)) {
                return null;
            }
        }
        // Only consecutive profile points are joined; there is no segment from the last point back
        // to the first, so the extrusion surface is open.
        int[] tris = new int[(count - 1) * 2 * 3];
        idx = 0;
        for (i = 0; i < count - 1; i++) {
            // Identical neighbouring points would give a degenerate strip, so they are skipped.
            // The array is then trimmed to the indices actually written.
            if (profile[i] != profile[i + 1]) {
                v = i * 2;
                tris[idx++] = v;
                tris[idx++] = v + 3;
                tris[idx++] = v + 1;
                tris[idx++] = v;
                tris[idx++] = v + 2;
                tris[idx++] = v + 3;
            }
        }
        int[] usedTris = new int[idx];
        System.Array.Copy(tris, usedTris, idx);
        tris = usedTris;
        UnityEngine.Mesh mesh = new UnityEngine.Mesh() { vertices = verts, triangles = tris };
        // u runs diagonally in the profile plane, along -xAxis plus or minus yAxis depending on
        // invert, and v runs along the extrusion. Passing both axes makes every triangle use the
        // same projection.
        UnityEngine.Vector3 uAxis = -xAxis;
        if (invert) {
            uAxis -= yAxis;
        } else {
            uAxis += yAxis;
        }
        uAxis.Normalize();
        AddUVCoords(mesh, null, uAxis, dir, mmEps);
        return mesh;
    }
    public static PolyMesh CreateExtrusionPoly(UnityEngine.Vector2[] profile, UnityEngine.Vector3 origin, UnityEngine.Vector3 xAxis, UnityEngine.Vector3 yAxis, UnityEngine.Vector3 startPt, UnityEngine.Vector3 startNorm, UnityEngine.Vector3 endPt, UnityEngine.Vector3 endNorm, bool invert, float uStart, float eps) {
        if (profile == null) {
            return null;
        }
        int i, v;
        int count = profile.Length;
        PolyMesh polyMesh = new PolyMesh(null, -1);
        UnityEngine.Vector3 dir = UnityEngine.Vector3.Cross(xAxis, yAxis);
        UnityEngine.Vector3 pt, isect;
        float startD = -UnityEngine.Vector3.Dot(startPt, startNorm);
        float endD = -UnityEngine.Vector3.Dot(endPt, endNorm);
        float height = 0f;
        if (invert) {
            height = GetProfileHeight(profile);
        }
        UnityEngine.Vector2 uv;
        UnityEngine.Vector3 along = (endPt - startPt).normalized;
        // uStart is shifted so that startPt itself maps to the given uStart. For example, with
        // along = (1,0,0), startPt.x = 5 and uStart = 2, the stored value becomes -3, so a point
        // at x = 7 gets u = 4.
        uStart -= UnityEngine.Vector3.Dot(startPt, along);
        polyMesh.mUVs = new System.Collections.Generic.List<UnityEngine.Vector2>();
        for (i = 0; i < count; i++) {
            pt = origin + profile[i].x * xAxis;
            if (invert) {
                pt += (height - profile[i].y) * yAxis;
            } else {
                pt += profile[i].y * yAxis;
            }
            if (!PlaneIsectLine(out isect, startNorm, startD, pt, dir, eps)) {
                return null;
            }
            polyMesh.mVerts.Add(isect);
            // u measures distance along startPt→endPt, while v is the dot product with yAxis,
            // which is not normalized here.
            uv = new UnityEngine.Vector2(uStart + UnityEngine.Vector3.Dot(isect, along), UnityEngine.Vector3.Dot(isect, yAxis));
            polyMesh.mUVs.Add(uv);
            if (!PlaneIsectLine(out isect, endNorm, endD, pt, dir, eps)) {
                return null;
            }
            polyMesh.mVerts.Add(isect);
            uv = new UnityEngine.Vector2(uStart + UnityEngine.Vector3.Dot(isect, along), UnityEngine.Vector3.Dot(isect, yAxis));
            polyMesh.mUVs.Add(uv);
        }
        for (i = 0; i < count - 1; i++) {
            if (profile[i] != profile[i + 1]) {
                v = i * 2;
                // Each quad is listed as start i, start i+1, end i+1, end i, using the interleaved
                // vertex layout built above.
                int[] quad = new int[4];
                quad[0] = v;
                quad[1] = v + 2;
                quad[2] = v + 3;
                quad[3] = v + 1;
                polyMesh.mPolys.Add(quad);
            }
        }
        return polyMesh;
    }
    public static PolyMesh CreateExtrusionPoly(System.Collections.Generic.List<PolyMesh> meshes, string name, ReadIFC.GeometryType type, UnityEngine.Vector2[] profile, UnityEngine.Vector3 origin, UnityEngine.Vector3 xAxis, UnityEngine.Vector3 yAxis, UnityEngine.Vector3 startPt, UnityEngine.Vector3 startNorm, UnityEngine.Vector3 endPt, UnityEngine.Vector3 endNorm, bool reverse, bool invert, Skirting skirting = null, float uStart = 0f, float eps = 0.001f, UnityEngine.Vector3[] clipPlanePts = null, UnityEngine.Vector3[] clipPlaneNorms = null) {
        // reverse swaps the two end planes rather than the profile, so the extrusion runs from the
        // old end to the old start.
        if (reverse) {
            Swap(ref startPt, ref endPt);
            Swap(ref startNorm, ref endNorm);
        }
        PolyMesh polyMesh = CreateExtrusionPoly(profile, origin, xAxis, yAxis, startPt, startNorm, endPt, endNorm, invert, uStart, eps);
        if (polyMesh == null) {
            // A null profile is a quiet null; only a failure with a real profile is logged.
            if (profile != null) {
                LogError("CreateExtrusionPoly: failed. x " + xAxis + ", y " + yAxis + ", o " + origin + ", start " + startPt + " n " + startNorm + ", end " + endPt + " n " + endNorm);
            }
            return null;
        }
        if (clipPlanePts != null) {
            // Each clip plane trims the result of the previous one, and clipPlaneNorms must have
            // at least as many entries as clipPlanePts. If any trim returns null, the whole
            // extrusion is dropped and nothing is added to meshes.
            for (int i = 0; i < clipPlanePts.Length; i++) {
                polyMesh = polyMesh.Trim(clipPlanePts[i], clipPlaneNorms[i], eps, float.MaxValue);
                if (polyMesh == null) {
                    return null;
                }
            }
        }
        polyMesh.name = name;
        polyMesh.type = (int)type;
        polyMesh.skirting = skirting;
        if (meshes != null) {
            meshes.Add(polyMesh);
        }
        return polyMesh;
    }
    // Not directions: given as prevDir/nextDir to CreateSkirtingBoard, they cap that end of the board
    // (and, for CapSkirtingAndShorten, shorten the board there by the depth of its profile).
    public static readonly UnityEngine.Vector3 CapSkirting = new UnityEngine.Vector3(0f, -1e6f, 0f);
    /// <summary>
    /// Like CapSkirting, this sentinel is compared with == and lies far from any real unit
    /// direction, so it cannot be confused with one.
    /// </summary>
    public static readonly UnityEngine.Vector3 CapSkirtingAndShorten = new UnityEngine.Vector3(0f, -2e6f, 0f);
    public static bool CreateSkirtingBoard(System.Collections.Generic.List<PolyMesh> meshes, string name, ReadIFC.GeometryType type, UnityEngine.Vector2[] profile, UnityEngine.Vector3 startPt, UnityEngine.Vector3 endPt, UnityEngine.Vector3 prevDir, UnityEngine.Vector3 nextDir, UnityEngine.Vector3 yAxis, UnityEngine.Vector3 norm, bool reverse, bool invert, Skirting skirting = null, float uStart = 0f, UnityEngine.Vector3[] clipPlanePts = null, UnityEngine.Vector3[] clipPlaneNorms = null) {
        if (profile == null) {
            return false;
        }
        bool capStart = false;
        bool capEnd = false;
        UnityEngine.Vector3 dir = endPt - startPt;
        UnityEngine.Vector3 side, startMiter, endMiter;
        // A capped end gets norm as its neighbour direction, which produces a 45-degree miter
        // between the board and the cap piece built below.
        if (prevDir == CapSkirting || prevDir == CapSkirtingAndShorten) {
            capStart = true;
            if (prevDir == CapSkirtingAndShorten) {
                float length = dir.magnitude;
                float depth = GetProfileDepth(profile);
                // Shortening removes the profile depth at the end, and a board shorter than twice
                // the depth is rejected with false and no meshes added.
                if (length < depth * 2f) {
                    return false;
                }
                dir /= length;
                startPt += dir * depth;
            }
            prevDir = norm;
        }
        if (nextDir == CapSkirting || nextDir == CapSkirtingAndShorten) {
            capEnd = true;
            if (nextDir == CapSkirtingAndShorten) {
                float length = dir.magnitude;
                float depth = GetProfileDepth(profile);
                if (length < depth * 2f) {
                    return false;
                }
                dir /= length;
                endPt -= dir * depth;
            }
            nextDir = -norm;
        }
        // side lies along the wall and is flipped to point from startPt towards endPt. For a
        // zero-length board it points towards prevDir + nextDir instead.
        side = UnityEngine.Vector3.Cross(yAxis, norm);
        if (startPt == endPt) {
            if (UnityEngine.Vector3.Dot(side, prevDir + nextDir) < 0f) {
                side = -side;
            }
        } else if (UnityEngine.Vector3.Dot(side, endPt - startPt) < 0f) {
            side = -side;
        }
        // A miter normal is the sum of the board's own direction and its neighbour's. For example,
        // for a straight continuation, prevDir = side gives startMiter = -side, a square cut.
        startMiter = -side - prevDir;
        startMiter.Normalize();
        endMiter = side + nextDir;
        endMiter.Normalize();
        // Swapping here, rather than in CreateExtrusionPoly, also moves the caps and flips side.
        // That is why false is passed as reverse below.
        if (reverse) {
            Swap(ref startPt, ref endPt);
            Swap(ref startMiter, ref endMiter);
            Swap(ref capStart, ref capEnd);
            side = -side;
        }
        // The profile's x runs along norm (out from the wall) and its y along yAxis. The extrusion
        // lines are cut by the two miter planes.
        if (CreateExtrusionPoly(meshes, name, type, profile, startPt, norm, yAxis, startPt, startMiter, endPt, endMiter, false, invert, skirting, uStart, mmEps, clipPlanePts, clipPlaneNorms) == null) {
            return false;
        }
        if (capStart) {
            // The cap is another zero-length board at the same point whose normal is the board's
            // own direction. Its prevDir and nextDir are real directions, so the recursion ends
            // there, and its result is not checked.
            CreateSkirtingBoard(meshes, name + "_a", type, profile, startPt, startPt, norm, side, yAxis, -side, false, invert, skirting, uStart, clipPlanePts, clipPlaneNorms);
        }
        if (capEnd) {
            CreateSkirtingBoard(meshes, name + "_b", type, profile, endPt, endPt, side, -norm, yAxis, side, false, invert, skirting, uStart, clipPlanePts, clipPlaneNorms);
        }
        return true;
    }
    public static void CreateSkirtingWithTurnedEnds(System.Collections.Generic.List<PolyMesh> meshes, string name, ReadIFC.GeometryType type, UnityEngine.Vector2[] profile, UnityEngine.Vector3 startPt, UnityEngine.Vector3 endPt, UnityEngine.Vector3 yAxis, UnityEngine.Vector3 norm, bool reverse, bool invert, Skirting skirting = null, UnityEngine.Vector3[] clipPlanePts = null, UnityEngine.Vector3[] clipPlaneNorms = null) {
        // Both ends are capped without shortening, and u starts at 0.
        CreateSkirtingBoard(meshes, name, type, profile, startPt, endPt, CapSkirting, CapSkirting, yAxis, norm, reverse, invert, skirting, 0f, clipPlanePts, clipPlaneNorms);
    }
    public static float GetProfileHeight(UnityEngine.Vector2[] profile) {
        if (profile == null) {
            return 0f;
        }
        // Starting at 0 means a profile with only negative y values reports height 0. For example,
        // {(0,-1),(2,3)} gives 3.
        float height = 0f;
        for (int i = 0; i < profile.Length; i++) {
            if (profile[i].y > height) {
                height = profile[i].y;
            }
        }
        return height;
    }
    public static float GetProfileDepth(UnityEngine.Vector2[] profile) {
        if (profile == null) {
            return 0f;
        }
        // This takes the largest x, clamped at 0 from below the same way. For example,
        // {(1,0),(4,2)} gives 4.
        float depth = 0f;
        for (int i = 0; i < profile.Length; i++) {
            if (profile[i].x > depth) {
                depth = profile[i].x;
            }
        }
        return depth;
    }
}
