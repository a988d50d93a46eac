/*
 * Gathers geometry helpers for the shared static utility class. These include cutting holes into a
 * mesh by re-triangulating the affected triangles, and intersecting planes, lines and circles,
 * with the circle code working flat on the XZ plane. Arc helpers convert between chord, arc
 * length, arc height, radius and centre, and the signed arc height links ArcHeightToRadius,
 * IsArcHeightClockwise and ArcHeightToCentreAndRadius. The remaining code wraps angles, picks
 * dominant or flattest axes, finds extreme points and accumulates bounding boxes. The bounding-box
 * helpers start from InitMinMax sentinels, stretch them over corners, and recurse through
 * transform children.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils {
	/// <summary>
	/// Builds a new mesh named with a "_cut" suffix and leaves the input mesh unchanged; null input
	/// gives null. Each triangle of each submesh is offered to InsertHoles as a three-point
	/// polygon. When it is cut, the resulting outlines are triangulated, and any point not within
	/// eps of an original corner becomes a new vertex whose attributes are blended from the three
	/// corners.
	/// </summary>
	public static Mesh CutMesh(Mesh mesh, List<Vector3[]> holes, bool twoSided = true, float eps = mmEps) {
		if(mesh==null) {
			return null;
		}
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Color> colours = new List<Color>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector2> uv2s = new List<Vector2>();
		List<Vector2> uv3s = new List<Vector2>();
		List<Vector2> uv4s = new List<Vector2>();
		for(int i=0; i<mesh.vertexCount; i++) {
			vertices.Add(mesh.vertices[i]);
			// A channel is copied only when its length matches vertexCount, so each list is either
			// empty or parallel to vertices; the rest of the method uses Count>0 to decide whether
			// to extend or emit that channel.
			if(mesh.normals!=null && mesh.normals.Length==mesh.vertexCount) {
				normals.Add(mesh.normals[i]);
			}
			if(mesh.colors!=null && mesh.colors.Length==mesh.vertexCount) {
				colours.Add(mesh.colors[i]);
			}
			if(mesh.uv!=null && mesh.uv.Length==mesh.vertexCount) {
				uvs.Add(mesh.uv[i]);
			}
			if(mesh.uv2!=null && mesh.uv2.Length==mesh.vertexCount) {
				uv2s.Add(mesh.uv2[i]);
			}
			if(mesh.uv3!=null && mesh.uv3.Length==mesh.vertexCount) {
				uv3s.Add(mesh.uv3[i]);
			}
			if(mesh.uv4!=null && mesh.uv4.Length==mesh.vertexCount) {
				uv4s.Add(mesh.uv4[i]);
			}
		}
		List<int> triangles = new List<int>();
		// Holds per-submesh index lists into the shared vertices list; new vertices are appended
		// after the originals, so original indices stay valid.
		List<int>[] subMeshTriangles = new List<int>[mesh.subMeshCount];
		Vector3[] tri = new Vector3[3];
		for(int j=0; j<mesh.subMeshCount; j++) {
			int[] mtriangles = mesh.GetTriangles(j);
			subMeshTriangles[j] = new List<int>();
			for(int i=0; i<mtriangles.Length; i+=3) {
				tri[0] = mesh.vertices[mtriangles[i]];
				tri[1] = mesh.vertices[mtriangles[i+1]];
				tri[2] = mesh.vertices[mtriangles[i+2]];
				// Cut triangles
				var poly = new List<LinkedList<PolygonPt>>();
				var points = new LinkedList<PolygonPt>();
				points.AddLast(PolygonPt.NewNode(tri[0]));
				points.AddLast(PolygonPt.NewNode(tri[1]));
				points.AddLast(PolygonPt.NewNode(tri[2]));
				poly.Add(points);
				// A true result is treated as poly now holding the cut outlines; otherwise the
				// triangle is kept whole in the else branch.
				if(InsertHoles(poly, holes, twoSided, false, mmEps)) {
					// Corner attributes are collected once per cut triangle so every new vertex
					// inside it can be interpolated from the same three values.
					Vector3[] tnorms = new Vector3[3];
					if(normals.Count>0) {
						tnorms[0] = mesh.normals[mtriangles[i]];
						tnorms[1] = mesh.normals[mtriangles[i+1]];
						tnorms[2] = mesh.normals[mtriangles[i+2]];
					}
					Color[] tcols = new Color[3];
					if(colours.Count>0) {
						tcols[0] = mesh.colors[mtriangles[i]];
						tcols[1] = mesh.colors[mtriangles[i+1]];
						tcols[2] = mesh.colors[mtriangles[i+2]];
					}
					Vector2[] tuvs = new Vector2[3];
					if(uvs.Count>0) {
						tuvs[0] = mesh.uv[mtriangles[i]];
						tuvs[1] = mesh.uv[mtriangles[i+1]];
						tuvs[2] = mesh.uv[mtriangles[i+2]];
					}
					Vector2[] tuv2s = new Vector2[3];
					if(uv2s.Count>0) {
						tuv2s[0] = mesh.uv2[mtriangles[i]];
						tuv2s[1] = mesh.uv2[mtriangles[i+1]];
						tuv2s[2] = mesh.uv2[mtriangles[i+2]];
					}
					Vector2[] tuv3s = new Vector2[3];
					if(uv3s.Count>0) {
						tuv3s[0] = mesh.uv3[mtriangles[i]];
						tuv3s[1] = mesh.uv3[mtriangles[i+1]];
						tuv3s[2] = mesh.uv3[mtriangles[i+2]];
					}
					Vector2[] tuv4s = new Vector2[3];
					if(uv4s.Count>0) {
						tuv4s[0] = mesh.uv4[mtriangles[i]];
						tuv4s[1] = mesh.uv4[mtriangles[i+1]];
						tuv4s[2] = mesh.uv4[mtriangles[i+2]];
					}
					foreach(var p in poly) {
						Vector3[] pverts = new Vector3[p.Count];
						int j2=0;
						LinkedListNode<PolygonPt> node = p.First;
						while(node!=null) {
							pverts[j2] = node.Value.pt;
							node = node.Next;
							j2++;
						}
						// Triangulate receives the outline by ref and returns index triples into
						// pverts, which are then mapped back to mesh indices one by one.
						int[] ptris = Triangulate(ref pverts, eps);
						for(j2=0; j2<ptris.Length; j2++) {
							Vector3 vert = pverts[ptris[j2]];
							// A triangulated point within eps of an original corner reuses that
							// corner's index and attributes; corners are tested in order 0, 1, 2,
							// so if two corners lie within eps of each other the earlier one wins.
							if(AlmostEqual(vert,tri[0],eps)) {
								subMeshTriangles[j].Add(mtriangles[i]);
							} else if(AlmostEqual(vert,tri[1],eps)) {
								subMeshTriangles[j].Add(mtriangles[i+1]);
							} else if(AlmostEqual(vert,tri[2],eps)) {
								subMeshTriangles[j].Add(mtriangles[i+2]);
							} else {
								// The index is taken before the Add, so it equals the new vertex's
								// position; with 100 original vertices the first new point gets
								// index 100.
								subMeshTriangles[j].Add(vertices.Count);
								Vector3 triCoords = GetTriCoords(vert, tri);
								vertices.Add(vert);
								if(normals.Count>0) {
									// Blending unit normals shortens them, hence the
									// renormalisation; colours and UVs are used as blended.
									normals.Add(FromTriCoords(triCoords,tnorms).normalized);
								}
								if(colours.Count>0) {
									colours.Add(FromTriCoords(triCoords,tcols));
								}
								if(uvs.Count>0) {
									uvs.Add(FromTriCoords(triCoords,tuvs));
								}
								if(uv2s.Count>0) {
									uv2s.Add(FromTriCoords(triCoords,tuv2s));
								}
								if(uv3s.Count>0) {
									uv3s.Add(FromTriCoords(triCoords,tuv3s));
								}
								if(uv4s.Count>0) {
									uv4s.Add(FromTriCoords(triCoords,tuv4s));
								}
							}
						}
					}
				} else {
					// Add tri entirely to the mesh.
					subMeshTriangles[j].Add(mtriangles[i]);
					subMeshTriangles[j].Add(mtriangles[i+1]);
					subMeshTriangles[j].Add(mtriangles[i+2]);
				}
			}
			// Concatenates all submeshes into one flat list that is assigned to m2.triangles
			// before the per-submesh index lists are set.
			for(int i=0; i<subMeshTriangles[j].Count; i++) {
				triangles.Add(subMeshTriangles[j][i]);
			}
		}
		var m2 = new Mesh();
		m2.name = mesh.name + "_cut";
		// Vertices are assigned before triangles because Unity rejects triangle indices beyond the
		// current vertex count.
		m2.vertices = vertices.ToArray();
		if(normals.Count>0) {
			m2.normals = normals.ToArray();
		}
		if(colours.Count>0) {
			m2.colors = colours.ToArray();
		}
		if(uvs.Count>0) {
			m2.uv = uvs.ToArray();
		}
		if(uv2s.Count>0) {
			m2.uv2 = uv2s.ToArray();
		}
		if(uv3s.Count>0) {
			m2.uv3 = uv3s.ToArray();
		}
		if(uv4s.Count>0) {
			m2.uv4 = uv4s.ToArray();
		}
		m2.triangles = triangles.ToArray();
		// Setting subMeshCount after the flat triangles and then calling SetTriangles for each
		// submesh restores the original submesh split.
		m2.subMeshCount = mesh.subMeshCount;
		for(int j=0; j<mesh.subMeshCount; j++) {
			m2.SetTriangles(subMeshTriangles[j].ToArray(), j);
		}
		m2.RecalculateBounds();
		// Normals are only recalculated when no normal channel was carried over from the source.
		if(m2.normals==null || m2.normals.Length!=m2.vertexCount) {
			m2.RecalculateNormals();
		}
		return m2;
	}

	/// <summary>
	/// Intersects the plane norm·x + d = 0 with the line start + t·vec. Example: norm (0,1,0), d -2
	/// (plane y=2), start at origin, vec (0,1,0) gives t = 2 and p = (0,2,0). A line parallel to
	/// the plane within eps returns false with p left at start.
	/// </summary>
	public static bool PlaneIsectLine(out Vector3 p, Vector3 norm, float d, Vector3 start, Vector3 vec, float eps = mmEps) {
		p = start;
		float vecDotNorm = Vector3.Dot(vec,norm);
		if(AlmostZero(vecDotNorm, eps)) {
			return false;
		}
		float t = (-Vector3.Dot(start,norm) - d)/vecDotNorm;
		p = p + t*vec;
		return true;
	}

	// Circle intersects line.
	// # of intersecting points is result.
	public static int CircleIsectLine(out Vector3 isectPt1, out Vector3 isectPt2, Vector3 centre, float radius, Vector3 pt, Vector3 dir) {
		// The y components are zeroed on local copies, so the test runs in XZ and the caller's
		// vectors are untouched.
		centre.y = 0;
		pt.y = 0;
		dir.y = 0;
		// The projection treats dir as unit length; only then is closestPt the foot of the
		// perpendicular from the centre.
		float t = Vector3.Dot(centre-pt, dir);
		if(AlmostZero(t, mmEps)) {
			t = 0;
		}
		Vector3 closestPt = pt + t*dir;
		// rootTerm is r² minus the squared centre-to-line distance. Example: centre at origin, r
		// 5, pt (-10,0,3), dir (1,0,0) gives closestPt (0,0,3), rootTerm 16 and dt 4, so the hits
		// are (-4,0,3) and (4,0,3).
		float rootTerm = radius*radius - (centre-closestPt).sqrMagnitude;
		if(rootTerm<=0.0001f) {
			// Closest pt to line,
			// or just grazing the circle.
			isectPt1 = closestPt;
			isectPt2 = closestPt;
			return 0;
		}
		float dt = Mathf.Sqrt(rootTerm);
		isectPt1 = closestPt - dt*dir;
		isectPt2 = closestPt + dt*dir;
		return 2;
	}

	/// <summary>
	/// Returns -1 for concentric circles of equal radius, 0 for no meeting, 1 for touching and 2
	/// for a crossing. Both circles are flattened to XZ, and negative radii are made positive.
	/// </summary>
	public static int CircleIsectCircle(out Vector3 isectPt1, out Vector3 isectPt2, Vector3 centre, float radius, Vector3 centre2, float radius2, Vector3 preferredPt, float eps = mmEps) {
		centre.y = 0;
		centre2.y = 0;
		if(radius<0) {
			radius = -radius;
		}
		if(radius2<0) {
			radius2 = -radius2;
		}
		float c, c2, d, d2, l, m;
		Vector3 norm, herm;
		Vector3 mid = centre2-centre;
		c = mid.magnitude;
		if(c<=eps) {
			// Centres are very close together. Just use a line between them.
			Vector3 dir = preferredPt - centre;
			dir.Normalize();
			dir *= (radius+radius2)/2;
			isectPt1 = mid = centre+dir;
			isectPt2 = mid;
			return AlmostEqual(radius, radius2, eps) ? -1 : 0;
		}
		if(c>=radius+radius2-eps) {
			// Two circles are touching externally, at a point between them.
			isectPt1 = isectPt2 = Vector3.LerpUnclamped(centre, centre2, (c+radius-radius2)/2/c);
			return c<=radius+radius2+eps ? 1 : 0;
		}
		if(radius>=c+radius2-eps) {
			// Two circles are touching internally. Radius should always be at least as big as centre2 to centre distance c.
			isectPt1 = isectPt2 = Vector3.LerpUnclamped(centre, centre2, (c+radius+radius2)/2/c);
			return radius<=c+radius2+eps ? 1 : 0;
		}
		if(radius2>=c+radius-eps) {
			// Two circles are touching internally, where the second circle surrounds the first one.
			isectPt1 = isectPt2 = Vector3.LerpUnclamped(centre, centre2, (c-radius-radius2)/2/c);
			return radius2<=c+radius+eps ? 1 : 0;
		}
		// l is the distance from centre along the centre line to the common chord, and m is half
		// the chord. Example: c 6 with both radii 5 gives l = 36/12 = 3 and m = sqrt(3600-1296)/12
		// = 4.
		d = c*c;
		c2 = radius*radius;
		d2 = d + c2 - radius2*radius2;
		l = d2/2/c;
		m = 4*d*c2 - d2*d2;
		if(AlmostZero(m, 0.0001f)) {
			m = 0;
		} else {
			m = Mathf.Sqrt(m)/2/c;
		}
		norm = (centre2-centre)/c;
		// herm is norm turned 90 degrees in XZ; with norm (1,0,0), herm is (0,0,-1), so the
		// earlier example yields isectPt1 (3,0,4) and isectPt2 (3,0,-4).
		herm = new Vector3(norm.z, 0, -norm.x);
		isectPt1 = centre + l*norm;
		isectPt2 = isectPt1 + m*herm;
		isectPt1 = isectPt1 - m*herm;
		return 2;
	}

	/// <summary>
	/// Returns a squared distance and expects unitDir to be the unit direction from lineStart to
	/// lineEnd. Points before the start or past the end measure to that endpoint; for example pt
	/// (-3,0,4) on a segment starting at the origin along x gives d -3 and returns 25.
	/// </summary>
	public static float DistPtToLineSegmentXZSq(Vector3 pt, Vector3 lineStart, Vector3 lineEnd, Vector3 unitDir) {
		// Vector from the line's start to the point
		Vector3 lineDir = pt - lineStart;
		float d = Vector3.Dot(lineDir, unitDir);
		if(d<0) {
			return lineDir.sqrMagnitude;
		}
		float len = Vector3.Dot(lineEnd-lineStart, unitDir);
		if(d>len) {
			return (pt-lineEnd).sqrMagnitude;
		}
		// Perpendicular line vector by 90 degrees.
		Vector3 dir = Clock90(unitDir);
		// Project the vector onto the direction.
		float t = Vector3.Dot(lineDir, dir);
		// Between the endpoints, only the component along the perpendicular counts, so any height
		// along the other axis is ignored.
		return t*t;
	}

	/// <summary>
	/// Vector2.Angle is unsigned in [0,180]; when the turning sense reported by IsClockwise differs
	/// from the requested one, the reflex angle is used instead, so 90 becomes 270.
	/// </summary>
	public static float Angle(Vector2 fromVec, Vector2 toVec, bool clockwise = false) {
		float angle = Vector2.Angle(fromVec, toVec);
		if(clockwise != IsClockwise(fromVec, toVec)) {
			angle = 360 - angle;
		}
		return angle;
	}

	public static float Angle(Vector3 fromVec, Vector3 toVec, bool clockwise = false) {
		// Projects both vectors with To2D and measures the angle as in the Vector2 overload.
		return Angle(To2D(fromVec), To2D(toVec), clockwise);
	}

	// Angle in [0;360]
	public static float StandardAngle(float angle) {
		return Mod(angle, 360);
	}

	/// <summary>
	/// Gives the unsigned gap to zero in [0,180]; for example 350 becomes 10 and 190 becomes 170.
	/// </summary>
	public static float StandardAngleDiff(float angle) {
		angle = StandardAngle(angle);
		if(angle>180) {
			angle = 360-angle;
		}
		return angle;
	}

	/// <summary>
	/// Returns the angle shifted by whole turns to within 180 degrees of the reference. Example:
	/// angle 10 and reference 350 give Mod(-340,360) = 20, so the result is 370.
	/// </summary>
	public static float BringAngleWithinRange(float angle, float referenceAngle) {
		float ang = StandardAngle(angle-referenceAngle);
		if(ang>180) {
			ang -= 360;
		}
		return referenceAngle+ang;
	}

	public static float ChordToArcLength(float chordLen, float radius) {
		// Central angle (RAD)
		float ang = 2*Mathf.Asin(0.5f*chordLen/radius);
		return radius*ang;
	}

	public static float ArcToChordLength(float arcLen, float radius) {
		// Inverse of ChordToArcLength: an arc of 10π/3 on radius 10 gives back a chord of 10.
		float ang = arcLen/radius;
		return 2*radius*Mathf.Sin(ang/2);
	}

	public static float ChordToArcHeight(float chordLength, float radius, bool greater180Degrees=false) {
		// This is the squared distance from the centre to the chord. A chord longer than the
		// diameter makes it negative; that is logged and clamped, so the height becomes the
		// radius. Example: radius 5 and chord 8 give sqrt(9) = 3, a height of 2, or 8 for the
		// major arc.
		float tempVal = radius*radius - 0.5f*chordLength*0.5f*chordLength;
		if(tempVal<0) {
			LogError("ChordToArcHeight: bad temp "+tempVal+" <- rad "+radius+", chord "+chordLength);
			tempVal = 0;
		}
		float arcHeight = radius - Mathf.Sqrt(tempVal);
		if(greater180Degrees) {
			arcHeight = radius*2 - arcHeight;
		}
		return arcHeight;
	}

	/// <summary>
	/// Returns a signed height: positive for clockwise arcs and negative for counterclockwise ones,
	/// matching IsArcHeightClockwise. The magnitude exceeds the radius when the arc is the major
	/// one on the far side of the chord.
	/// </summary>
	public static float ChordToArcHeight(Vector3 start, Vector3 end, Vector3 circleCentre, bool clockwise) {
		float radius = (start-circleCentre).magnitude;
		Vector3 chordMidpt = (start+end)/2 - circleCentre;
		float chordMidptMag = chordMidpt.magnitude;
		float arcHeight = radius - chordMidptMag;
		Vector3 counterClockChordDir = CounterClock90(end-start);
		if((Vector3.Dot(chordMidpt, counterClockChordDir)>0)!=clockwise) {
			// On the other side of the chord.
			arcHeight = radius*2 - arcHeight;
		}
		if(!clockwise) {
			// Arc bows around to the left of the chord, following
			// the normal cartesian angle convention.
			arcHeight = -arcHeight;
		}
		return arcHeight;
	}

	public static bool IsArcHeightClockwise(float arcHeight) {
		// Zero height counts as clockwise, and ArcHeightToCentreAndRadius also reports straight
		// segments as clockwise.
		return arcHeight>=0;
	}

	public static float ArcHeightToRadius(float arcHeight, float chordLength) {
		arcHeight = Mathf.Abs(arcHeight);
		// Computes r = h/2 + c²/(8h) using |h|. Example: height 2 and chord 8 give 1 + 64/16 = 5.
		// A zero height divides by zero, which is why ArcHeightToCentreAndRadius filters near-zero
		// heights first.
		return arcHeight/2 + chordLength*chordLength/arcHeight/8;
	}

	public static bool ArcHeightToCentreAndRadius(float arcHeight, Vector3 startPt, Vector3 endPt, out Vector3 arcCentre, out float radius, out bool clockwise) {
		arcCentre = (startPt+endPt)/2;
		// Near-zero heights mean a straight segment: the method returns false, radius is -1 and
		// the centre is the chord midpoint.
		if(AlmostZero(arcHeight, mmEps)) {
			// It's a straight line, so the arc's centre and radius aren't important.
			clockwise = true;
			radius = -1;
			return false;
		}
		clockwise = IsArcHeightClockwise(arcHeight);
		Vector3 chord = (endPt-startPt);
		float chordLen = (endPt-startPt).magnitude;
		radius = ArcHeightToRadius(arcHeight, chordLen);
		// dist is the offset from the chord midpoint to the centre. Example: height 2 on chord 8
		// gives r 5 and dist 3, while height 8 gives r 5 and dist -3, which moves the centre to
		// the other side for a major arc.
		float dist = radius-Mathf.Abs(arcHeight);
		if(arcHeight<0) dist = -dist;
		Vector3 clockChordDir = Clock90(chord/chordLen);
		arcCentre = arcCentre + dist*clockChordDir;
		return true;
	}

	public static int ArcNumSubdivs(out float startAngle, out float endAngle, Vector3 startVec, Vector3 endVec, bool clockwise, float numFullCircleSubdivs=64, int minSubdivs=3) {
		// Angles come from Atan2(z,x) in radians, so the arc is measured in the XZ plane.
		startAngle = Mathf.Atan2(startVec.z, startVec.x);
		endAngle = Mathf.Atan2(endVec.z, endVec.x);
		// endAngle is moved by a full turn so that travel from startAngle runs in the requested
		// direction; equal start and end give a zero arc rather than a full circle.
		if(!clockwise && endAngle<startAngle) {
			endAngle += Mathf.PI*2;
		} else if(clockwise && endAngle>startAngle) {
			endAngle -= Mathf.PI*2;
		}
		float arcAngle = Mathf.Abs(endAngle-startAngle);
		float arcAngleStep = Mathf.PI*2/numFullCircleSubdivs;
		// Example: a quarter arc with 64 full-circle steps uses a step of π/32, so
		// ceil((π/2)/(π/32)) = 16; short arcs are raised to minSubdivs.
		int numSubdivs = Mathf.CeilToInt(arcAngle/arcAngleStep);
		if(numSubdivs<minSubdivs) {
			numSubdivs = minSubdivs;
		}
		return numSubdivs;
	}

	/// <summary>
	/// Picks the axis with the smallest absolute component. Ties go to the later axis, so (1,1,5)
	/// gives 1 and (2,2,2) gives 2; the vector is a copy, so the caller's value is unchanged.
	/// </summary>
	public static int GetMinorAxis(Vector3 vec) {
		vec[0] = Mathf.Abs(vec[0]);
		vec[1] = Mathf.Abs(vec[1]);
		vec[2] = Mathf.Abs(vec[2]);
		if(vec[0]<vec[1] && vec[0]<vec[2]) {
			return 0;
		} else if(vec[1]<vec[2]) {
			return 1;
		} else {
			return 2;
		}
	}

	/// <summary>
	/// Applies the vector rule to the bounding-box extent, so a set of points lying flat in XZ
	/// returns 1.
	/// </summary>
	public static int GetMinorAxis(Vector3[] verts) {
		Vector3 min, max;
		GetBBox(out min, out max, verts);
		return GetMinorAxis(max-min);
	}

	public static int GetMinorAxis(List<Vector3> verts) {
		Vector3 min, max;
		GetBBox(out min, out max, verts);
		return GetMinorAxis(max-min);
	}

	public static int GetMinorAxis(LinkedList<Vector3> verts) {
		Vector3 min, max;
		GetBBox(out min, out max, verts);
		return GetMinorAxis(max-min);
	}

	/// <summary>
	/// Equal magnitudes return 1, so (3,3) gives 1 here and in the Vector2 GetMinorAxis overload.
	/// </summary>
	public static int GetMajorAxis(this Vector2 vec) {
		vec.x = Mathf.Abs(vec.x);
		vec.y = Mathf.Abs(vec.y);
		if(vec.x>vec.y) {
			return 0;
		} else {
			return 1;
		}
	}

	public static int GetMinorAxis(Vector2 vec) {
		vec.x = Mathf.Abs(vec.x);
		vec.y = Mathf.Abs(vec.y);
		if(vec.x<vec.y) {
			return 0;
		} else {
			return 1;
		}
	}

	/// <summary>
	/// Ties favour the later axis, as in GetMinorAxis.
	/// </summary>
	public static int GetMajorAxis(Vector3 vec) {
		vec.x = Mathf.Abs(vec.x);
		vec.y = Mathf.Abs(vec.y);
		vec.z = Mathf.Abs(vec.z);
		if(vec.x>vec.y && vec.x>vec.z) {
			return 0;
		} else if(vec.y>vec.z) {
			return 1;
		} else {
			return 2;
		}
	}

	public static int GetMajorAxis(Vector3[] verts) {
		Vector3 min, max;
		GetBBox(out min, out max, verts);
		return GetMajorAxis(max-min);
	}

	// Find the extreme point of a polygon in a direction.
	public static Vector2 FindExtremePt(ref Vector2[] poly, Vector2 vec) {
		// Returns the point with the largest dot product with vec; the first of equal points is
		// kept, and an empty array returns zero.
		Vector2 pt = Vector2.zero;
		float best = float.MinValue;
		float dpt;
		for(int i=0; i<poly.Length; i++) {
			dpt = Vector2.Dot(poly[i], vec);
			if(dpt>best) {
				best = dpt;
				pt = poly[i];
			}
		}
		return pt;
	}

	/// <summary>
	/// Tracks the best and second-best points by dot product; with &gt;=, a later equal point takes
	/// first place and pushes the earlier one to second. An empty array leaves both at zero, and
	/// the Vector2 result widens to a Vector3 with z 0.
	/// </summary>
	public static Vector3 FindExtremePts(ref Vector2[] poly, Vector2 vec, out Vector2 pt2) {
		Vector2 pt = Vector2.zero;
		pt2 = Vector2.zero;
		float best = float.MinValue;
		float second = float.MinValue;
		float dpt;
		for(int i=0; i<poly.Length; i++) {
			dpt = Vector2.Dot(poly[i], vec);
			if(dpt>=best) {
				second = best;
				pt2 = pt;
				best = dpt;
				pt = poly[i];
			} else if(dpt>second) {
				second = dpt;
				pt2 = poly[i];
			}
		}
		return pt;
	}

	/// <summary>
	/// Per axis, a positive component selects the box maximum, while zero or negative selects the
	/// minimum.
	/// </summary>
	public static Vector3 FindExtremePt(Bounds bounds, Vector3 vec) {
		Vector3 pt = bounds.min;
		if(vec.x>0) {
			pt.x = bounds.max.x;
		}
		if(vec.y>0) {
			pt.y = bounds.max.y;
		}
		if(vec.z>0) {
			pt.z = bounds.max.z;
		}
		return pt;
	}

	public static Vector3 FindExtremeBottomPt(Bounds bounds, Vector3 vec) {
		// Like FindExtremePt, but y always stays at bounds.min.y, so the point is a bottom corner.
		Vector3 pt = bounds.min;
		if(vec.x>0) {
			pt.x = bounds.max.x;
		}
		if(vec.z>0) {
			pt.z = bounds.max.z;
		}
		return pt;
	}

	// Find the 2 extreme points in a specific direction in local space.
	// The second point is either the other bottom (parallel) point, or the opposite diagonal point.
	public static Vector3 FindExtremeBottomPts(Bounds bounds, Vector3 vec, out Vector3 pt2) {
		Vector3 pt = FindExtremeBottomPt(bounds, vec);
		pt2 = pt;
		Vector3 ptDiagonal = pt;
		// pt2 is pt reflected across the box in x, and ptDiagonal is pt reflected in z. Example:
		// box (0,0,0) to (2,1,4) with vec (1,0,1) gives pt (2,0,4), pt2 (0,0,4) and ptDiagonal
		// (2,0,0); the dot product is -2, so pt2 is kept.
		pt2.x = bounds.min.x + bounds.max.x - pt2.x;
		ptDiagonal.z = bounds.min.z + bounds.max.z - ptDiagonal.z;
		float prod = Vector3.Dot(vec, ptDiagonal-pt2);
		if(prod>0) {
			pt2 = ptDiagonal;
		}
		return pt;
	}

	public static void InitMinMax(out Vector2 min, out Vector2 max) {
		// Inverted sentinels make the first stretched point become both min and max; the
		// bounding-box code later tests max.x>=min.x to see whether anything was added.
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
	}

	public static void InitMinMax(out Vector3 min, out Vector3 max) {
		min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
	}

	public static Vector3 GetObjectCentre(GameObject obj) {
		// Find the bounds of its mesh
		Renderer rend = obj.GetComponent<Renderer>();
		if(rend!=null) {
			return rend.bounds.center;
		} else {
			Vector3 min, max;
			if(GetTotalBounds(out min, out max, obj.transform)) {
				return (min+max)/2f;
			} else {
				return obj.transform.position;
			}
		}
	}

	public static Bounds GetObjectBounds(GameObject obj) {
		// Find the bounds of its mesh
		Renderer rend = obj.GetComponent<Renderer>();
		if(rend==null) {
			// Without a renderer this is a zero-size box at the world position.
			return new Bounds(obj.transform.position, Vector3.zero);
		} else {
			return rend.bounds;
		}
	}

	// Get the world-space bounds of an object and all its children.
	public static bool GetTotalBounds(out Vector3 min, out Vector3 max, Transform transform) {
		InitMinMax(out min, out max);
		// An inactive object returns false and its children are not visited.
		if(!transform.gameObject.activeSelf) {
			return false;
		}
		Renderer rend = transform.GetComponent<Renderer>();
		Mesh mesh = GetObjectMesh(transform.gameObject);
		// A renderer counts only when the object's mesh has at least one triangle and the object
		// is not tagged Highlight; the children are still visited in either case.
		if(mesh==null || mesh.triangles.Length<3) {
			rend = null;
		}
		if(transform.CompareTag("Highlight")) {
			rend = null;
		}
		bool valid = false;
		if(rend!=null) {
			StretchBBox(ref min, ref max, rend.bounds.min);
			StretchBBox(ref min, ref max, rend.bounds.max);
			valid = true;
		}
		for(int i=0; i<transform.childCount; i++) {
			Transform child = transform.GetChild(i);
			Vector3 minc, maxc;
			if(GetTotalBounds(out minc, out maxc, child)) {
				StretchBBox(ref min, ref max, minc);
				StretchBBox(ref min, ref max, maxc);
				valid = true;
			}
		}
		// True if this object or any descendant contributed; otherwise min and max stay at the
		// sentinels.
		return valid;
	}

	public static Bounds GetTotalBounds(this Transform transform) {
		Vector3 min, max;
		// The validity flag is dropped, so with nothing found the Bounds is built from the
		// sentinel values.
		GetTotalBounds(out min, out max, transform);
		return new Bounds{min=min, max=max};
	}

	public static Bounds GetMeshBounds(GameObject obj) {
		Mesh mesh = GetObjectMesh(obj);
		if(mesh!=null) {
			// Returns the mesh's own local-space bounds, whereas the fallback uses a world
			// position.
			return mesh.bounds;
		} else {
			return new Bounds(obj.transform.position, Vector3.zero);
		}
	}

	public static Vector3[] GetBBoxCorners(Vector3 min, Vector3 max) {
		// Corner index bits choose max for x (bit 2), y (bit 1) and z (bit 0); for example, index
		// 5 is (max.x, min.y, max.z).
		return new Vector3[] {
			new Vector3(min.x, min.y, min.z),
			new Vector3(min.x, min.y, max.z),
			new Vector3(min.x, max.y, min.z),
			new Vector3(min.x, max.y, max.z),
			new Vector3(max.x, min.y, min.z),
			new Vector3(max.x, min.y, max.z),
			new Vector3(max.x, max.y, min.z),
			new Vector3(max.x, max.y, max.z)
		};
	}

	// Gets bounds of object and children's colliders relative to a specific point.
	public static bool GetRelativeColliderBBox(GameObject obj, Transform root, out Vector3 min, out Vector3 max, ToLocalCB toLocalCB=null) {
		InitMinMax(out min, out max);
		if(obj.CompareTag("Highlight")) {
			// Stop recusing if it's a highlight object.
			return false;
		}
		Vector3 bmin, bmax;
		Collider[] colliders = obj.GetComponents<Collider>();
		for(int i=0; i<colliders.Length; i++) {
			BoxCollider box = colliders[i] as BoxCollider;
			SphereCollider sphere = colliders[i] as SphereCollider;
			CapsuleCollider capsule = colliders[i] as CapsuleCollider;
			MeshCollider mesh = colliders[i] as MeshCollider;
			Vector3[] bboxPts = null;
			if(box!=null) {
				Vector3 center = box.center;
				Vector3 halfSize = box.size/2;
				bmin = center - halfSize;
				bmax = center + halfSize;
				bboxPts = GetBBoxCorners(bmin, bmax);
			} else if(sphere!=null) {
				bmin = sphere.center;
				bmin.x -= sphere.radius;
				bmin.y -= sphere.radius;
				bmin.z -= sphere.radius;
				bmax = sphere.center;
				bmax.x += sphere.radius;
				bmax.y += sphere.radius;
				bmax.z += sphere.radius;
				bboxPts = GetBBoxCorners(bmin, bmax);
			} else if(capsule!=null) {
				bmin = capsule.center;
				bmin.x -= capsule.radius;
				bmin.y -= capsule.radius;
				bmin.z -= capsule.radius;
				bmax = capsule.center;
				bmax.x += capsule.radius;
				bmax.y += capsule.radius;
				bmax.z += capsule.radius;
				// capsule.direction indexes the axis (0 x, 1 y, 2 z) that is extended by half the
				// height.
				bmin[capsule.direction] -= capsule.height/2;
				bmax[capsule.direction] += capsule.height/2;
				bboxPts = GetBBoxCorners(bmin, bmax);
			} else if(mesh!=null && mesh.sharedMesh!=null) {
				bmin = mesh.sharedMesh.bounds.min;
				bmax = mesh.sharedMesh.bounds.max;
				bboxPts = GetBBoxCorners(bmin, bmax);
			} else {
				// Other collider types only offer world-space bounds, so their corners go through
				// WorldToLocal, or are used directly when root is null.
				bmin = colliders[i].bounds.min;
				bmax = colliders[i].bounds.max;
				if(root==null) {
					StretchBBox(ref min, ref max, bmin);
					StretchBBox(ref min, ref max, bmax);
				} else {
					Vector3[] worldBBoxPts = GetBBoxCorners(bmin, bmax);
					for(int j=0; j<worldBBoxPts.Length; j++) {
						StretchBBox(ref min, ref max, WorldToLocal(root, worldBBoxPts[j], toLocalCB));
					}
				}
			}
			if(bboxPts!=null) {
				for(int j=0; j<bboxPts.Length; j++) {
					StretchBBox(ref min, ref max, RelativeTransformPt(root, obj.transform, bboxPts[j], toLocalCB));
				}
			}
		}
		// Go through the children, and if they have colliders,
		// add on their bounds.
		Transform tr = obj.transform;
		for(int i=0; i<tr.childCount; i++) {
			// Children are measured against the same root, so their boxes merge directly into this
			// one.
			if(GetRelativeColliderBBox(tr.GetChild(i).gameObject, root, out bmin, out bmax, toLocalCB)) {
				StretchBBox(ref min, ref max, bmin);
				StretchBBox(ref min, ref max, bmax);
			}
		}
		return max.x>=min.x;
	}

	public static Bounds GetRelativeColliderBounds(GameObject obj, Transform root, ToLocalCB toLocalCB=null) {
		Vector3 min, max;
		if(!GetRelativeColliderBBox(obj, root, out min, out max, toLocalCB)) {
			// default(Bounds) has zero centre and zero size.
			return default(Bounds);
		}
		return new Bounds((min+max)/2, max-min);
	}

	public static bool GetRelativeMeshBBox(GameObject obj, Transform root, out Vector3 min, out Vector3 max, RelativeTransformPtCB relativeTransformPt=null) {
		InitMinMax(out min, out max);
		if(obj.CompareTag("Highlight")) {
			// Stop recusing if it's a highlight object.
			return false;
		}
		Vector3 bmin, bmax;
		Mesh mesh = GetObjectMesh(obj);
		// Meshes with fewer than three triangle indices are treated as absent.
		if(mesh!=null && mesh.triangles.Length<3) {
			mesh = null;
		}
		if(mesh!=null) {
			if(relativeTransformPt==null) {
				// The default is chosen once and passed down, so every child uses the same
				// transform callback.
				relativeTransformPt = RelativeTransformPt;
			}
			bmin = mesh.bounds.min;
			bmax = mesh.bounds.max;
			Vector3[] bboxPts = GetBBoxCorners(bmin, bmax);
			for(int i=0; i<bboxPts.Length; i++) {
				StretchBBox(ref min, ref max, relativeTransformPt(root, obj.transform, bboxPts[i], null));
			}
		}
		Transform tr = obj.transform;
		for(int i=0; i<tr.childCount; i++) {
			if(GetRelativeMeshBBox(tr.GetChild(i).gameObject, root, out bmin, out bmax, relativeTransformPt)) {
				StretchBBox(ref min, ref max, bmin);
				StretchBBox(ref min, ref max, bmax);
			}
		}
		return max.x>=min.x;
	}
}
