using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using DoubleType = System.Double;
using LongType = System.Int64;

public static partial class Utils {

#region Bounds box functions

	// Find a bounding box that spans all the meshes in the obj including children
	public static bool GetBBox(GameObject obj, out Vector3 min, out Vector3 max) {
		// GetComponentsInChildren also returns obj's own transform, so obj's renderer counts too.
		Transform[] tf = obj.GetComponentsInChildren<Transform>();

		InitMinMax(out min, out max);
		for (int i = 0; i < tf.Length; i++) {
			Transform t = tf[i];
			Renderer r = t.gameObject.GetComponent<Renderer>();
			if(r != null && !t.CompareTag("Highlight") && (r.bounds.size.x > 0 || r.bounds.size.y > 0 || r.bounds.size.z > 0)) { // weird renderer bug in Unity sometimes returns all bounds as 0 don't change this unless you look into it!
				StretchBBox(ref min, ref max, r.bounds.min);
				StretchBBox(ref min, ref max, r.bounds.max);
            }
        }
		// min.x still at float.MaxValue means no renderer bounds were added. The result is then
		// false, and min and max carry no box.
		return (min.x != float.MaxValue);
	}

	// Find bounding box for an array of vertices
	public static void GetBBox(out Vector3 min, out Vector3 max, Vector3[] verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector3 min, out Vector3 max, List<Vector3> verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector3 min, out Vector3 max, LinkedList<Vector3> verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector3 min, out Vector3 max, LinkedList<PolygonPt> verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v.pt);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector3 min, out Vector3 max, PolygonPt[] verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v.pt);
		}
	}

	// Find bounding box for an array of vertices
	public static void GetBBox(out Vector2 min, out Vector2 max, Vector2[] verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector2 min, out Vector2 max, List<Vector2> verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Find bounding box for a list of vertices
	public static void GetBBox(out Vector2 min, out Vector2 max, LinkedList<Vector2> verts) {
		InitMinMax(out min, out max);

		foreach(var v in verts) {
			StretchBBox(ref min, ref max, v);
		}
	}

	// Stretch a min and max so that they are bounded by the given point
	public static void StretchMinMax(ref float min, ref float max, float val) {
		if(val < min)
			min = val;
		if(val > max)
			max = val;
	}

	// Stretch a min and max bounding box so that it is bounded by the given point
	public static void StretchBBox(ref Vector3 min, ref Vector3 max, Vector3 pt) {
		StretchMinMax(ref min.x, ref max.x, pt.x);
		StretchMinMax(ref min.y, ref max.y, pt.y);
		StretchMinMax(ref min.z, ref max.z, pt.z);
	}
	public static void StretchBBox(ref Vector2 min, ref Vector2 max, Vector2 pt) {
		StretchMinMax(ref min.x, ref max.x, pt.x);
		StretchMinMax(ref min.y, ref max.y, pt.y);
	}

	// Return true if point is in bounding box
	public static bool PtInBBox(Vector2 pt, Vector2 min, Vector2 max) {
		return (min.x <= pt.x && min.y <= pt.y && max.x >= pt.x && max.y >= pt.y);
	}

	// Return true if bounding boxes are touching or overlap
	public static bool BBoxesTouch(Vector2 min, Vector2 max, Vector2 min2, Vector2 max2) {
		// Non-strict comparisons count boxes sharing only an edge or corner as touching.
		return (min.x <= max2.x && min.y <= max2.y && max.x >= min2.x && max.y >= min2.y);
	}

	// Return true if bounding boxes are touching or overlap, with an epsilon tolerance
	public static bool BBoxesTouch(Vector2 min, Vector2 max, Vector2 min2, Vector2 max2, float eps) {
		// eps widens each box, so gaps up to eps still count as touching.
		return (min.x <= max2.x + eps && min.y <= max2.y + eps && max.x >= min2.x - eps && max.y >= min2.y - eps);
	}

	// Return true if bounding boxes overlap
	public static bool BBoxesOverlap(Vector2 min, Vector2 max, Vector2 min2, Vector2 max2) {
		// The comparisons are strict, so boxes sharing only an edge do not overlap.
		return (min.x < max2.x && min.y < max2.y && max.x > min2.x && max.y > min2.y);
	}
	// Return true if bounding boxes overlap, with an epsilon tolerance
	public static bool BBoxesOverlap(Vector2 min, Vector2 max, Vector2 min2, Vector2 max2, float eps) {
		// eps shrinks the test, so the overlap must exceed eps on both axes.
		return (min.x < max2.x - eps && min.y < max2.y - eps && max.x > min2.x + eps && max.y > min2.y + eps);
	}
	// Return true if bounding boxes overlap in the xz plane, with an epsilon tolerance
	public static bool BBoxesOverlapXZ(Vector3 min, Vector3 max, Vector3 min2, Vector3 max2, float eps) {
		// y is ignored.
		return (min.x < max2.x - eps && min.z < max2.z - eps && max.x > min2.x + eps && max.z > min2.z + eps);
	}

	// Return true if bounding box completely contains box2
	public static bool BBoxContains(Vector2 min, Vector2 max, Vector2 min2, Vector2 max2) {
		// The test is strict on every side, so a box sharing an edge with box2 does not contain
		// it.
		return (min.x < min2.x && min.y < min2.y && max.x > max2.x && max.y > max2.y);
	}

	public static bool[] IsBothDirectionIsAllowedToResize(ObjectInfo objectInfo) {
		// Indices 0, 1 and 2 are the x, y and z axes. Each stays true unless both of its opposing
		// faces are disallowed.
		var ret = new bool[3];
		ret[0] = ret[1] = ret[2] = true;

		var cameraController = CameraController.self;
		var obj = objectInfo.transform;

		var scaleWidget = cameraController.scaleWidget;
		
		Vector3 outer_dir, axis;
		int dir;
		
		bool top = true;
		bool bottom = true;
		bool forward = true;
		bool backward = true;
		bool right = true;
		bool left = true;
		
		var faces = scaleWidget.faces;
		var sharedObjectInfo = ObjectIdMap.Find(objectInfo.gameObject);
		for(int j = 0; j < faces.Length; j++) {
			cameraController.scaleWidget.GetFaceWidgetInfo(j, out outer_dir, out axis, out dir, objectInfo.gameObject);
			if(!scaleWidget.IsDirectionAllowed(objectInfo, sharedObjectInfo, axis)) {
				// outer_dir must equal one of the six unit axes by Vector3 ==. Any other direction
				// leaves every flag set.
				if(outer_dir == Vector3.up)
					top = false;
				else if(outer_dir == Vector3.down)
					bottom = false;
				else if(outer_dir == Vector3.forward)
					forward = false;
				else if(outer_dir == Vector3.back)
					backward = false;
				else if(outer_dir == Vector3.right)
					right = false;
				else if(outer_dir == Vector3.left)
					left = false;
            }
		}

		if(!left && !right)
			ret[0] = false;
		if(!top && !bottom)
			ret[1] = false;
		if(!forward && !backward)
			ret[2] = false;

		return ret;
    }
#endregion

#region Collision and projection functions
	// Check if point is inside a polygon using even-odd rule and non-zero winding number rule
	public static InOutEnum PtInPolygon(Vector2 pos, Vector2[] poly, float eps=mmEps) {
		if(poly == null || poly.Length < 3)
			return InOutEnum.OUT; 

		// A ray is cast from pos toward +x. Each edge crossing it right of pos adds ±2 by the
		// edge's direction, and any nonzero total is IN, so overlapping loops of a
		// self-intersecting polygon count as inside.
		float x;
		int i;
		int j = poly.Length - 1;
		int wind = 0;
		int sign, prevSign;
		int add;
		Vector2 pt1;
		// Starting from the last vertex makes the first pair the closing edge.
		Vector2 pt2 = poly[j];
		sign = Sign(pt2.y - pos.y, eps);
		for(i = 0; i < poly.Length; i++) {
			pt1 = pt2;
			prevSign = sign;
			pt2 = poly[i];
			sign = Sign(pt2.y - pos.y, eps);
			// Only edges whose ends differ in side of the line y = pos.y (above, below, or on it
			// within eps) can cross the ray.
			if(sign != prevSign) { 
				// Edges with both ends left of pos cannot meet the ray, so the interpolation is
				// skipped.
				if(pt1.x >= pos.x - eps || pt2.x >= pos.x - eps) {
					x = Interp(pt1.x, pt2.x, pos.y, pt1.y, pt2.y);
					if(x >= pos.x - eps) {
						// A crossing within eps of pos means pos lies on the edge.
						if(x < pos.x + eps)
							return InOutEnum.TOUCHING;
						add = 2;
						// An end on the ray's line counts half. Two edges meeting at such a vertex
						// add 2 in total when the boundary passes through, and cancel when it only
						// touches and turns back.
						if(sign == 0 || prevSign == 0)
							add = 1;
						if(pt2.y < pt1.y)
							wind += add;
						else
							wind -= add;
					}
				}
			}
			else if(sign == 0 && pos.x >= Mathf.Min(pt1.x, pt2.x) - eps && pos.x <= Mathf.Max(pt1.x, pt2.x) + eps)
				return InOutEnum.TOUCHING; // on an edge along the ray
			j = i;
		}

		// For the square (0,0),(2,0),(2,2),(0,2) and pos (1,1), only the edge at x = 2 crosses,
		// going up, so wind is -2 and the result is IN.
		if(wind == 0)
			return InOutEnum.OUT;

		return InOutEnum.IN;
	}

	// Check if point is inside a polygon using linked list
	public static InOutEnum PtInPolygon(Vector2 pos, LinkedList<Vector2> poly, float eps=mmEps) {
		return PtInPolygon(pos, poly.ToArray(), eps);
	}

	// Check if point is inside a polygon projected in xz plane
	public static InOutEnum PtInPolygonXZ(Vector3 pos, Vector3[] poly, float eps=mmEps) {
		return PtInPolygon(To2D(pos), To2D(poly), eps);
	}

	// Check if point is inside a polygon using linked list, in xz plane
	public static InOutEnum PtInPolygonXZ(Vector3 pos, LinkedList<Vector3> poly, float eps=mmEps) {
		return PtInPolygonXZ(pos, poly.ToArray(), eps);
	}

	// Check if point is inside a polygon, in xz plane
	public static InOutEnum PtInPolygonXZ(Vector3 pos, LinkedList<PolygonPt> poly, float eps=mmEps) {
		return PtInPolygon(To2D(pos), To2D(poly), eps);
	}

	// Check if point is inside a polygon, in xz plane
	public static InOutEnum PtInPolygonXZ(Vector3 pos, PolygonPt[] poly, float eps=mmEps) {
		return PtInPolygonXZ(pos, ToVecArray(poly), eps);
	}

	// Check if 2d point is in a 3d mesh, assuming the mesh lies flat in the xy plane and ignoring z
	public static bool PtInFlatMesh(Vector2 pos, Mesh mesh, float eps=mmEps) {
		if(mesh == null)
			return false;

		int[] tris = mesh.triangles;
		int n = tris.Length;
		if(n < 3)
			return false;

		Vector2[] points = new Vector2[3];
		Vector3[] verts = mesh.vertices;
		for(int i = 2; i < n; i+=3) {
			points[0] = To2D(verts[tris[i - 2]]);
			points[1] = To2D(verts[tris[i - 1]]);
			points[2] = To2D(verts[tris[i]]);
			// TOUCHING counts as inside, so points on shared triangle edges are found.
			if(PtInPolygon(pos, points, mmEps) != InOutEnum.OUT)
				return true;
        }
		return false;
	}

	// Check if 3d point is in a 3d mesh, projected in the xz plane
	public static bool PtInMeshXZ(Vector3 pos, Mesh mesh, out float y, out Vector3 norm, float eps=mmEps) {
		y = 0;
		norm = Vector3.up;
		if(mesh == null)
			return false;

		int[] tris = mesh.triangles;
		int n = tris.Length;
		if(n < 3)
			return false;

		Vector3[] vecs = new Vector3[3];
		Vector3[] verts = mesh.vertices;
		for(int i = 2; i < n; i+=3) {
			vecs[0] = verts[tris[i - 2]];
			vecs[1] = verts[tris[i - 1]];
			vecs[2] = verts[tris[i]];
			// The first triangle in index order that contains pos supplies y and norm. On false
			// they stay 0 and up.
			if(IsPtInTriXZ(pos, vecs[0], vecs[1], vecs[2], out y)) {
				norm = CalcNormal(vecs[0], vecs[1], vecs[2]);
				return true;
            }
        }
		return false;
	}

	// Check if a 2D pixel point is inside a camera's view port
	public static bool PtInCameraView(Vector3 pixel, Camera cam) {
		// cam.rect is in viewport fractions, so it is scaled to pixels. For example, x 0.5 and
		// width 0.5 on a 1920-wide screen cover pixels 960 to 1920.
		Rect pxlRect = new Rect(cam.rect.x * Screen.width, cam.rect.y * Screen.height, cam.rect.width * Screen.width, cam.rect.height * Screen.height);
		return pxlRect.Contains(pixel);
	}

	// Find the centre of the largest triangle in this mesh
	public static Vector3 GetPtInFlatMesh(Mesh mesh, out Vector3 norm) {
		norm = Vector3.zero;
		if(mesh == null || mesh.triangles.Length < 3)
			return Vector3.zero;

		Vector3 d1, d2;
		float area;
		float maxArea = 0;
		int index;
		// If every triangle is degenerate, the first one is used.
		int i = 2;
		for(index = 2; index < mesh.triangles.Length; index+=3) {
			d1 = mesh.vertices[mesh.triangles[index - 1]] - mesh.vertices[mesh.triangles[index - 2]];
			d2 = mesh.vertices[mesh.triangles[index]] - mesh.vertices[mesh.triangles[index - 2]];
			d1 = Vector3.Cross(d1, d2);
			// The squared cross length orders triangles the same as area, without a square root.
			area = d1.sqrMagnitude;
			if(area > maxArea) {
				maxArea = area;
				i = index;
            }
        }

		var pt1 = mesh.vertices[mesh.triangles[i - 2]];
		var pt2 = mesh.vertices[mesh.triangles[i - 1]];
		var pt3 = mesh.vertices[mesh.triangles[i]];

		norm = CalcNormal(pt1, pt2, pt3);
		return (pt1 + pt2 + pt3)/3;
	}

	public static Vector3 GetPtInFlatMesh(Mesh mesh) {
		Vector3 unused;
		return GetPtInFlatMesh(mesh, out unused);
	}

	// Find the area of a flat mesh, projected in the xz plane
	public static float GetFlatMeshArea(this Mesh mesh) {
		if(mesh == null || mesh.triangles.Length < 3)
			return 0;

		Vector3 d1, d2;
		float area = 0;
		int index;
		for(index = 2; index < mesh.triangles.Length; index+=3) {
			d1 = mesh.vertices[mesh.triangles[index - 1]] - mesh.vertices[mesh.triangles[index - 2]];
			d2 = mesh.vertices[mesh.triangles[index]] - mesh.vertices[mesh.triangles[index - 2]];
			d1 = Vector3.Cross(d1, d2);
			// The y of the cross product is twice the triangle's signed area in xz. For example,
			// (0,0,0),(0,0,1),(1,0,0) gives y = 1, an area of 0.5. Triangles wound the other way
			// subtract.
			area += d1.y;
		}
		return area/2;
	}

	// Retrieve the closest point on a 2d line segment to a given point
	public static Vector2 ClosestPointOnLine(Vector2 start, Vector2 end, Vector2 pt) {
		var line = end - start;
		float lineMag = line.magnitude;
		line /= lineMag;

		// projection is the distance along the segment from start. Start (0,0), end (4,0) and pt
		// (5,3) give 5 ≥ 4, so end is returned.
		float projection = Vector2.Dot(pt - start, line);

		if(projection <= 0) // closest point is the start point
			return start;

		if(projection >= lineMag) // closest point is the end point
			return end;

		return start + projection * line;
	}

	// Test if a polygon is entirely behind a point along a direction
	public static bool IsEntirelyBehind(ref Vector2[] poly, Vector2 pt, Vector2 norm) {
		if(poly == null || poly.Length == 0)
			return false;

		float proj = Vector2.Dot(pt, norm) + mmEps; // must have epsilon tolerance to test for touching
		for(int i = 0; i < poly.Length; i++) {
			if(Vector2.Dot(poly[i], norm) >= proj)
				return false;
        }
		return true;
	}

	// Get the maximum point in a polygon along a direction
	public static int GetMaxPolygonPtIndex(ref Vector2[] poly, Vector2 dir) {
		if(poly == null || poly.Length == 0)
			return -1;

		float proj;
		float maxProj = Vector2.Dot(poly[0], dir);
		int i, maxI = 0;
		for(i = 1; i < poly.Length; i++) {
			proj = Vector2.Dot(poly[i], dir);
			// The strict > keeps the first of equal maxima.
			if(proj > maxProj) {
				maxProj = proj;
				maxI = i;
            }
        }
		return maxI;
    }

	// Get the maximum point in a polygon along a direction
	public static Vector2 GetMaxPolygonPt(ref Vector2[] poly, Vector2 dir) {
		int i = GetMaxPolygonPtIndex(ref poly, dir);
		// An empty polygon yields Vector2.zero.
		if(i < 0)
			return Vector2.zero;

		return poly[i];
    }

	// Two polygons are known to be intersecting by their bounding boxes.
	// Determine the intersection point of the two polygons.
	// poly1[i1] will be closest to poly2[i2] or rather poly2[i2+1] as it defines a line.
	// Source: http://geomalgorithms.com/a07-_distance.html
	public static void FindClosestPoints(ref Vector2[] poly1, ref Vector2[] poly2, out Vector2 pt1, out Vector2 pt2) {
		Vector2 ptOnLine, tmpPt1, tmpPt2, endPt1, endPt2, pt2pt2_1;
		bool swapped = false;
		float min, magSqr;
		int i1, i2, i1min = -1, i2min = -1;
		min = float.MaxValue;
		pt1 = Vector2.zero;
		pt2 = Vector2.zero;
		// Every vertex of each polygon is tested against every edge of the other, costing O(n·m).
		// swapped records whether the best match was a poly2 vertex on a poly1 edge.
		for(i1 = 0; i1 < poly1.Length; i1++) {
			tmpPt1 = poly1[i1];
			for(i2 = 0; i2 < poly2.Length; i2++) {
				tmpPt2 = poly2[i2];

				ptOnLine = ClosestPointOnLine(tmpPt2, poly2[IncMod(i2, poly2.Length)], tmpPt1);
				pt2pt2_1 = ptOnLine - tmpPt1;
				magSqr = pt2pt2_1.sqrMagnitude;
				if(magSqr < min) {
					min = magSqr;
					swapped = false;
					i1min = i1;
					i2min = i2;
					pt1 = tmpPt1;
					pt2 = ptOnLine;
				}

				ptOnLine = ClosestPointOnLine(tmpPt1, poly1[IncMod(i1, poly1.Length)], tmpPt2);
				pt2pt2_1 = ptOnLine - tmpPt2;
				magSqr = pt2pt2_1.sqrMagnitude;
				if(magSqr < min) {
					min = magSqr;
					swapped = true;
					i1min = i1;
					i2min = i2;
					pt1 = ptOnLine;
					pt2 = tmpPt2;
				}
			}
		}
		// This is only reached with an empty polygon, and both points stay zero.
		if(i1min < 0 || i2min < 0)
			return;

		// If both lines are parallel, then some tolerance is desired so that we can derive the middle of the overlapping edges
		Vector2 closestPt1 = pt1;
		Vector2 closestPt2 = pt2;
		bool parallel = false;
		// The match is a poly2 vertex, so the poly1 edge starting at i1min is compared with both
		// poly2 edges meeting at that vertex.
		if(swapped) {
			pt1 = poly1[i1min];
			// Check endpoints
			endPt1 = poly1[IncMod(i1min, poly1.Length)];
			var vec1 = endPt1 - pt1;
			endPt2 = poly2[DecMod(i2min, poly2.Length)];
			if(AlmostParallel(endPt2 - pt2, vec1, mmEps))
				parallel = true;
			else {
				endPt2 = poly2[IncMod(i2min, poly2.Length)];
				if(AlmostParallel(endPt2 - pt2, vec1, mmEps))
					parallel = true;
			}
		}
		else {
			// The poly2 edge starting at i2min is compared with both poly1 edges meeting at the
			// matched poly1 vertex.
			pt2 = poly2[i2min];
			endPt2 = poly2[IncMod(i2min, poly2.Length)];
			var vec1 = endPt2 - pt2;
			endPt1 = poly1[DecMod(i1min, poly1.Length)];
			if(AlmostParallel(endPt1 - pt1, vec1, mmEps))
				parallel = true;
			else {
				endPt1 = poly1[IncMod(i1min, poly1.Length)];
				if(AlmostParallel(endPt1 - pt1, vec1, mmEps))
					parallel = true;
			}
		}

		// Find the middle of the overlapping edges
		Vector2 centralPt1, centralPt2;
		// With no parallel edge, or parallel edges that do not overlap, the single closest pair is
		// kept.
		if(parallel && FindCentreOfOverlap(pt1, endPt1, pt2, endPt2, out centralPt1, out centralPt2)) {
			closestPt1 = centralPt1;
			closestPt2 = centralPt2;
        }
		pt1 = closestPt1;
		pt2 = closestPt2;
	}

	// Find the centre of overlap when two lines are known to overlap.
	// If they do not overlap, returns false and the points closest to the overlap
	public static bool FindCentreOfOverlap(Vector2 startPt1, Vector2 endPt1, Vector2 startPt2, Vector2 endPt2, out Vector2 centralPt1, out Vector2 centralPt2) {
		centralPt1 = startPt1;
		centralPt2 = startPt2;
		var extrude = endPt1 - startPt1;
		if(!AlmostParallel(endPt2 - startPt2, extrude, mmEps))
			return false;
		extrude.Normalize();

		// These are positions along the shared unit direction, so each line becomes an interval,
		// [a1,a2] and [b1,b2] after the swaps below.
		float a1 = Vector2.Dot(startPt1, extrude);
		float a2 = Vector2.Dot(endPt1, extrude);
		float b1 = Vector2.Dot(startPt2, extrude);
		float b2 = Vector2.Dot(endPt2, extrude);
		// The swaps act on the parameter copies, so the callers' points are unchanged.
		if(a2 < a1) { Swap(ref a1, ref a2); Swap(ref startPt1, ref endPt1); }
		if(b2 < b1) { Swap(ref b1, ref b2); Swap(ref startPt2, ref endPt2); }
		// Disjoint intervals return the nearest pair of ends instead of a centre.
		if(a1 > b2 || b1 > a2) { // not overlapping
			if(a1 > b2) { centralPt1 = startPt1; centralPt2 = endPt2; }
			else { centralPt1 = endPt1; centralPt2 = startPt2; }
			return false;
        }

		// For example, (0,0)-(4,0) with (2,1)-(6,1) gives intervals 0..4 and 2..6, overlap 2..4
		// and mid 3, so centralPt1 is (3,0) and centralPt2 is (3,1).
		if(b1 > a1) a1 = b1;
		if(b2 < a2) a2 = b2;
		var mid = (a1 + a2) / 2;
		// Each point is slid along the direction from its start to the mid position, keeping its
		// own line's offset.
		centralPt1 = startPt1 + (mid - Vector2.Dot(startPt1, extrude)) * extrude;
		centralPt2 = startPt2 + (mid - Vector2.Dot(startPt2, extrude)) * extrude;
		return true;
	}
	#endregion

#region Centre of Mass functions
	// Get the centre of a polygon as the average of its points
	public static Vector2 GetCentre(ref Vector2[] polygon) {
		Vector2 centre = Vector2.zero;
		for (int i = 0; i < polygon.Length; i++)
			centre += polygon[i];
		return centre / polygon.Length;
	}

	// Get the centre of a polygon as the average of its points
	public static Vector3 GetCentre(ref Vector3[] polygon) {
		Vector3 centre = Vector3.zero;
		for(int i = 0; i < polygon.Length; i++)
			centre += polygon[i];
		return centre / polygon.Length;
	}

	// Triangulate a planar convex polygon and sum the signed areas of the triangles along the given normal to get the COM
	public static Vector3 GetCentreOfMass(List<Vector3> pts, Vector3 norm = default(Vector3)) {
		if(norm == default(Vector3))
			norm = Vector3.up;
		Vector3 com = Vector3.zero, diff;
		Vector3 pt;
		float vol;
		float totalVol = 0;
		// The triangles fan out from pts[0], and each centroid is weighted by twice its signed
		// area along norm. The factor 2 cancels in com/totalVol.
		for(int i = 2; i < pts.Count; i++) {
			pt = (pts[0] + pts[i - 1] + pts[i])/3; // centre of the triangle - the average of the 3 points that form the triangle
			Vector3 diff1 = pts[i - 1] - pts[0];
			Vector3 diff2 = pts[i] - pts[0];
			vol = Vector3.Dot(Vector3.Cross(diff1, diff2), norm); // a normal cross product calculates the area of a parallelogram.
			// Two triangles make a parallelogram, so this accounts for the fact that two triangles are being formed here
			com += pt * vol;
			totalVol += vol;
        }

		return com/totalVol;
	}

	// Take points (assumes they make a polygon in the xy plane) and see if the polygon is convex
	public static bool IsConvex(List<Vector2> pts) {
		// Three or fewer points cannot be concave.
		if(pts.Count < 4) 
			return true;

		Vector2 diff;
		float cross;
		float prevCross = 0;
		int i, iDec = pts.Count - 1, iDecDec = pts.Count - 2;
		for(i = 0; i < pts.Count; i++) {
			var diff1 = pts[iDec] - pts[iDecDec];
			diff = pts[i] - pts[iDec];
			// The cross of consecutive edges gives the turn direction at pts[iDec]. Starting with
			// the last two points makes the first turn the one at the last vertex.
			cross = Cross(diff1, diff);
			if(i > 0 && cross * prevCross < 0) // sign has changed - polygon is concave
				return false;
			prevCross = cross;
			iDecDec = iDec;
			iDec = i;
        }
		return true;
    }

	// Take points, norm (assumes they are in the plane defined by normal) and see if the polygon is convex
	public static bool IsConvex(List<Vector3> pts, Vector3 norm = default(Vector3)) {
		if(pts.Count < 4) 
			return true;
		if(norm == default(Vector3))
			norm = Vector3.up;

		Vector3 diff;
		float cross;
		float prevCross = 0;
		int i, iDec = pts.Count - 1, iDecDec = pts.Count - 2;
		for(i = 0; i < pts.Count; i++) {
			var diff1 = pts[iDec] - pts[iDecDec];
			diff = pts[i] - pts[iDec];
			cross = Vector3.Dot(Vector3.Cross(diff1, diff), norm);
			if(i > 0 && cross * prevCross < 0) // sign has changed - polygon is concave
				return false;
			prevCross = cross;
			iDecDec = iDec;
			iDec = i;
        }
		return true;
    }
	#endregion

#region Winding number functions - for finding cycles and clockwise or counterclockwise cycles

	// Determine the quadrant the vector is in
	public static int GetQuadrant(Vector2 vec) {
		// Only x > 0 and y > 0 are strict tests, so a vector on +y lands in 1, on +x in 3, and on
		// -x, -y or zero in 2.
		if(vec.x > 0) { 
			if(vec.y > 0) // 0 to 90 degrees
				return 0;
			return 3; // -90 to 0 degrees
        }
		else {
			if(vec.y > 0) // 90 to 180 degrees
				return 1;
			return 2; // -180 to -90 degrees
		}
	}

	// Find the offset in quadrants from the previous vector to the current one.
	// Not the most efficient calculation, but it is generic and can be adapted to 3D along a predetermined normal
	public static int GetQuadrantOffset(Vector2 vec, ref Vector2 prevVec, ref int quadrant, float eps) {
		int newQuadrant; // temp variable
		int offset = 0; // assume no quadrant change

		var prevQuadrant = quadrant;
		quadrant = GetQuadrant(vec);
		if(quadrant != prevQuadrant) { // changed quadrant?
			// C# % keeps the dividend's sign and the difference lies in -3..3, so adding a
			// multiple of 4 keeps diff in 0..3. For example, 3 to 0 gives (0 - 3 + 44444) % 4 = 1,
			// one quadrant up.
			int diff = (quadrant - prevQuadrant + 44444) % 4; // +44444 to manage with negatives, 44444 is a multiple of 4
			if(diff == 1) // changed a quadrant up - 90 degrees
				offset = 1;
			else if(diff == 3) // changed a quadrant down - 90 degrees
				offset = -1;
			else if(AlmostEqual(vec, -prevVec, eps)) // 180 degrees
				offset = -2; // Going backwards, this history is getting destroyed
			else { // Two quadrants apart, so see which way round the circle the vector has turned
				// Vectors two quadrants apart have turned about a half turn. Which component
				// dominates, and then the slopes, decide the sign of that half turn.
				bool xBigger = Mathf.Abs(vec.x) > Mathf.Abs(vec.y);
				bool prevXBigger = Mathf.Abs(prevVec.x) > Mathf.Abs(prevVec.y);
				if(xBigger != prevXBigger) {
					if(xBigger == IsEven(quadrant))
						offset = 2;
					else
						offset = -2;
				}
				else {
					if((xBigger && (vec.y/vec.x) < (prevVec.y/prevVec.x)) || 
						(!xBigger && (vec.x/vec.y) > (prevVec.x/prevVec.y)))
						offset = 2;
					else
						offset = -2;
                }
			}
			}
		// prevVec is advanced even when the quadrant is unchanged, so the next call compares
		// against this edge.
		prevVec = vec;
		return offset;
    }

	// Find the winding number of a 3D polygon projected in the plane determined by the normal. So -1 is a full counter-clockwise,
	// 1 is a full clockwise, 0 is no cycle.
	public static int GetPolygonWindingNumber(Vector3[] poly, Vector3 norm, float eps=mmEps) {
		Vector3 diff;
		Vector2 vec = default(Vector2);
		Vector2 prevVec;
		int i, i_, axis1, axis2, quadrant;
		int quadrantOffset = 0; // amount of quadrants travelled

		if(poly.Length < 3)
			return 0;

		// axis1 and axis2 index the plane the polygon is projected into, skipping the normal's
		// major axis.
		axis1 = IncMod3(GetMajorAxis(norm)); // On the same plane as the normal vector, using this axis and increment it by 1 get a couple of axes that define the plane.
		axis2 = IncMod3(axis1); // The next axis after axis1

		// Start from the closing edge of the polygon
		diff = poly[0] - poly[poly.Length - 1];
		// Seeding with the closing edge means the loop's last step ends on that same edge again,
		// so every vertex's turn is counted exactly once.
		prevVec = new Vector2(diff[axis1], diff[axis2]);
		quadrant = GetQuadrant(prevVec);

		for(i = 0; i < poly.Length; i++) {
			i_ = IncMod(i, poly.Length);
			diff = poly[i_] - poly[i];
			vec[0] = diff[axis1];
			vec[1] = diff[axis2];
			quadrantOffset += GetQuadrantOffset(vec, ref prevVec, ref quadrant, eps);
		}

		// Four quadrant steps make one cycle. Integer division truncates toward zero, so 6 steps
		// give 1 and 3 give 0.
		return quadrantOffset/4;
	}
	#endregion

	// Turn the transform about the y axis so that it faces away from the horizontal normal
	public static void FaceHorizontalNormal(Transform transform, Vector3 norm) {
		var euler = transform.eulerAngles;
		// The yaw makes local +z point along -norm in xz, and norm.y is ignored. For example, norm
		// (1,0,0) gives -90 degrees, facing -x.
		euler.y = RadToDeg(Mathf.Atan2(-norm.x, -norm.z));
		transform.eulerAngles = euler;
	}

	// Snap a value to the nearest snap value. Provide an epsilon tolerance. This tolerance is correct when below half the snap value. 
	// Returns true the value has been snapped
	public static bool SnapToMultiple(ref float val, float snap, float eps=mmEps) {
		// Clamping keeps the lower and upper snap regions from overlapping.
		if(eps > snap/2.0f)
			eps = snap/2.0f;

		// assume snapping doesn't happen.
		bool snapped = false;
		float tmpVal = val;
		// % keeps the sign of its left operand, so snapping works on the magnitude and the sign is
		// restored afterwards.
		if(tmpVal < 0)
			tmpVal = -tmpVal;

		// Region snapping. Only snap out and in if in the region in, -eps or region out, snap+eps
		float mod = tmpVal % snap;
		// With snap 10 and eps 1, 19.5 has mod 9.5 ≥ 9 and becomes 20, and -19.5 becomes -20. 14
		// is left as is and returns false.
		if(mod <= eps) {
			tmpVal -= mod;
			snapped = true;
		}
		else if(mod >= snap - eps) {
			tmpVal += snap - mod;
			snapped = true;
		}

		if(val < 0)
			tmpVal = -tmpVal;

		// set it back
		val = tmpVal;

		return snapped;
	}

	// If small `a` then it is zero
	public static bool AlmostZero(this float a, float eps=mmEps) {
		return (a >= -eps && a <= eps); 
	}

	// Find out if vector is zero by almost zero checking each coordinate
	public static bool AlmostZero(this Vector3 a, float eps=mmEps) {
		return AlmostZero(a.x, eps) && AlmostZero(a.y, eps) && AlmostZero(a.z, eps);
	}

	// Find out if vector has a length of almost 1
	public static bool AlmostUnit(Vector3 a, float eps=mmEps) {
		return AlmostEqual(a.magnitude, 1, mmEps);
	}

	// Find if 2 floats are roughly equal within an epsilon value
	public static bool AlmostEqual(this float a, float b, float eps=mmEps) {
		// The bounds are inclusive, so a difference of exactly eps still counts as equal.
		return (a >= b - eps && a <= b + eps);
	}

	// Find if 2 vectors are roughly equal within an epsilon value
	public static bool AlmostEqual(Vector2 a, Vector2 b, float eps=mmEps) {
		return AlmostEqual(a.x, b.x, eps) && AlmostEqual(a.y, b.y, eps);
	}

	// Find if 2 vectors are roughly equal within an epsilon value
	public static bool AlmostEqual(this Vector3 a, Vector3 b, float eps=mmEps) {
		return AlmostEqual(a.x, b.x, eps) && AlmostEqual(a.y, b.y, eps) && AlmostEqual(a.z, b.z, eps);
	}

	// Find if 2 vectors are roughly equal within an epsilon value, comparing xz values
	public static bool AlmostEqualXZ(Vector3 a, Vector3 b, float eps=mmEps) {
		return AlmostEqual(a.x, b.x, eps) && AlmostEqual(a.z, b.z, eps);
	}

	// Check if 2 vectors are perpendicular
	public static bool AlmostPerp(Vector2 a, Vector2 b, float eps=mmEps) {
		// Rotating b by 90 degrees turns the perpendicular test into a parallel one.
		return AlmostParallel(a, Clock90(b), eps);
	}

	// Check if 2 vectors are perpendicular in the xy plane
	public static bool AlmostPerpXY(Vector3 a, Vector3 b, float eps=mmEps) {
		return AlmostPerp(To2D(a), To2D(b), eps);
	}

	// Check if a and b are pointing in the same direction
	public static bool AlmostParallel(Vector2 a, Vector2 b, float eps=mmEps) { 
		int index = GetMajorAxis(b); // get the major axis index to make a proper ratio to get a_dir and b_dir in a comparable set of magnitudes
		if(AlmostZero(b[index], eps))
			return true; // b is almost zero, so they are parallel
		// Scaling b so its major component matches a's leaves only the other components to
		// compare. The ratio may be negative, so a (-2,-4) and b (1,2) count as parallel, and a
		// zero a always passes.
		float ratio = a[index]/b[index];

		return AlmostEqual(a.x, b.x * ratio, eps) && AlmostEqual(a.y, b.y * ratio, eps);
    }

	// Check if a and b are pointing in the same direction
	public static bool AlmostParallel(this Vector3 a, Vector3 b, float eps=mmEps) { 
		int index = GetMajorAxis(b); // get the major axis index to make a proper ratio to get a_dir and b_dir in a comparable set of magnitudes
		if(AlmostZero(b[index], eps))
			return true; // b is almost zero, so they are parallel
		float ratio = a[index]/b[index];

		return AlmostEqual(a.x, b.x * ratio, eps) && AlmostEqual(a.y, b.y * ratio, eps) && AlmostEqual(a.z, b.z * ratio, eps);
    }

	public static bool AlmostColinear(Vector3 a, Vector3 b, Vector3 c, float eps=mmEps) {
		return AlmostParallel(b - a, c - a, eps);
    }

	// If the points are not colinear, find the normal and verify every additional point has the same parallel normal.
	public static bool AlmostCoplanar(ref Vector3[] points) {
		var norm = Vector3.zero;
		// The first triple with points[0] that is not colinear fixes the reference normal. Fewer
		// than three points, or all colinear, return true.
		int i = 2; 
		for(; i < points.Length; i++) {
			if(!AlmostColinear(points[0], points[i - 1], points[i], mmEps)) {
				norm = Vector3.Cross(points[i - 1] - points[0], points[i] - points[0]);
				break;
			}
        }

		// Checking resumes after the triple that set norm and skips colinear triples.
		// AlmostParallel also accepts an opposite normal, so a turn the other way still counts as
		// coplanar.
		for(i++; i < points.Length; i++) {
			if(!AlmostColinear(points[0], points[i - 1], points[i], mmEps) && !AlmostParallel(Vector3.Cross(points[i - 1] - points[0], points[i] - points[0]), norm, mmEps))
				return false;
		}
		return true;
	}

	// Find a vector that is perpendicular to this vector (normalized)
	public static Vector3 GetPerpVec3D(Vector3 vec) {
		int minIndex = GetMinorAxis(vec);

		// A vector with near-zero y is crossed with +y, so the result is horizontal.
		if(AlmostZero(vec.y, mmEps)) { // lies flat on the plane
			minIndex = 1; 
			vec.y = 0;
        }

		var zeroVec = Vector3.zero;
		zeroVec[minIndex] = 1; // assume this is perpendicular or close to perpendicular
		// The cross product is zero when vec is zero or parallel to the chosen axis, and
		// normalized leaves that as zero.
		return Vector3.Cross(vec, zeroVec).normalized; // now it is fully perpendicular
	}

	// Project vec into the plane, with +vec rotating to -vec clockwise
	public static Vector2 Clock90(Vector2 vec) {
		return new Vector2(vec.y, -vec.x);
	}
	// Project vec into the plane, with +vec rotating to -vec clockwise
	public static Vector3 Clock90(Vector3 vec) {
		// y is dropped, so the result lies in the xz plane, and (1,y,0) becomes (0,0,-1).
		return new Vector3(vec.z, 0.0f, -vec.x);
	}
	// Project vec into the plane, with +vec rotating to -vec counterclockwise
	public static Vector2 CounterClock90(Vector2 vec) {
		return new Vector2(-vec.y, vec.x);
	}
	// Project vec into the plane, with +vec rotating to -vec counterclockwise
	public static Vector3 CounterClock90(this Vector3 vec) {
		// (1,y,0) becomes (0,0,1).
		return new Vector3(-vec.z, 0.0f, vec.x);
	}

	// Rotate a vec 90 degrees in the x axis with y up
	public static Vector3 RotateX90(Vector3 vec) {
		// (0,1,0) becomes (0,0,1).
		return new Vector3(vec.x, -vec.z, vec.y);
	}
}
