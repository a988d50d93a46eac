using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Simple utilities like triangulation, used for building polygon meshes.

public static partial class Utils
{
  // ---------- Direction utilities ---------------------------------

  // Return true if the specified point (on the plane of the wedge) is within the wedge
  //   centre and start, end are the arc centre and start end end points (not necessarily on the arc)
  //   clockwise is the direction from start to end
  public static bool IsPointInWedge(Vector3 pt, Vector3 centre, Vector3 a, Vector3 b, bool clockwise)
  {
    // If the direction from the centre varies from the direction of the arc by less than 180 degree to both sides, it's inside the arc
    return IsDirectionBetween(pt - centre, a - centre, b - centre, clockwise);
  }

  // ---------- 2D low-level functions used by triangulation algorithm ------

  // Calculates a normal for a triangle
  public static Vector3 CalcNormal(Vector3 a, Vector3 b, Vector3 c)
  {
    /* Orientation of a three dimensional triangle can be determined by taking
       the cross product of the two vectors from the same vertex.
       This results in the normal vector of the plane in which the
       dots are positioned.
    */
    Vector3 norm = Cross(a, b, c);
    norm.Normalize();
    return norm;
  }

  // Total the edge cross products for 3D polygon (list of up to 3D points), for its total directed area, divided by 2
  public static Vector3 GetDirectedArea(Vector3[] poly)
  {
    Vector3 a, b;
    Vector3 area = Vector3.zero;

    for (int n = 2; n < poly.Length; n++) // omit base, the side with 0 cross product
    {
      a = poly[n-1] - poly[0];
      b = poly[n] - poly[0];
      area += Vector3.Cross(a, b);
    }
    return area / 2;
  }
  public static Vector3 GetDirectedArea(LinkedList<Vector3> poly)
  {
    return GetDirectedArea(poly.ToArray());
  }
  public static Vector3 GetDirectedArea(LinkedList<PolygonPt> poly)
  {
    return GetDirectedArea(ToVecArray(poly));
  }

  // Total the edge cross products for 2D polygon, for its total signed area, divided by 2
  // Sign for counterclockwise is positive
  public static float GetSignedArea(Vector2[] poly)
  {
    Vector2 a, b;
    float area = 0;

    for(int n=2; n<poly.Length; n++) // omit base, the side with 0 cross product
    {
      a = poly[n-1]-poly[0];
      b = poly[n]-poly[0];
      area += Cross(b, a);
    }
    return area / 2;
  }
  public static float GetSignedArea(LinkedList<Vector2> poly)
  {
    Vector2[] ptsArray = new Vector2[poly.Count];
    poly.CopyTo(ptsArray, 0);
    return GetSignedArea(ptsArray);
  }
  public static float GetSignedArea(LinkedList<PolygonPt> poly)
  {
    return GetSignedArea(To2D(poly));
  }

  public static float SqrGradient(Vector3 vec)   // square of Gradient of vector off X-Z plane (infinite if about horizontal)
  {
    return vec.y*vec.y / (vec.x*vec.x + vec.z*vec.z);
  }

  // Triangulate a 3D polygon.  If polyUVs is non-null, it will be updated to contain only the used points.
  public static int[] Triangulate(ref Vector3[] poly, ref Vector2[] polyUVs, out int[] mapNewToOld, float eps = mmEps)
  {
    Vector3 area = GetDirectedArea(poly);
    int i;
    int axis1, axis2, axis3;

    axis1 = GetMajorAxis(area);
    axis2 = IncMod3(axis1);
    axis3 = IncMod3(axis2);
    if(area[axis1] < 0) // poly is not counterclockwise on axis1
      Swap(ref axis2, ref axis3);

    Vector2[] plane = new Vector2[poly.Length];
    for (i=0; i<poly.Length; i++)
      plane[i].Set(poly[i][axis2], poly[i][axis3]);
    Triangulator tr = new Triangulator(ref plane, ref poly, eps);
    mapNewToOld = tr.mMapNewToOld;
    if (polyUVs != null && mapNewToOld != null)
    {
      Vector2[] newPolyUVs = new Vector2[mapNewToOld.Length];
      for (i=0; i<mapNewToOld.Length; i++)
        newPolyUVs[i] = polyUVs[mapNewToOld[i]];
      polyUVs = newPolyUVs;
    }
    return tr.Triangulate();
  }
  public static int[] Triangulate(ref Vector3[] poly, out int[] mapNewToOld, float eps = mmEps)
  {
    Vector2[] polyUVs = null;
    return Triangulate(ref poly, ref polyUVs, out mapNewToOld, eps);
  }
  public static int[] Triangulate(ref Vector3[] poly, ref Vector2[] polyUVs, float eps = mmEps)
  {
    int[] mapNewToOld;
    return Triangulate(ref poly, ref polyUVs, out mapNewToOld, eps);
  }
  public static int[] Triangulate(ref Vector3[] poly, float eps = mmEps)
  {
    Vector2[] polyUVs = null;
    int[] mapNewToOld;
    return Triangulate(ref poly, ref polyUVs, out mapNewToOld, eps);
  }

  // ------------ General geometry utilities ------------

  public static Vector3 GetTriCoords(Vector2 pt, Vector2[] tri)
  {
    Vector3 weights = Vector3.zero;
    Vector2 pt0, pt1;
    float cross;
    int idx, idx2;

    int idxPrev = 2; // inefficent, but most readable for wraparound

    for (idx = 0; idx < 2; idx++)
    {
      idx2 = IncMod(idx, 3);
      pt0 = tri[idxPrev] - tri[idx2];
      pt1.x = -pt0.y; pt1.y = pt0.x;
      pt0 = tri[idx] - tri[idxPrev];
      cross = Vector2.Dot(pt0, pt1);
      pt0 = pt - tri[idxPrev];
      weights[idx] = Vector2.Dot(pt0, pt1) / cross;
      idxPrev = idx;
    }
    weights[2] = 1.0f - weights[0] - weights[1];
    return weights;
  }

  public static Vector3 GetTriCoords(Vector2 pt, Vector2 tri1, Vector2 tri2, Vector2 tri3)
  {
    Vector2[] tri = new Vector2[3];
    tri[0] = tri1; tri[1] = tri2; tri[2] = tri3;
    return GetTriCoords(pt, tri);
  }

  public static Vector3 GetTriCoords(Vector3 pt, Vector3[] tri)
  {
    Vector2[] tri2D = new Vector2[3];
    int i, dir1, dir2;
    Vector2 pt2D;
    dir1 = IncMod3(GetMajorAxis(Vector3.Cross(tri[1] - tri[0], tri[2] - tri[1])));
    dir2 = IncMod3(dir1);

    for (i = 0; i < 3; i++)
    {
      tri2D[i].x = tri[i][dir1];
      tri2D[i].y = tri[i][dir2];
    }
    pt2D.x = pt[dir1]; pt2D.y = pt[dir2];
    return GetTriCoords(pt2D, tri2D);
  }

  public static Vector3 GetTriCoords(Vector3 pt, Vector3 tri1, Vector3 tri2, Vector3 tri3)
  {
    Vector3[] tri = new Vector3[3];
    tri[0] = tri1; tri[1] = tri2; tri[2] = tri3;
    return GetTriCoords(pt, tri);
  }

  public static Vector2 FromTriCoords(Vector3 weights, Vector2 tri1, Vector2 tri2, Vector2 tri3)
  {
    Vector2 pt = new Vector2(  weights.x * tri1.x + weights.y * tri2.x + weights.z * tri3.x,
                        weights.x * tri1.y + weights.y * tri2.y + weights.z * tri3.y);
    return pt;
  }

  public static Vector2 FromTriCoords(Vector3 weights, Vector2[] tri)
  {
    Vector2 pt = new Vector2(   weights.x * tri[0].x + weights.y * tri[1].x + weights.z * tri[2].x,
                                weights.x * tri[0].y + weights.y * tri[1].y + weights.z * tri[2].y);
    return pt;
  }

  public static Vector3 FromTriCoords(Vector3 weights, Vector3 tri1, Vector3 tri2, Vector3 tri3)
  {
    Vector3 pt = new Vector3(   weights.x * tri1.x + weights.y * tri2.x + weights.z * tri3.x,
                                weights.x * tri1.y + weights.y * tri2.y + weights.z * tri3.y,
                                weights.x * tri1.z + weights.y * tri2.z + weights.z * tri3.z);
    return pt;
  }

  public static Vector3 FromTriCoords(Vector3 weights, Vector3[] tri)
  {
    Vector3 pt = new Vector3(   weights.x * tri[0].x + weights.y * tri[1].x + weights.z * tri[2].x,
                                weights.x * tri[0].y + weights.y * tri[1].y + weights.z * tri[2].y,
                                weights.x * tri[0].z + weights.y * tri[1].z + weights.z * tri[2].z);
    return pt;
  }

  public static Color FromTriCoords(Vector3 weights, Color[] tri)
  {
    Color pt = new Color(       weights.x * tri[0].r + weights.y * tri[1].r + weights.z * tri[2].r,
                                weights.x * tri[0].g + weights.y * tri[1].g + weights.z * tri[2].g,
                                weights.x * tri[0].b + weights.y * tri[1].b + weights.z * tri[2].b,
                                weights.x * tri[0].a + weights.y * tri[1].a + weights.z * tri[2].a);
    return pt;
  }

  // If the point is inside the X-Z border of the triangle, return true and set y
  public static bool IsPtInTriXZ(Vector3 pt, Vector3 tri1, Vector3 tri2, Vector3 tri3, out float y)
  {
    Vector3 weights = GetTriCoords(To2D(pt), To2D(tri1), To2D(tri2), To2D(tri3));

    y = weights.x * tri1.y + weights.y * tri2.y + weights.z * tri3.y;

    return weights.x >= -0.0001f && weights.y >= -0.0001f && weights.z >= -0.0001f;
  }

  // ------------------ Generic linked list utilities ------------------------

  public static LinkedListNode<T> GetNextCyclic<T>(LinkedListNode<T> node, LinkedList<T> list)
  {
    node = node.Next;
    if (node == null)
      node = list.First;

    return node;
  }

  public static LinkedListNode<T> GetPrevCyclic<T>(LinkedListNode<T> node, LinkedList<T> list)
  {
    node = node.Previous;
    if (node == null)
      node = list.Last;

    return node;
  }

  public static LinkedListNode<PolygonPt> GetNextCyclicSkipCoincXZ(LinkedListNode<PolygonPt> node, LinkedList<PolygonPt> list)
  {
    LinkedListNode<PolygonPt> next = GetNextCyclic(node, list);
    while (next != node && AlmostEqualXZ(next.Value.pt, node.Value.pt, mmEps))
      next = GetNextCyclic(next, list);

    return next;
  }

  public static LinkedListNode<PolygonPt> GetPrevCyclicSkipCoincXZ(LinkedListNode<PolygonPt> node, LinkedList<PolygonPt> list)
  {
    LinkedListNode<PolygonPt> prev = GetPrevCyclic(node, list);
    while (prev != node && AlmostEqualXZ(prev.Value.pt, node.Value.pt, mmEps))
      prev = GetPrevCyclic(prev, list);

    return prev;
  }

  public static LinkedListNode<T> GetNodeAt<T>(LinkedList<T> list, int index)
  {
    LinkedListNode<T> node = list.First;
    while (node != null && index-- != 0)
      node = node.Next;

    return node;
  }

  public static int GetIndex<T>(LinkedList<T> list, LinkedListNode<T> node)
  {
    LinkedListNode<T> node2 = list.First;
    int idx = 0;
    while (node2 != null)
    {
      if (node2 == node)
        return idx;
      idx++;
      node2 = node2.Next;
    }
    return -1; // not found
  }

  // ---------- Polygon operations (2D, expressed in lists of 3D points) --------

  // Determine whether diagonal doesn't intersect with any sides (comparitively slow)
  public static bool IsValidDiagonal(LinkedList<PolygonPt> poly, LinkedListNode<PolygonPt> node, LinkedListNode<PolygonPt> node2)
  {
    if (node == node2 || AlmostEqual(node.Value.pt, node2.Value.pt, mmEps))
      return false;

    LinkedListNode<PolygonPt> next = GetNextCyclic(node, poly);
    LinkedListNode<PolygonPt> prev = GetPrevCyclic(node, poly);

    if (next == node2 || prev == node2) // Redundant test, since it'll be caught below
      return false;

    // Check the diagonal leaves each end between that end's neighbouring edges
    LinkedListNode<PolygonPt> node1 = node;

    Vector3 pt0 = node1.Value.pt, pt1 = node2.Value.pt;
    Vector3 dir = (pt1 - pt0).normalized;

    next = GetNextCyclicSkipCoincXZ(node1, poly);
    prev = GetPrevCyclicSkipCoincXZ(node1, poly);

    if (!IsDirectionBetween(dir, (prev.Value.pt - node1.Value.pt).normalized, (next.Value.pt - node1.Value.pt).normalized, false))
      return false;

    next = GetNextCyclicSkipCoincXZ(node2, poly);
    prev = GetPrevCyclicSkipCoincXZ(node2, poly);

    if (!IsDirectionBetween(-dir, (prev.Value.pt - node2.Value.pt).normalized, (next.Value.pt - node2.Value.pt).normalized, false))
      return false;

    for (int twice=0; twice<2; twice++)
    {
      node = GetNextCyclicSkipCoincXZ(node1, poly);
      for (LinkedListNode<PolygonPt> next2 = GetPrevCyclicSkipCoincXZ(node2, poly); node != next2; node = next)
      {
        next = GetNextCyclic(node, poly);

        if (next == node1)
          return false;
        else
        {
          Vector3 isect;
          if (IsectLineSegmentsXZ(out isect, pt0, pt1, node.Value.pt, next.Value.pt, mmEps) != 0 &&
              !AlmostEqual(isect, pt0, mmEps) && !AlmostEqual(isect, pt1, mmEps))
            return false;
        }
      }
      Swap(ref node1, ref node2);
    }
    return true;
  }

  public static LinkedList<PolygonPt> CutAlongDiagonal(List<LinkedList<PolygonPt>> polygons, LinkedList<PolygonPt> poly, LinkedListNode<PolygonPt> node, LinkedListNode<PolygonPt> node2)
  {
    // Cut along stand-alone line, which separates graph (polygon) into two polygons
    // Preconditions: node and node2 don't repeat any vertexes and node has valid direction
    if (node == node2)
      return null;

    LinkedListNode<PolygonPt> next = GetNextCyclic(node, poly);
    LinkedListNode<PolygonPt> prev = GetPrevCyclic(node, poly);

    if (next == node2 || prev == node2) // Redundant test, since it'll be caught below
      return null;

    LinkedList<PolygonPt> polyNew = new LinkedList<PolygonPt>();
    LinkedListNode<PolygonPt> nodeNew = PolygonPt.NewNode(node.Value);
    LinkedListNode<PolygonPt> nodeNew2 = PolygonPt.NewNode(node2.Value);

    node.Value.isOrigEdge = false;  // Turn the edge from node and next into a new boundary

    polyNew.AddLast(nodeNew);

    LinkedListNode<PolygonPt> firstNode = node;
    node = next; // Don't copy node because it's already copied

    for(; node != node2; node = next)
    {
      next = GetNextCyclic(node, poly);

      // Sanity - stop if node2 isn't reached before wrapping around
      if (node == firstNode)
        return null;

      poly.Remove(node);
      polyNew.AddLast(node);
    }
    // Node = node2
    nodeNew2.Value.isOrigEdge = false; // Turn edge into new boundary

    polyNew.AddLast(nodeNew2);

    polygons.Add(polyNew);

    // return the first added polygon, for a chance to see which region it corresponds to
    return polyNew;
  }

  // Insert the given hole into each polygon whose bounds it overlaps, splitting the polygons it crosses
  public static bool InsertHoleXZ(List<LinkedList<PolygonPt>> polygons, PolygonPt[] hole, bool twoSided, float eps = mmEps)
  {
    // Return true if any polygon was cut or had the hole inserted
    if (hole.Length < 3)
      return false;

    List<LinkedList<PolygonPt>> newSubPolys = new List<LinkedList<PolygonPt>>();
    LinkedList<PolygonPt> resultSubPolys, holePoly;
    LinkedListNode<PolygonPt> intriXZ, bestNode, ptLast, ptStart, nextNode;
    PolygonPt polydgePt, holePt;
    PolygonPt[] holePolyPts;
    PolygonPt[] origHole = hole;
    PolygonPt[] hole2 = null;
    Vector3 bBoxMin2, bBoxMax2, bBoxMin, bBoxMax;
    float isectX, maxX, sqrGrad, sqrGradBest;
    int firstHoleIdx, endHolePtIdx;
    int polyCnt = polygons.Count;
    int startHolePtIdx = -1;

    bool polyIsCut;
    bool polyWasCut = false;

    float holeSignedArea = GetSignedArea(To2D(hole)); // CCW?

    GetBBox(out bBoxMin, out bBoxMax, hole);

    bool logging = CameraController.self.holeLoggingEnabled;

    if(logging)
    {
      Log("\nInsertHoleXZ: Polygons before:");
      for(int i=0;i<polygons.Count;i++)
      {
        Log("  Polygon " + i + ":");
        int j = 0;
        holePoly = polygons[i];
        intriXZ = holePoly.First;
        while (intriXZ != null)
        {
          Log("   " + j + ": " + intriXZ.Value.pt.ToString("f4") + ", " + (intriXZ.Value.isUsed ? "" : "un") + "used");
          intriXZ = intriXZ.Next; j++;
        }
      }
      Log("  Hole:");
      for (int i = 0; i < hole.Length; i++)
        Log("   " + i + ": " + hole[i].pt.ToString("f4"));

    }

    for (int polyIdx = 0; polyIdx < polyCnt; polyIdx++)
    {
      if (logging && polyIdx > 0)
      {
        Log("InsertHoleXZ: Polygons before poly " + polyIdx + ":");
        for (int i = 0; i < polygons.Count; i++)
        {
          Log("  Polygon " + i + ":");
          holePoly = polygons[i];
          intriXZ = holePoly.First;
          while (intriXZ != null)
          {
            Log("   " + intriXZ.Value.pt.ToString("f4"));
            intriXZ = intriXZ.Next;
          }
        }
      }
      holePoly = polygons[polyIdx];
      GetBBox(out bBoxMin2, out bBoxMax2, holePoly);

      if (BBoxesOverlapXZ(bBoxMin2, bBoxMax2, bBoxMin, bBoxMax, eps))  // Don't do anything if bboxes don't even overlap
      {
        float holePolySignedArea = GetSignedArea(To2D(holePoly));
        if (holePolySignedArea * holeSignedArea <= 0) // If polygon orientation doesn't match hole
          hole = origHole;
        else // Same orientation
        {
          if (!twoSided)
            continue;
          if (hole2 == null)
          {
            // Create two-sided hole
            hole2 = Array.ConvertAll(origHole, pt => new PolygonPt(pt));
            Array.Reverse(hole2);
            bool wasOrigEdge = hole2[0].isOrigEdge; // Transfer orientation of isOrigEdge
            for (int i = 1; i < hole2.Length; i++)
              hole2[i - 1].isOrigEdge = hole2[i].isOrigEdge;
            hole2[hole2.Length - 1].isOrigEdge = wasOrigEdge;
          }
          hole = hole2;
        }

        // Turn off isUsed member applied first to this poly to check if holes are entirely inside or outside it, then twice for hole points
        intriXZ = holePoly.First;
        while (intriXZ != null)
        {
          intriXZ.Value.isUsed = false;
          intriXZ = intriXZ.Next;
        }

        for (int i = 0; i < hole.Length; i++)
          hole[i].isUsed = false;

        InOutEnum holeInOut = InOutEnum.TOUCHING;
        intriXZ = holePoly.First;
        while (intriXZ != null)
        {
          holeInOut = PtInPolygonXZ(intriXZ.Value.pt, hole, eps);
          if(holeInOut == InOutEnum.OUT)
            break;
          intriXZ = intriXZ.Next;
        }

        if (intriXZ == null || holeInOut != InOutEnum.OUT)  // If entirely inside or outside polygon (equivalently to polygon inside hole), with no touching
        {
          polygons.RemoveAt(polyIdx--);
          polyCnt--;
          continue;
        }

        // Preconditions: Polygons don't overlap, have at least three vertexes, and hole stays in bounds - possibly on a line

        holePolyPts = holePoly.ToArray();

        polyIsCut = false;
        newSubPolys.Clear();
        resultSubPolys = new LinkedList<PolygonPt>();

        ptStart = intriXZ;
        startHolePtIdx = -1;
        firstHoleIdx = 0;
        ptLast = PolygonPt.NewNode(intriXZ.Value);

        if (logging)
          Log("Start at " + resultSubPolys.Count + ": " + ptLast.Value.pt.ToString("f4"));
        resultSubPolys.AddLast(ptLast);

        bool endSubPolygon = false;
        InOutEnum polyInOut = holeInOut;

        int numIter = 0;
        while (true)
        {
          if (numIter++ > 500)
          {
            LogError("InsertHoleXZ: stuck in infinite loop");
            break;
          }

          // Add another point in the current region (inside polygon or hole)
          PolygonPt lastPt = resultSubPolys.Last.Value;

          bool done = false;

          if (polyInOut == InOutEnum.OUT) // Outside the hole
          {
            // Each iteration, either add a point of the polygon, else add a point of intersection between the hole and the latest region edge
            nextNode = GetNextCyclic(intriXZ, holePoly); // Look for next intersection added to line

            if (IsectLineAndPolyXZ(out polydgePt, ref firstHoleIdx, lastPt, nextNode.Value, hole, true, false, true, mmEps))
            {
              polyIsCut = true;
              done = true;
              endHolePtIdx = IncMod(firstHoleIdx, hole.Length);
              if (polydgePt.pt == hole[endHolePtIdx].pt)
              {
                firstHoleIdx = endHolePtIdx;
                endHolePtIdx = IncMod(firstHoleIdx, hole.Length);
              }
              if (AlmostEqualXZ(polydgePt.pt, nextNode.Value.pt, eps))
              {
                // Test for acute angle
                Vector3 prevDir = lastPt.pt - nextNode.Value.pt;
                Vector3 holeDir = hole[endHolePtIdx].pt - hole[firstHoleIdx].pt;
                Vector3 nextDir = GetNextCyclic(nextNode, holePoly).Value.pt - nextNode.Value.pt;
                if (Angle(prevDir, nextDir, false) < Angle(prevDir, holeDir, false))
                  done = false;
              }
            }
            if (done)
            {
              // Add in the point of intersection if still inside the hole
              ptLast = PolygonPt.NewNode(polydgePt);
              if (logging)
                Log("followIntersection outer: " + resultSubPolys.Count + ": " + ptLast.Value.pt + ", edge " + lastPt.pt + " to " + nextNode.Value.pt);
              polyInOut = InOutEnum.IN;
            }
            else
            {
              intriXZ = nextNode;
              if (intriXZ == ptStart)
                endSubPolygon = true;
              else
              {
                if (intriXZ.Value.isUsed)
                {
                  Debug.LogError("Unexpected end of polygon, didn't get back to start");
                  break;
                }
                ptLast = PolygonPt.NewNode(intriXZ.Value);   // Add next polygon edge onto points array
                if (logging)
                  Log("Add outer: " + resultSubPolys.Count + ": " + ptLast.Value.pt.ToString("f4"));
              }
            }
          }
          else // Point is in the hole; add the next hole point (or add intersection with poly)
          {
            endHolePtIdx = IncMod(firstHoleIdx, hole.Length);
            if (logging)
              Log("  IsectLineAndPolyXZ, starting at hole " + firstHoleIdx + ": " + hole[firstHoleIdx].pt.ToString("f4") + " to " + endHolePtIdx + ": " + hole[endHolePtIdx].pt.ToString("f4"));
            if (IsectLineAndPolyXZ(out polydgePt, ref intriXZ, lastPt, hole[endHolePtIdx], holePoly, false, true, true, mmEps))
            {
              done = true;
              nextNode = GetNextCyclic(intriXZ, holePoly);

              if (AlmostEqualXZ(polydgePt.pt, nextNode.Value.pt, mmEps))  // Avoid duplicate intersections
              {
                intriXZ = nextNode;
                nextNode = GetNextCyclic(intriXZ, holePoly);
              }

              if (AlmostEqualXZ(polydgePt.pt, hole[endHolePtIdx].pt, eps))
              {
                // Test for acute angle
                Vector3 prevDir = lastPt.pt - hole[endHolePtIdx].pt;
                Vector3 polyDir = nextNode.Value.pt - intriXZ.Value.pt;
                int endHolePtIdx2 = IncMod(endHolePtIdx, hole.Length);
                Vector3 holeDir = hole[endHolePtIdx2].pt - hole[endHolePtIdx].pt;
                if (Angle(prevDir, holeDir, false) < Angle(prevDir, polyDir, false)) // continue along hole
                  done = false;
              }
            }

            // Break when you've got back to firstHoleIdx, or added in a point of intersection
            if (done)
            {
              // Add in the point of intersection if still outside the hole
              ptLast = PolygonPt.NewNode(polydgePt);
              if (logging)
                Log("followIntersection inner: " + resultSubPolys.Count + ": " + ptLast.Value.pt + ", edge " + lastPt.pt + " to " + hole[endHolePtIdx].pt);
              polyInOut = InOutEnum.OUT;
            }
            else
            {
              firstHoleIdx = endHolePtIdx;

              if (firstHoleIdx == startHolePtIdx)
                endSubPolygon = true;
              else
              {
                if (hole[firstHoleIdx].isUsed)
                {
                  Debug.LogError("Unexpected end of polygon, didn't get back to startHoleIdx");
                  break;
                }
                ptLast = PolygonPt.NewNode(hole[firstHoleIdx]);  // Add next hole edge onto points array
                if (logging)
                  Log("Add inner: " + resultSubPolys.Count + ": " + ptLast.Value.pt.ToString("f4"));
              }
            }
          }

          if (endSubPolygon)
          {
            if (resultSubPolys.Count >= 3) // Add the points to the list of polygons
              newSubPolys.Add(resultSubPolys);

            if (logging)
              Log("Finished polygon, " + resultSubPolys.Count + " sides");

            endSubPolygon = false;
            resultSubPolys = null;

            // Look for another polygon point outside the hole that hasn't been used
            polyInOut = InOutEnum.TOUCHING;
            intriXZ = ptStart != null ? ptStart.Next : null;
            while (intriXZ != null)
            {
              if (!intriXZ.Value.isUsed) // Skip used nodes
              {
                polyInOut = PtInPolygonXZ(intriXZ.Value.pt, hole, eps);
                if (polyInOut == InOutEnum.OUT)
                  break;  // Found a point that needs processing
              }
              intriXZ = intriXZ.Next;
            }
            if (intriXZ != null)
            {
              resultSubPolys = new LinkedList<PolygonPt>();
              // restart for next polygon (there'll be another with an intersection)
              ptStart = intriXZ;
              startHolePtIdx = -1;
              firstHoleIdx = 0;
              ptLast = PolygonPt.NewNode(intriXZ.Value);
              if (logging)
                Log("Start additional outer polygon at " + ptStart.Value.pt.ToString("f4"));
            }
            else
            {
              // Look for a hole point completely in the interior of the polygon
              for (firstHoleIdx = 0; firstHoleIdx < hole.Length; firstHoleIdx++)
              {
                holePt = hole[firstHoleIdx];
                if (!holePt.isUsed)
                {
                  polyInOut = PtInPolygonXZ(holePt.pt, holePolyPts, eps);
                  if (polyInOut == InOutEnum.IN)
                    break;
                }
              }
              if (firstHoleIdx < hole.Length)
              {
                resultSubPolys = new LinkedList<PolygonPt>();
                // restart for next polygon (there'll be another with an intersection)
                ptStart = null;
                startHolePtIdx = firstHoleIdx;
                polyInOut = InOutEnum.IN;
                ptLast = PolygonPt.NewNode(hole[firstHoleIdx]);
                if (logging)
                  Log("Start additional inner polygon at " + ptLast.Value.pt.ToString("f4"));
              }
            }
            if (resultSubPolys == null)
              break;  // No more traversals to process
          } // if (endSubPolygon)

          resultSubPolys.AddLast(ptLast);
        } // while(true)

        if (polyIsCut)
        {
          polyWasCut = true;

          // Replace next polygon, new array of lists
          if (newSubPolys.Count > 0)
            polygons[polyIdx] = newSubPolys[0];
          // Insert further polygons or holes
          for (int i = 1; i < newSubPolys.Count; i++)
            polygons.Add(newSubPolys[i]);
        }
        else // Don't cut poly - add to list or combine further so hole isn't left out
        {
          // Insert hole into polygon
          holeInOut = PtInPolygonXZ(hole[0].pt, holePoly, eps);
          if (logging)
            Log("Hole doesn't intersect.  It's " + holeInOut);
          if (holeInOut != InOutEnum.OUT)  // If hole inside polygon
          {
            polyWasCut = true;
            int holeLeftIdx = 0;
            for (int i = 1; i < hole.Length; i++)
              if (hole[i].x < hole[holeLeftIdx].x)
                holeLeftIdx = i;

            // Leftmost hole point, from which to look for a bridge to the polygon
            PolygonPt holeLeft = hole[holeLeftIdx];
            bestNode = null;
            maxX = float.MinValue;
            bool isEdge = false;
            intriXZ = holePoly.First;
            while (intriXZ != null)
            {
              if (AlmostEqual(intriXZ.Value.z, holeLeft.z, eps))
              {
                if (intriXZ.Value.x < holeLeft.x - eps &&
                    intriXZ.Value.x > maxX)
                {
                  bestNode = intriXZ;
                  maxX = intriXZ.Value.x;
                  isEdge = false;
                }
              }
              else
              {
                nextNode = GetNextCyclic(intriXZ, holePoly);
                int sign1 = Sign(intriXZ.Value.z - holeLeft.z, eps), sign2 = Sign(nextNode.Value.z - holeLeft.z, eps);
                if (sign1 != sign2 && sign1 != 0 && sign2 != 0) // two sides of hole point (and within its bound)
                {
                  if ((intriXZ.Value.x <= holeLeft.x - eps || nextNode.Value.x <= holeLeft.x - eps) &&
                      (nextNode.Value.z >= intriXZ.Value.z)) // Count each intersection only once
                  {
                    isectX = Interp(intriXZ.Value.x, nextNode.Value.x, holeLeft.z, intriXZ.Value.z, nextNode.Value.z);
                    if (isectX < holeLeft.x - eps &&
                        isectX > maxX)
                    {
                      bestNode = intriXZ;
                      maxX = isectX;
                      isEdge = true;
                    }
                  }
                }
              }
              intriXZ = intriXZ.Next;
            }

            if(bestNode == null)
              LogError("InsertHoleXZ: Failed to add hole, bestNode == null");
            else
            {
              if (logging)
              {
                Log("Connecting from holeIdx " + holeLeftIdx + ", " + holeLeft.pt);
                nextNode = GetNextCyclic(bestNode, holePoly);
                Log(" to edge " + bestNode.Value.pt + " - " + nextNode.Value.pt + ", isEdge " + isEdge.ToString());
              }
              if (isEdge)
              {
                nextNode = GetNextCyclic(bestNode, holePoly);
                if (nextNode.Value.x < bestNode.Value.x) // Replace with vertex and consider the other node
                  bestNode = nextNode;

                Vector3[] tri = new Vector3[3];
                tri[0] = holeLeft.pt;
                tri[1] = bestNode.Value.pt;
                tri[2] = new Vector3(maxX, bestNode.Value.y, holeLeft.z);

                sqrGradBest = float.MaxValue;
                intriXZ = holePoly.First;
                while (intriXZ != null)
                {
                  if (PtInPolygonXZ(intriXZ.Value.pt, tri, mmEps) != InOutEnum.OUT)
                  {
                    sqrGrad = (intriXZ.Value.z - holeLeft.z) / (intriXZ.Value.x - holeLeft.x);
                    sqrGrad = Mathf.Abs(sqrGrad);
                    if (sqrGrad < sqrGradBest)
                    {
                      LinkedListNode<PolygonPt> prev = GetPrevCyclic(intriXZ, holePoly);
                      nextNode = GetNextCyclic(intriXZ, holePoly);
                      Vector3 dir1 = prev.Value.pt - intriXZ.Value.pt;
                      Vector3 dir2 = nextNode.Value.pt - intriXZ.Value.pt;
                      Vector3 dirHoleLeft = holeLeft.pt - intriXZ.Value.pt;
                      if (Angle(dir1, dirHoleLeft, false) < Angle(dir1, dir2, false))
                      {
                        sqrGradBest = sqrGrad;
                        bestNode = intriXZ;
                      }
                    }
                  }
                  intriXZ = intriXZ.Next;
                }
              }
              // Insert hole at the best node
              intriXZ = PolygonPt.NewNode(bestNode.Value);
              intriXZ.Value.isOrigEdge = false;                          // Connect-to node (first object on the list) isOrigEdge is false
              holePoly.AddBefore(bestNode, intriXZ);

              for (int i = holeLeftIdx; i < hole.Length; i++)
              {
                intriXZ = PolygonPt.NewNode(hole[i]);
                holePoly.AddBefore(bestNode, intriXZ);
              }
              for (int i = 0; i <= holeLeftIdx; i++)
              {
                intriXZ = PolygonPt.NewNode(hole[i]);
                if (i == holeLeftIdx)
                  intriXZ.Value.isOrigEdge = false;                          // Connect-from node (last object on the list) isOrigEdge is false
                holePoly.AddBefore(bestNode, intriXZ);
              }
            }
          }
        }
      }  // If bboxes overlap
    }  // for polyIdx
    if (logging)
    {
      Log(" Polygons after:");
      for (int i = 0; i < polygons.Count; i++)
      {
        Log("  Polygon " + i + ":");
        holePoly = polygons[i];
        intriXZ = holePoly.First;
        while (intriXZ != null)
        {
          Log("   " + intriXZ.Value.pt.ToString("f4") + ", " + (intriXZ.Value.isUsed ? "" : "un") + "used");
          intriXZ = intriXZ.Next;
        }
      }
    }
    return polyWasCut;
  }
}
