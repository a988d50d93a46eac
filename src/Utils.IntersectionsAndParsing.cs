/*
 * Provides static helpers for 2D and XZ-plane geometry (implicit line and plane equations,
 * point-on-segment, ray, segment and polygon intersection, polygon containment), bit-flag
 * arithmetic, case-insensitive string comparison, cursor-based text parsing, Unity material
 * comparison, deferred calls through coroutines, and scene lookups. The XZ variants project to 2D
 * with To2D, run the 2D routine and lift the result back with To3D. The 2D routines are layered:
 * segment and polygon tests call IsectRays, which solves two line equations from LineEqnFromRay.
 * The parsers share an index passed by ref; each call advances it past what it consumed, so reads
 * chain left to right along a line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Utils {
	/// <summary>
	/// Maps (x, y, z) to (x, z, -y); for example (1, 2, 3) becomes (1, 3, -2).
	/// </summary>
	public static Vector3 InverseRotateX90(Vector3 vec) {
		return new Vector3(vec.x, vec.z, -vec.y);
	}

	/// <summary>
	/// Projects vec onto the direction CounterClock90 returns for dir; the result is a length only
	/// when that direction has unit length.
	/// </summary>
	public static float DotNorm(Vector3 vec, Vector3 dir) {
		return Vector3.Dot(vec, CounterClock90(dir));
	}

	/// <summary>
	/// Builds the implicit XZ line a*x + b*z + c = 0 as (a, b, c) with (a, b) = (-dir.z, dir.x),
	/// which is perpendicular to dir, and c chosen so pt satisfies it. For pt (1, 0, 2) and dir (1,
	/// 0, 0) the result is (0, 1, -2), meaning z = 2. Y components are ignored.
	/// </summary>
	public static Vector3 LineEqnFromRayXZ(Vector3 pt, Vector3 dir) {
		Vector3 eqn;
		eqn.x = -dir.z;
		eqn.y = dir.x;
		eqn.z = -(pt.x * eqn.x + pt.z * eqn.y);
		return eqn;
	}

	/// <summary>
	/// Same as LineEqnFromRayXZ on a 2D point: pt (0, 3) with dir (2, 0) gives (0, 2, -6), meaning
	/// 2y - 6 = 0. The coefficients scale with the length of dir.
	/// </summary>
	public static Vector3 LineEqnFromRay(Vector2 pt, Vector2 dir) {
		Vector3 eqn;
		eqn.x = -dir.y;
		eqn.y = dir.x;
		eqn.z = -(pt.x * eqn.x + pt.y * eqn.y);
		return eqn;
	}

	public static Vector4 CalcPlaneEqn(Vector3 pt, Vector3 norm) {
		// The w term makes ApplyPlaneEqn return 0 at pt; its values are distances only when norm
		// has unit length.
		return new Vector4(norm.x, norm.y, norm.z, -Vector3.Dot(pt, norm));
	}

	/// <summary>
	/// Returns Vector4.zero when the three points are within eps of collinear, so callers should
	/// test for that before using the plane.
	/// </summary>
	public static Vector4 CalcPlaneEqn(Vector3 pt1, Vector3 pt2, Vector3 pt3, float eps) {
		if (AlmostColinear(pt1, pt2, pt3, eps)) {
			return Vector4.zero;
		}
		Vector3 normal = CalcNormal(pt1, pt2, pt3);
		float dist = Vector3.Dot(pt1, normal);
		// Flipping keeps w = -dist at or below zero, so ApplyPlaneEqn at the origin is never
		// positive. For a normal (0, -1, 0) through pt1 (0, 5, 0), dist is -5, so the normal flips
		// to (0, 1, 0) and the result is (0, 1, 0, -5).
		if (dist < 0d) {
			normal = -normal;
			dist = -dist;
		}
		return new Vector4(normal.x, normal.y, normal.z, -dist);
	}

	public static Vector4 CalcPlaneEqn(LinkedList<Vector3> poly, float eps) {
		// Uses only the first three nodes, so the list needs at least three; if those three are
		// collinear the result is zero regardless of later points.
		var n = poly.First;
		return CalcPlaneEqn(n.Value, n.Next.Value, n.Next.Next.Value, eps);
	}

	public static float ApplyPlaneEqn(Vector3 pt, Vector4 planeEqn) {
		// The Vector4 converts to a Vector3 here, dropping w, which is then added back. The sign
		// shows which side of the plane pt lies on.
		return Vector3.Dot(pt, planeEqn) + planeEqn.w;
	}

	/// <summary>
	/// Axis arguments are component indices 0 to 2. Given two coordinates, this solves the plane
	/// for the third. For plane (0, 1, 0, -5) with xAxis 0, yAxis 2 and zAxis 1, the solved
	/// coordinate is 5. A zero coefficient on zAxis makes the float division yield infinity or NaN.
	/// </summary>
	public static Vector3 FindPtInPlane(int xAxis, int yAxis, int zAxis, float x, float y, Vector4 planeEqn) {
		Vector3 pt = Vector3.zero;
		pt[xAxis] = x;
		pt[yAxis] = y;
		pt[zAxis] = -(planeEqn[xAxis] * x + planeEqn[yAxis] * y + planeEqn.w) / planeEqn[zAxis];
		return pt;
	}

	public static float FindHeightOfPlaneXZ(float x, float z, Vector4 planeEqn) {
		// Solves a*x + b*y + c*z + d = 0 for y; a plane with y coefficient 0 gives infinity or
		// NaN.
		return -(planeEqn.x * x + planeEqn.z * z + planeEqn.w) / planeEqn.y;
	}

	/// <summary>
	/// A segment shorter than eps counts as a point, equal to start. Otherwise pt must be within
	/// eps of the line across it, and its projection must fall within eps of [0, length]. For start
	/// (0, 0) and end (4, 0), (2, 0) passes, while (5, 0) fails with an along value of 5.
	/// </summary>
	public static bool IsPointOnLine(Vector2 pt, Vector2 start, Vector2 end, float eps = 0.001f) {
		Vector2 segment = end - start;
		float segmentLength = segment.magnitude;
		if (AlmostZero(segmentLength, eps)) {
			return AlmostEqual(pt, start, eps);
		}

		// Normalising makes both dot products lengths in the same units as eps.
		segment /= segmentLength;

		Vector2 normal = Utils.Clock90(segment);

		if (!AlmostZero(Vector2.Dot(pt - start, normal), eps)) {
			return false;
		}

		float alongDot = Vector2.Dot(pt - start, segment);
		return alongDot >= -eps && alongDot <= segmentLength + eps;
	}

	public static bool IsPointOnLineXZ(Vector3 pt, Vector3 start, Vector3 end, float eps = 0.001f) {
		return IsPointOnLine(To2D(pt), To2D(start), To2D(end), eps);
	}

	/// <summary>
	/// Returns Touching when a hit lies within eps of an endpoint of either segment, or when a
	/// degenerate segment lies on the other. Returns Intersecting when the hit is strictly inside
	/// both segments, or when collinear segments overlap by more than a point.
	/// </summary>
	public static IsectType IsectLineSegments(
		out Vector2 isectPt,
		Vector2 start, Vector2 end,
		Vector2 start2, Vector2 end2,
		float eps = 0.001f
	) {
		Vector2 line = end - start;
		Vector2 line2 = end2 - start2;

		float lineLength = line.magnitude;
		float line2Length = line2.magnitude;

		// A zero-length segment is tested as a point against the other segment, and that point is
		// reported as isectPt.
		if (AlmostZero(lineLength, eps)) {
			isectPt = start;
			if (IsPointOnLine(start, start2, end2, eps)) {
				return IsectType.Touching;
			}
			return IsectType.Miss;
		}

		if (AlmostZero(line2Length, eps)) {
			isectPt = start2;
			if (IsPointOnLine(start2, start, end, eps)) {
				return IsectType.Touching;
			}
			return IsectType.Miss;
		}

		line /= lineLength;
		line2 /= line2Length;

		// The ray hit is on both infinite lines; because the directions are unit length, dot and
		// dot2 are distances from each start. For (0,0)-(4,0) against (2,-1)-(2,3) the hit is
		// (2,0) with dot 2 and dot2 1, so Intersecting. Moving the second segment to x = 4 gives
		// dot 4, so Touching.
		if (IsectRays(out isectPt, start, line, start2, line2, eps)) {
			float dot = Vector2.Dot(isectPt - start, line);
			if (dot < -eps || dot > lineLength + eps) {
				return IsectType.Miss;
			}
			float dot2 = Vector2.Dot(isectPt - start2, line2);
			if (dot2 < -eps || dot2 > line2Length + eps) {
				return IsectType.Miss;
			}

			if (dot > eps && dot < lineLength - eps && dot2 > eps && dot2 < line2Length - eps) {
				return IsectType.Intersecting;
			}
			return IsectType.Touching;
		}

		// Only reached for parallel directions: a non-zero perpendicular offset of start2 means
		// the lines are distinct and cannot meet.
		Vector2 normal = Clock90(line);

		if (!AlmostZero(Vector2.Dot(start2 - start, normal), eps)) {
			return IsectType.Miss;
		}

		// Projects both ends of the collinear second segment onto the first and orders them so
		// line2Dot <= endDot.
		float line2Dot = Vector2.Dot(start2 - start, line);
		float endDot = Vector2.Dot(end2 - start, line);
		if (endDot < line2Dot) {
			Swap(ref line2Dot, ref endDot);
		}

		if (endDot < -eps || line2Dot > lineLength + eps) {
			return IsectType.Miss;
		}
		// The overlap reaches only the first segment's start within eps, so the segments just
		// touch there; the next check handles the end.
		if (endDot <= eps) {
			isectPt = start;
			return IsectType.Touching;
		}
		if (line2Dot >= lineLength - eps) {
			isectPt = end;
			return IsectType.Touching;
		}

		// Reports the midpoint of the overlap clamped to [0, lineLength]. For (0,0)-(4,0) and
		// (2,0)-(6,0) the overlap is [2, 4], giving (3, 0).
		isectPt = start + (Mathf.Max(0f, line2Dot) + Mathf.Min(lineLength, endDot)) / 2f * line;
		return IsectType.Intersecting;
	}

	public static IsectType IsectLineSegmentsXZ(
		out Vector3 isectPt,
		Vector3 start, Vector3 end,
		Vector3 start2, Vector3 end2,
		float eps = 0.001f
	) {
		IsectType result = IsectLineSegments(out Vector2 xsec2, To2D(start), To2D(end), To2D(start2), To2D(end2), eps);
		// The result's y is copied from start.y, not interpolated.
		isectPt = To3D(xsec2, start.y);
		return result;
	}

	/// <summary>
	/// Treats both rays as infinite lines, so hits behind pt or pt2 are returned too. It solves the
	/// two line equations by Cramer's rule. For pt (1,·,2) with dir +X, and pt2 (3,·,0) with dir
	/// +Z, denom is 1 and the hit is (3, pt.y, 2).
	/// </summary>
	public static bool IsectRaysXZ(
		out Vector3 isectPt,
		Vector3 pt, Vector3 dir,
		Vector3 pt2, Vector3 dir2,
		float eps = 0.001f
	) {
		if (AlmostParallel(To2D(dir), To2D(dir2), eps)) {
			isectPt = Vector3.zero;
			return false;
		}
		Vector3 eqn = LineEqnFromRayXZ(pt, dir);
		Vector3 eqn2 = LineEqnFromRayXZ(pt2, dir2);
		float denom = eqn.x * eqn2.y - eqn2.x * eqn.y;
		isectPt.x = (eqn.y * eqn2.z - eqn2.y * eqn.z) / denom;
		isectPt.z = (eqn2.x * eqn.z - eqn.x * eqn2.z) / denom;
		isectPt.y = pt.y;
		return true;
	}

	public static bool IsectRays(out Vector2 isectPt, Vector2 pt, Vector2 dir, Vector2 pt2, Vector2 dir2, float eps = mmEps) {
		isectPt = Vector2.zero;
		// The directions are local copies, so normalising here does not affect the caller; it
		// makes the parallel tolerance independent of their lengths.
		dir.Normalize();
		dir2.Normalize();
		if (AlmostParallel(dir, dir2, eps)) {
			// On parallel input isectPt stays Vector2.zero. Hits are on the infinite lines, so
			// callers filter by distance along each direction.
			return false;
		}
		var eqn = LineEqnFromRay(pt, dir);
		var eqn2 = LineEqnFromRay(pt2, dir2);

		float denom = eqn.x * eqn2.y - eqn2.x * eqn.y;
		isectPt.x = (eqn.y * eqn2.z - eqn2.y * eqn.z) / denom;
		isectPt.y = (eqn2.x * eqn.z - eqn.x * eqn2.z) / denom;
		return true;
	}

	// see https://stackoverflow.com/questions/27546350/how-to-calculate-the-intersection-point-of-the-two-lines
	/// <returns>null if segments are parallel</returns>
	public static Vector2? GetLineIntersectionPoint(Vector2 point1A, Vector2 point1B, Vector2 point2A, Vector2 point2B) {
		// first line coordinates and equation
		float point1ToY = point1B.y - point1A.y;
		// These are the lines through the given points, not the segments, so the point may lie
		// outside both. Only an exact zero delta counts as parallel; nearly parallel lines give
		// very distant points.
		float point1ToX = point1A.x - point1B.x;
		float cl1 = point1ToY * point1A.x + point1ToX * point1A.y;
		// second line coordinates and equation
		float point2ToY = point2B.y - point2A.y;
		float point2ToX = point2A.x - point2B.x;
		float cl2 = point2ToY * point2A.x + point2ToX * point2A.y;
		// calculate intersection point
		float delta = point1ToY * point2ToX - point2ToY * point1ToX;
		if (delta == 0f) {
			// segments are parallel
			return null;
		} else {
			return new Vector2((point2ToX * cl1 - point1ToX * cl2) / delta, (point1ToY * cl2 - point2ToY * cl1) / delta);
		}
	}

	/// <summary>
	/// Finds the nearest edge crossed by the segment from pt to endPt. Hits closer than 2*eps to pt
	/// are skipped, so a start on the boundary does not hit itself. On a miss isectPt is
	/// Vector2.zero and edgeIdx keeps its incoming value.
	/// </summary>
	public static bool IsectLineAndPoly(out Vector2 isectPt, ref int edgeIdx, Vector2 pt, Vector2 endPt, Vector2[] poly, bool turnRightOnly = false, float eps = 0.001f) {
		Vector2 xsec;
		Vector2 isectPos = Vector2.zero;
		float segLen;
		float touchFirstEps = eps * 2f;			//must cross beyond twice this eps
		float nearestT1 = float.MaxValue;		//find just the nearest in dir of ray
		float startT1;
		float t2;								//distance along poly seg t2
		Vector2 ptToEnd = endPt - pt;
		float rayLen = ptToEnd.magnitude;
		ptToEnd /= rayLen;
		int minEdgeIdx = -1;
		// Edge i runs from poly[i] to poly[IncMod(i, poly.Length)], and the whole edge array is
		// scanned.
		for (int i = 0; i < poly.Length; i++) {
			int j = IncMod(i, poly.Length);
			Vector2 seg = poly[j] - poly[i];
			if (turnRightOnly && !IsClockwise(ptToEnd, seg)) {
				continue;
			}
			segLen = seg.magnitude;
			seg /= segLen;
			if (IsectRays(out xsec, pt, ptToEnd, poly[i], seg, eps)) {
				t2 = Vector2.Dot(xsec - poly[i], seg);
				if (t2 < -eps || t2 > segLen + eps) {
					continue;	// not on segment i j
				}

				startT1 = Vector2.Dot(xsec - pt, ptToEnd);
				if (startT1 < touchFirstEps || startT1 >= nearestT1 || startT1 > rayLen + eps) {
					continue;   // skip if not beyond the start, not nearer than a hit found earlier, or beyond the end
				}

				// we've hit the poly
				if (t2 <= eps) {
					// Only one snap applies, vertex before ray end, so the returned point equals
					// an existing vertex or endPt exactly instead of a nearby float.
					xsec = poly[i];
				} else if (t2 >= segLen - eps) {
					xsec = poly[j];
				} else if (startT1 >= rayLen - eps) {
					xsec = endPt;
				}

				// The strict comparison above means a later edge at the same distance does not
				// replace an earlier one.
				nearestT1 = startT1;
				isectPos = xsec;
				minEdgeIdx = i;
			}
		}

		isectPt = isectPos;
		if (minEdgeIdx < 0) {
			return false;
		}
		edgeIdx = minEdgeIdx;
		return true;
	}

	public static bool IsectLineAndPoly(out Vector2 isectPt, ref LinkedListNode<Vector2> node, Vector2 pt, Vector2 endPt, LinkedList<Vector2> poly, bool turnRightOnly = false, float eps = 0.001f) {
		// The list is copied to an array; node is replaced only on a hit, with the node at the
		// edge's start index.
		var polyArray = poly.ToArray();
		int idx = 0;
		bool hit = IsectLineAndPoly(out isectPt, ref idx, pt, endPt, polyArray, turnRightOnly, eps);
		if (hit) {
			node = GetNodeAt(poly, idx);
		}
		return hit;
	}

	/// <summary>
	/// Runs the 2D polygon search, then fills in the hit's y and values. Each comes from either the
	/// probing line pt to endPt or the hit edge, depending on the flags. On a miss, neither y nor
	/// values is interpolated.
	/// </summary>
	public static bool IsectLineAndPolyXZ(out PolygonPt isectPt, ref int edgeIdx, PolygonPt pt, PolygonPt endPt, PolygonPt[] poly, bool interpolateYUsingLine, bool interpolateValuesUsingLine, bool turnRightOnly, float eps = 0.001f) {
		var pt2d = To2D(pt.pt);
		var endPt2d = To2D(endPt.pt);
		var poly2d = To2D(poly);
		bool hit = IsectLineAndPoly(out Vector2 xsec, ref edgeIdx, pt2d, endPt2d, poly2d, turnRightOnly, eps);
		float isectY = pt.y;
		isectPt = new PolygonPt(To3D(xsec, 0f), true, null);
		if (hit) {
			// The flag comes from the edge's starting vertex.
			isectPt.isOrigEdge = poly[edgeIdx].isOrigEdge;

			//Interp y
			if (interpolateYUsingLine) {
				float t = Ratio(xsec, pt2d, endPt2d);
				isectY = Interp(pt.y, endPt.y, t);
				// Snapping to within eps keeps y exactly equal to an endpoint's y; if both are
				// within eps, endPt's y wins because it is checked last.
				if (AlmostEqual(isectY, pt.y, eps)) {
					isectY = pt.y;
				}
				if (AlmostEqual(isectY, endPt.y, eps)) {
					isectY = endPt.y;
				}
				isectPt.pt.y = isectY;
			} else {
				var edgePtI = edgeIdx;
				var edgePtJ = IncMod(edgePtI, poly.Length);
				float t = Ratio(xsec, poly2d[edgePtI], poly2d[edgePtJ]);
				var edgePtS = poly[edgePtI];
				var edgePtE = poly[edgePtJ];
				isectY = Interp(edgePtS.y, edgePtE.y, t);
				if (AlmostEqual(isectY, edgePtS.y, eps)) {
					isectY = edgePtS.y;
				}
				if (AlmostEqual(isectY, edgePtE.y, eps)) {
					isectY = edgePtE.y;
				}
				isectPt.pt.y = isectY;
			}

			//Interp values
			if (interpolateValuesUsingLine) {
				if (pt.values != null && endPt.values != null) {
					float t = Ratio(xsec, pt2d, endPt2d);
					// Values are interpolated only when both sides have arrays, and only up to the
					// shorter length; extra trailing values are dropped.
					int count = Mathf.Min(pt.values.Length, endPt.values.Length);
					isectPt.values = new float[count];
					for (int i = 0; i < count; i++) {
						isectPt.values[i] = Interp(pt.values[i], endPt.values[i], t);
					}
				}
			} else {
				var edgePtI = edgeIdx;
				var edgePtJ = IncMod(edgePtI, poly.Length);
				var edgePtS = poly[edgePtI];
				var edgePtE = poly[edgePtJ];
				float t = Ratio(xsec, poly2d[edgePtI], poly2d[edgePtJ]);
				if (edgePtS.values != null && edgePtE.values != null) {
					int count = Mathf.Min(edgePtS.values.Length, edgePtE.values.Length);
					isectPt.values = new float[count];
					for (int i = 0; i < count; i++) {
						isectPt.values[i] = Interp(edgePtS.values[i], edgePtE.values[i], t);
					}
				}
			}
		}
		return hit;
	}

	public static bool IsectLineAndPolyXZ(out PolygonPt isectPt, ref LinkedListNode<PolygonPt> node, PolygonPt pt, PolygonPt endPt, LinkedList<PolygonPt> poly, bool interpolateYUsingLine, bool interpolateValuesUsingLine, bool turnRightOnly, float eps = 0.001f) {
		// Node is replaced only on a hit, with the node at the hit edge's start index.
		var polyArray = poly.ToArray();
		int idx = GetIndex(poly, node);
		bool hit = IsectLineAndPolyXZ(out isectPt, ref idx, pt, endPt, polyArray, interpolateYUsingLine, interpolateValuesUsingLine, turnRightOnly, eps);
		if (hit) {
			node = GetNodeAt(poly, idx);
		}
		return hit;
	}
	/// <summary>
	/// Returns true as soon as any vertex of either polygon is IN or ON the other per PtInPolygon.
	/// For example, a square lying inside a larger one gives true on its first vertex, and two
	/// empty arrays give false.
	/// </summary>
	public static bool PolygonsIntersect(Vector2[] polygon1, Vector2[] polygon2, float tolerance = 0) {
		var currPoly = polygon1;
		var otherPoly = polygon2;
		// loop through polygons twice
		for (var i = 0; i < 2; i++) {
			for (var j = 0; j < currPoly.Length; j++) {
				// determine whether we're OUT or ON the other polygon now
				var pip = PtInPolygon(currPoly[j], otherPoly, tolerance);
				// we found a pt not OUT -- they must intersect
				if (pip != InOutEnum.OUT) {
					return true;
				}
			}

			// The second pass swaps roles to test the other polygon's vertices.
			currPoly = polygon2;
			otherPoly = polygon1;
		}

		return false;
	}

	/// returns true if all points of one polygon are IN or ON the other polygon
	public static bool PolygonsOverlapCompletely(Vector2[] polygon1, Vector2[] polygon2, float tolerance = 0) {
		// loop through polygons twice
		for (var i = 0; i < 2; i++) {
			// On the first pass, one outside vertex only ends that pass and the roles swap. On the
			// second pass it returns false. So a large polygon given first, with a small one
			// inside it, still returns true.
			bool allInside = true;
			for (var ci = 0; ci < polygon1.Length; ci++) {
				// determine whether we're OUT or ON the other polygon now
				var pip = PtInPolygon(polygon1[ci], polygon2, tolerance);
				// we found this pt is outside -- we are done with this iteration
				if (pip == InOutEnum.OUT) {
					// so try the other polygon if it's the first iteration
					if (i == 0) {
						allInside = false;
						break;
					}
					// polys don't overlap compleltely
					return false;
				}
			}
			if (allInside) {
				return true;
			}
			// Swaps the local references only; the caller's arrays are unchanged.
			Vector2[] tmp = polygon1;
			polygon1 = polygon2;
			polygon2 = tmp;
		}
		return true;
	}

	public static bool HasBit(int bits, int testBit) {
		// Same test as HasAnyBit: true if the masks share any bit, and false when testBit is 0.
		return (bits & testBit) != 0;
	}

	public static bool HasAnyBit(int bits, int testBits) {
		return (bits & testBits) != 0;
	}

	public static bool HasAllBits(int bits, int testBits) {
		// A zero mask always passes. For bits 0b101 and testBits 0b110, HasAnyBit is true but this
		// is false.
		return (bits & testBits) == testBits;
	}

	public static int ClearBits(int origBits, int bitsToClear) {
		return origBits & ~bitsToClear;
	}

	public static void ClearBits(ref int origBits, int bitsToClear) {
		origBits = origBits & ~bitsToClear;
	}

	public static int SetBits(int origBits, int bitsToSet) {
		return origBits | bitsToSet;
	}

	public static void SetBits(ref int origBits, int bitsToSet) {
		origBits = origBits | bitsToSet;
	}

	public static int SetBitsTo(int origBits, int bitsToSet, bool on) {
		if (on) {
			return SetBits(origBits, bitsToSet);
		}
		return ClearBits(origBits, bitsToSet);
	}

	public static void SetBitsTo(ref int origBits, int bitsToSet, bool on) {
		if (on) {
			SetBits(ref origBits, bitsToSet);
		} else {
			ClearBits(ref origBits, bitsToSet);
		}
	}

	/// case-insensitive equivalent of <code>0 == strcmp(str, str2)</code>
	public static bool StrSame(string str, string str2) {
		// The static string.Equals treats two nulls as equal and one null as unequal.
		return string.Equals(str, str2, StringComparison.OrdinalIgnoreCase);
	}

	/// case-insensitive equivalent of <code>0 == strncmp(str1, str2, len)</code>
	public static bool StrNSame(string str, string str2, int len) {
		// Compares prefixes of up to len characters, taking a shorter string whole. For "HELLO
		// world" against "hello" with len 5, the result is true, while "ab" against "abc" with len
		// 3 is false. Null strings throw.
		return string.Equals(str.Substring(0, Mathf.Min(len, str.Length)), str2.Substring(0, Mathf.Min(len, str2.Length)), StringComparison.OrdinalIgnoreCase);
	}

	/// same as <code>StrNSame(str, str2, str2.Length)</code>
	public static bool StrNSame(string str, string str2) {
		// True when str starts with str2 ignoring case, for example "Texture2D" with "tex"; false
		// when str is shorter.
		return StrNSame(str, str2, str2.Length);
	}

	public static bool StrEndsWith(string str, string suffix) {
		// For "File.OBJ" with suffix ".obj" this compares "OBJ"-ending tail "OBJ" plus dot, giving
		// true.
		int i1 = str.Length;
		int i2 = suffix.Length;
		if (i2 > i1) {
			return false;
		}
		return StrSame(str.Substring(i1 - i2), suffix);
	}

	/// returns position after <code>expected</code>, or -1 if not found
	public static int SkipExpected(string str, int i, string expected) {
		// For "Scale 2" at i 0 with "scale" this returns 5; any mismatch or overrun returns -1
		// without throwing.
		int l = expected.Length;
		if (i + l > str.Length) {
			return -1;
		}
		if (!string.Equals(str.Substring(i, l), expected, StringComparison.OrdinalIgnoreCase)) {
			return -1;
		}
		return i + l;
	}
	public static int SkipSpace(string line, int i = 0) {
		// Each Skip helper returns line.Length when it runs out of input, so callers must compare
		// against the length before indexing.
		while (i < line.Length && char.IsWhiteSpace(line[i])) {
			i++;
		}
		return i;
	}
	public static int SkipToSpace(string line, int i) {
		while (i < line.Length && !char.IsWhiteSpace(line[i])) {
			i++;
		}
		return i;
	}

	public static int SkipDigits(string line, int i) {
		while (i < line.Length && char.IsDigit(line[i])) {
			i++;
		}
		return i;
	}

	public static int SkipToDigit(string line, int i) {
		while (i < line.Length && !char.IsDigit(line[i])) {
			i++;
		}
		return i;
	}

	public static int ReadInt(string line, ref int i) {
		int i1 = i;
		// Expects i to index a character of line. With no sign or digit at i it returns 0 and
		// leaves i unchanged. For "x=-42;" at i 2 it returns -42 and leaves i at 5; values outside
		// int range make int.Parse throw.
		if (line[i] == '-' || line[i] == '+') {
			i++;
		}
		i = SkipDigits(line, i);
		if (i == i1) {
			return 0;
		}
		return int.Parse(line.Substring(i1, i - i1));
	}
	public static int ReadInt(string str) {
		// Null or empty gives 0; other text goes straight to int.Parse.
		if (string.IsNullOrEmpty(str)) {
			return 0;
		}
		return int.Parse(str);
	}

	public static float ReadFloat(string line, ref int i) {
		int i1 = i;
		// Consumes a run of digits, '-' and '.', so "12.5,3" at i 0 yields 12.5 with i at 4.
		// Exponents and '+' stop the run, and a run such as "1-2" is passed whole to float.Parse,
		// which throws.
		while (
			i < line.Length &&
			(
				char.IsDigit(line[i]) ||
				line[i] == '-' ||
				line[i] == '.'
			)
		) {
			i++;
		}
		if (i == i1) {
			return 0;
		}
		// Invariant culture keeps '.' as the decimal point under any system locale.
		return float.Parse(line.Substring(i1, i - i1), System.Globalization.CultureInfo.InvariantCulture);
	}
	public static float ReadFloat(string str) {
		if (string.IsNullOrEmpty(str)) {
			return 0;
		}
		return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Parentheses and commas are optional, so both "(1, 2.5, -3)" and "1 2 3" parse. A missing
	/// component reads as 0, and i ends after the closing parenthesis when one is present.
	/// </summary>
	public static Vector3 ReadVector3(string line, ref int i) {
		bool paren = false;
		i = SkipSpace(line, i);
		if (i < line.Length && line[i] == '(') {
			paren = true;
			i++;
		}
		Vector3 res = Vector3.zero;
		i = SkipSpace(line, i);
		res.x = ReadFloat(line, ref i);
		i = SkipSpace(line, i);
		if (i < line.Length && line[i] == ',') {
			i++;
		}
		i = SkipSpace(line, i);
		res.y = ReadFloat(line, ref i);
		i = SkipSpace(line, i);
		if (i < line.Length && line[i] == ',') {
			i++;
		}
		i = SkipSpace(line, i);
		res.z = ReadFloat(line, ref i);
		if (paren) {
			i = SkipSpace(line, i);
			if (i < line.Length && line[i] == ')') {
				i++;
			}
		}
		return res;
	}

	public static string ReadString(string line, ref int i, string stopChars = null) {
		int i1 = SkipSpace(line, i);
		if (i1 >= line.Length) {
			return "";
		}
		// A quoted string returns the raw text between the quotes, with backslash pairs kept as
		// written; the backslash only stops an escaped quote from ending it. i ends after the
		// closing quote.
		if (line[i1] == '"') {
			i1++;
			i = i1;
			while (i < line.Length && line[i] != '"') {
				if (line[i] == '\\' && i + 1 < line.Length) {
					i++;
				}
				i++;
			}
			var i2 = i;
			if (i < line.Length && line[i] == '"') {
				i++;
			}
			return line.Substring(i1, i2 - i1);
		} else {
			// With no stopChars the rest of the line is returned without moving i.
			if (string.IsNullOrEmpty(stopChars)) {
				return line.Substring(i1);
			}
			i = i1;
			// The stop character is left unconsumed at i; for " red, blue" with stopChars "," the
			// result is "red".
			while (i < line.Length && stopChars.IndexOf(line[i]) < 0) {
				i++;
			}
			return line.Substring(i1, i - i1);
		}
	}

	public static int SkipTo(string str, int i, string stopChars) {
		// Returns the index of the first character found in stopChars, or str.Length if none
		// appears.
		for (; i < str.Length; i++) {
			for (int j = 0; j < stopChars.Length; j++) {
				if (str[i] == stopChars[j]) {
					return i;
				}
			}
		}
		return i;
	}

	public static string EscapeForWWW(string url) {
		// Only spaces are encoded.
		return url.Replace(" ", "%20");
	}

	public static Material GetSafeMaterial(this Material material) {
		return material;
	}

	public static Color GetEmission(Material material) {
		// Unity's bool conversion makes a null or destroyed material report black, as does one
		// with the keyword off or without the property.
		if (material && material.IsKeywordEnabled("_EMISSION") && material.HasProperty("_EmissionColor")) {
			return material.GetColor("_EmissionColor");
		}
		return Color.black;
	}

	public static void SetEmission(Material material, Color emission) {

		if (material && material.HasProperty("_EmissionColor")) { 
			// Black turns the keyword off, but the color is still written so later reads see it.
			if (emission == Color.black) {
				material.DisableKeyword("_EMISSION");
			} else {
				material.EnableKeyword("_EMISSION");
			}
			material.SetColor("_EmissionColor", emission);
		}
	}

	/// <summary>
	/// Compares shader, color (unless ignoreColor), main texture with offset and scale, bump map
	/// and scale, metallic, glossiness, emission and GI flags. For each property, both materials
	/// must either have or lack it, and float values must match exactly. Two null materials compare
	/// equal.
	/// </summary>
	public static bool CompareMaterialProperties(Material m1, Material m2, bool ignoreColor = false, bool m1MayEmit = true) {
		if (m1 == null || m2 == null) {
			return m1 == m2;
		}
		if (m1 == m2) {
			return true;
		}
		if (m1.shader != m2.shader) {
			return false;
		}
		if (!ignoreColor) {
			if (m1.HasProperty("_Color") != m2.HasProperty("_Color")) {
				return false;
			}
			if (m1.HasProperty("_Color")) {
				if (m1.color != m2.color) {
					return false;
				}
			}
		}

		if (m1.HasProperty("_MainTex") != m2.HasProperty("_MainTex")) {
			return false;
		}
		if (m1.HasProperty("_MainTex")) {
			if (m1.mainTexture != m2.mainTexture ||
				m1.mainTextureOffset != m2.mainTextureOffset ||
				m1.mainTextureScale != m2.mainTextureScale
			) {
				return false;
			}
		}

		// -----

		if (m1.HasProperty("_BumpMap") != m2.HasProperty("_BumpMap")) {
			return false;
		}
		if (m1.HasProperty("_BumpMap")) {
			if (m1.GetTexture("_BumpMap") != m2.GetTexture("_BumpMap")) {
				return false;
			}
		}

		if (m1.HasProperty("_BumpScale") != m2.HasProperty("_BumpScale")) {
			return false;
		}
		if (m1.HasProperty("_BumpScale")) {
			if (m1.GetFloat("_BumpScale") != m2.GetFloat("_BumpScale")) {
				return false;
			}
		}

		// -----

		if (m1.HasProperty("_Metallic") != m2.HasProperty("_Metallic")) {
			return false;
		}
		if (m1.HasProperty("_Metallic")) {
			if (m1.GetFloat("_Metallic") != m2.GetFloat("_Metallic")) {
				return false;
			}
		}

		// -----

		if (m1.HasProperty("_Glossiness") != m2.HasProperty("_Glossiness")) {
			return false;
		}
		if (m1.HasProperty("_Glossiness")) {
			if (m1.GetFloat("_Glossiness") != m2.GetFloat("_Glossiness")) {
				return false;
			}
		}

		// -----

		Color em1 = GetEmission(m1);
		Color em2 = GetEmission(m2);
		// With m1MayEmit false, m2's emission is ignored, but m1 must not emit. So m1 black with
		// m2 red passes here, while m1 red fails in both modes against a black m2.
		if (m1MayEmit && em1 != em2) {
			return false;
		}
		if (!m1MayEmit && em1 != Color.black) {
			return false;
		}

		if (m1.globalIlluminationFlags != m2.globalIlluminationFlags) {
			return false;
		}

		return true;
	}

	static IEnumerator CallMethodNextFrameCoroutine(Action method) {
		// Yielding null resumes on the next frame, after which the method runs once.
		yield return null;
		method();
	}
	public static void CallMethodNextFrame(MonoBehaviour monoCoroutineCaller, Action method) {
		// Null arguments return silently; the coroutine belongs to the caller, so it stops if that
		// behaviour is destroyed or its object is deactivated.
		if (monoCoroutineCaller == null || method == null) {
			return;
		}
		monoCoroutineCaller.StartCoroutine(Utils.CallMethodNextFrameCoroutine(method));
	}
	static IEnumerator CallMethodAfterDelayCoroutine(Action method, float dur) {
		// Time.deltaTime follows the time scale, so a time scale of 0 pauses the wait. A dur of 0
		// or less runs the method at once inside StartCoroutine; 0.5 seconds at 60 frames per
		// second takes about 30 frames.
		float t = 0f;
		while (t < dur) {
			t += Time.deltaTime;
			yield return null;
		}
		method();
	}
	public static void CallMethodAfterDelay(this MonoBehaviour monoCoroutineCaller, Action method, float dur) {
		if (monoCoroutineCaller == null || method == null) {
			return;
		}
		monoCoroutineCaller.StartCoroutine(Utils.CallMethodAfterDelayCoroutine(method, dur));
	}
	static IEnumerator CallMethodWhenConditionIsMetCoroutine(Action method, Func<bool> condition) {
		// The condition is first checked when the coroutine starts and then once per frame; a true
		// result at the start runs the method immediately.
		while (!condition()) {
			yield return null;
		}
		method();
	}
	public static void CallMethodWhenConditionIsMet(MonoBehaviour monoCoroutineCaller, Action method, Func<bool> condition) {
		if (monoCoroutineCaller == null || method == null) {
			return;
		}
		monoCoroutineCaller.StartCoroutine(Utils.CallMethodWhenConditionIsMetCoroutine(method, condition));
	}
	public static void CallMethodNextFrame(Action method) {
		// Hosts the coroutine on a MonoBehaviour on CameraController.self's object, and only logs
		// an error when either is missing.
		var cam = CameraController.self;
		if (cam == null) {
			Debug.LogError("CallMethodNextFrame Exception: Camera.main is null.");
			return;
		}
		var coroutineCaller = cam.GetComponent<MonoBehaviour>();
		if (coroutineCaller == null) {
			Debug.LogError("CallMethodNextFrame Exception: No monobehaviour attached to Camera.main");
		} else {
			CallMethodNextFrame(coroutineCaller, method);
		}
	}
	public static void CallMethodWhenConditionIsMet(Action method, Func<bool> condition) {
		var cam = CameraController.self;
		if (cam == null) {
			Debug.LogError("CallMethodNextFrame Exception: Camera.main is null.");
			return;
		}
		var coroutineCaller = cam.GetComponent<MonoBehaviour>();
		if (coroutineCaller == null) {
			Debug.LogError("CallMethodWhenConditionIsMet Exception: No monobehaviour attached to Camera.main");
		} else {
			CallMethodWhenConditionIsMet(coroutineCaller, method, condition);
		}
	}

	public static Vector3 AddVector(Vector3 addend1, Vector3 addend2) {
		addend1.x += addend2.x;
		addend1.y += addend2.y;
		addend1.z += addend2.z;
		return addend1;
	}

	public static Vector3 SubtractVector(Vector3 minuend, Vector3 subtrahend) {
		minuend.x -= subtrahend.x;
		minuend.y -= subtrahend.y;
		minuend.z -= subtrahend.z;
		return minuend;
	}

	public static Vector3 ScalarMult(Vector3 vec, float mult) {
		vec.x *= mult;
		vec.y *= mult;
		vec.z *= mult;
		return vec;
	}

	public static Vector3 NormalizeVector(Vector3 vec) {
		// A zero vector divides 0 by 0, giving NaN components.
		float magnitude = Mathf.Sqrt(vec.x * vec.x + vec.y * vec.y + vec.z * vec.z);
		vec.x /= magnitude;
		vec.y /= magnitude;
		vec.z /= magnitude;
		return vec;
	}

	public static T FindObjectOfType<T>(string name) where T : Component {
		// FindObjectsOfType skips inactive objects; the first name match in its order is returned,
		// else null.
		foreach (T found in GameObject.FindObjectsOfType<T>()) {
			if (found.name == name) {
				return found;
			}
		}
		return null;
	}

	public static T GetComponentInChildren<T>(this Component component, string name) where T : Component {
		// Passing true includes inactive children, and the search also covers the component's own
		// object.
		foreach (T found in component.GetComponentsInChildren<T>(true)) {
			if (found.name == name) {
				return found;
			}
		}
		return null;
	}

	public static void SetRecursiveLayer(Transform target, int layer) {
		// Sets the layer on target and, depth first, on every descendant.
		target.gameObject.layer = layer;
		for (int i = 0; i < target.childCount; i++) {
			SetRecursiveLayer(target.GetChild(i), layer);
		}
	}

	public static void SetRecursiveLayer(Transform target, string layerName) {
		// An unknown name gives -1 from NameToLayer, which is passed on as the layer.
		int layer = LayerMask.NameToLayer(layerName);
		SetRecursiveLayer(target, layer);
	}

	public static bool DoLineSegmentsIntersect(
		Vector3 startLine1, Vector3 endLine2,
		Vector3 startLine3, Vector3 endLine4
	) {
		// Tests only a strict crossing in the XZ plane, ignoring y. Touching endpoints or
		// collinear overlap give false because each side test needs opposite signs.
		// (0,·,0)-(2,·,2) against (0,·,2)-(2,·,0) gives true.
		return
			ArePointsOnDifferentSides(startLine1, endLine2, startLine3, endLine4) &&
			ArePointsOnDifferentSides(startLine3, endLine4, startLine1, endLine2);
	}

	static bool ArePointsOnDifferentSides(Vector3 startLine, Vector3 endLine, Vector3 pt1, Vector3 pt2) {
		bool result = false;
		Vector3 Bsub1 = endLine - startLine;
		// Nk is perpendicular to the line in XZ, so the sign of each dot shows which side a point
		// is on. A product of 0 means a point lies on the line, which counts as the same side.
		Vector3 Nk = new Vector3(-Bsub1.z, 0f, Bsub1.x);
		float sig1 = Vector3.Dot(Nk, pt1 - startLine);
		float sig2 = Vector3.Dot(Nk, pt2 - startLine);
		if (sig1 * sig2 < 0) {
			result = true;
		}
		return result;
	}
}
