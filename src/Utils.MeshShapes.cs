/*
 * Builds and edits Unity meshes and 2D outlines, with a few Transform hierarchy helpers.
 * CreateCone and the wire-box builders fill vertex and index arrays directly: the straight wire
 * box fixes its triangle layout once in InitStraightWireBoxMesh, then UpdateWireBoxMesh rewrites
 * only positions, while a curved box is rebuilt from scratch along a Curve. CutPolygon records
 * where an outline crosses a plane in CrossPt records, links them, then walks them to emit the
 * pieces on the negative side. TrimMesh keeps the negative side of a plane, and SubdivideMesh
 * splits straddling triangles but keeps both sides.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils
{
	/// <summary>
	/// Apex sits at the origin and the rim at y = height, so the cone opens upward. Each division
	/// uses a rim vertex and its own apex copy, for 2*numDivs side vertices and numDivs side
	/// triangles. A cap adds numDivs rim vertices and a fan of numDivs-2 triangles; for numDivs = 4
	/// that gives 12 vertices and 6 triangles.
	/// </summary>
	public static Mesh CreateCone( float height, float rad, int numDivs, bool isCapped=true)
	{
		int numVerts = numDivs * 2;
		int numTris = numDivs;
		if (isCapped)
		{
			numVerts += numDivs;
			numTris += (numDivs - 2);
		}

		Vector3[] verts = new Vector3[numVerts];
		Vector3[] normals = new Vector3[ numVerts];
		int[] tris = new int[ numTris * 3];

		// Side normals come from the slant: the y part is -rad/hyp and the radial part scales by
		// height/hyp, so each is unit length.
		float hyp = Mathf.Sqrt( height * height + rad * rad);
		float invHyp = -rad / hyp;
		float invHeight = height / hyp;
		float angle;
		float sinAngle, cosAngle;
		Vector3 vert = Vector3.zero, normal = Vector3.zero;
		int i;
		int vertPos = 0, triPos = 0;

		// sides
		vert.y = height;
		normal.y = invHyp;
		for( i=0; i<numDivs; ++i)
		{
			angle = (i * (float)System.Math.PI * 2.0f) / numDivs;
			sinAngle = Mathf.Sin( angle);
			cosAngle = Mathf.Cos( angle);

			vert.x = cosAngle * rad;
			vert.z = sinAngle * rad;
			normal.x = cosAngle * invHeight;
			normal.z = sinAngle * invHeight;
			verts[ vertPos] = vert;
			normals[ vertPos] = normal;

			// The apex copy's normal is taken half a division further round, midway between this
			// rim vertex and the next.
			angle += (float)System.Math.PI / (float)numDivs;
			sinAngle = Mathf.Sin( angle);
			cosAngle = Mathf.Cos( angle);
			normal.x = cosAngle * invHeight;
			normal.z = sinAngle * invHeight;
			++vertPos;

			verts[ vertPos] = Vector3.zero;
			normals[ vertPos] = normal;

			// Triangle is this rim vertex, the next rim vertex (two slots on, since rim and apex
			// alternate), and this apex; the last division wraps to rim vertex 0.
			tris[ triPos++] = vertPos-1;
			if (i<numDivs-1)
				tris[ triPos++] = (vertPos+1);
			else
				tris[ triPos++] = (0);

			tris[ triPos++] = vertPos++;
		}

		// The cap repeats the rim positions with an upward normal, since the side vertices carry
		// slanted normals and cannot be shared.
		if (isCapped)
		{
			int start = vertPos;
			normal.Set( 0.0f, 1.0f, 0.0f);
			for( i=0; i<numDivs; ++i)
			{
				angle = (i * (float)System.Math.PI * 2.0f) / numDivs;
				sinAngle = Mathf.Sin( angle);
				cosAngle = Mathf.Cos( angle);

				vert.x = cosAngle * rad;
				vert.z = sinAngle * rad;

				verts[ vertPos] = vert;
				normals[ vertPos] = normal;
				// Fan triangles start once a third rim vertex exists, each joining the current,
				// previous and first cap vertex.
				if (i >= 2)
				{
					tris[ triPos++] = vertPos;
					tris[ triPos++] = vertPos-1;
					tris[ triPos++] = start;
				}
				++vertPos;
			}
		}

		Mesh m = new Mesh();
		m.vertices = verts;
		m.normals = normals;
		m.triangles = tris;

		return m;
	}

	/// <summary>
	/// Six faces, each a frame of 4 outer and 4 inner vertices, give 48 vertices; each face has 4
	/// frame sides of 2 quads, both windings, so 24 triangles and 288 indices. When the mesh
	/// already has those counts it is left as is, so repeated updates only rewrite positions.
	/// </summary>
	private static void InitStraightWireBoxMesh( Mesh mesh)
	{
		int numVerts = 48;
		int numTriInds = 288;
		if (mesh.vertices != null && mesh.vertices.Length == numVerts &&
			mesh.triangles != null && mesh.triangles.Length == numTriInds)
			return;

		Vector3[] verts = new Vector3[ numVerts];
		int[] tris = new int[ numTriInds];
		float sign;
		int xyz, inOut;
		int vertPos = 0, triPos = 0;

		// One frame per box face: 4 outer vertices, then 4 inner vertices.
		for( xyz=0; xyz<3; ++xyz)
		{
			// Two passes, sign -1 then 1, one for each face along this axis.
			for( sign = -1.0f; sign < 1.5f; sign += 2.0f)
			{
				for( int k=0; k<4; ++k)
				{
					// Quad k joins outer edge k..next with inner edge k+4..next+4; next wraps 3 to
					// 0 to close the frame.
					int next = (k+1)%4;
					tris[ triPos++] = vertPos + k;
					tris[ triPos++] = vertPos + next;
					tris[ triPos++] = vertPos + k + 4;
					tris[ triPos++] = vertPos + next;
					tris[ triPos++] = vertPos + next + 4;
					tris[ triPos++] = vertPos + k + 4;

					// Back faces.
					tris[ triPos++] = vertPos + k;
					tris[ triPos++] = vertPos + k + 4;
					tris[ triPos++] = vertPos + next;
					tris[ triPos++] = vertPos + next;
					tris[ triPos++] = vertPos + k + 4;
					tris[ triPos++] = vertPos + next + 4;
				}

				// These positions are placeholders; UpdateWireBoxMesh overwrites every component
				// of all 48 vertices in this same order.
				for( inOut=0; inOut<2; ++inOut)
				{
					verts[ vertPos++] = new Vector3( 0, -1.0f, -1.0f);
					verts[ vertPos++] = new Vector3( 0, -1.0f,  1.0f);
					verts[ vertPos++] = new Vector3( 0,  1.0f,  1.0f);
					verts[ vertPos++] = new Vector3( 0,  1.0f, -1.0f);
				}
			}
		}

		mesh.Clear();
		mesh.vertices = verts;
		mesh.triangles = tris;
	}

	/// <summary>
	/// Each frame width is clamped to a quarter of the box size on its axis, e.g. min.x = 0, max.x
	/// = 2 and wireWidth = 1 give widths.x = 0.5, so inner edges never cross. A curved Curve hands
	/// off to CreateCurvedWireBoxMesh, which rebuilds the whole mesh.
	/// </summary>
	public static void UpdateWireBoxMesh( Mesh mesh, 
											  Vector3 min, Vector3 max,
											  float wireWidth,
											  Curve curve)
	{
		Vector3 widths = new Vector3(wireWidth, wireWidth, wireWidth);

		if (widths.x > (max.x - min.x)/4)
			widths.x = (max.x - min.x)/4;
		if (widths.y > (max.y - min.y)/4)
			widths.y = (max.y - min.y)/4;
		if (widths.z > (max.z - min.z)/4)
			widths.z = (max.z - min.z)/4;

		if (curve != null && curve.IsCurved())
		{
			CreateCurvedWireBoxMesh( mesh, min, max, widths, curve);
			return;
		}

		// INITIALIZE BOX STRUCTURE
		// Vertices are ordered LTop, LBase, RBase, RTop.
		InitStraightWireBoxMesh( mesh);

		Vector3 iMin, iMax;
		// Inner box is the outer box shrunk by the clamped widths on every side, giving the
		// frame's inner edges.
		iMin = new Vector3( min.x + widths.x, min.y + widths.y, min.z + widths.z);
		iMax = new Vector3( max.x - widths.x, max.y - widths.y, max.z - widths.z);

		Vector3[] verts = mesh.vertices;
		Vector3 lPos, rPos, ext;

		int verPos = 0;
		for( int xyz=0; xyz<3; ++xyz)
		{
			// xyz is the axis the face is fixed on; yi and zi, from IncMod3, index the two
			// coordinates laid out around the face.
			int yi = IncMod3(xyz);
			int zi = IncMod3(yi);
			// Two passes, as in InitStraightWireBoxMesh, so the vertex order matches the triangle
			// indices set there.
			for( float sign = -1.0f; sign <= 1.2f; sign += 2.0f)
			{
				for (int inOut=0; inOut<2; ++inOut)
				{
					if (inOut == 0)
					{
						lPos = min;
						rPos = max;
					}
					else
					{
						lPos = iMin;
						rPos = iMax;
					}
					ext = (sign<0)?min:max;

					// Writing components through the array element changes the stored Vector3 in
					// place, since an array element is a variable.
					verts[verPos][xyz] = ext[xyz];
					verts[verPos][yi]  = lPos[yi];
					verts[verPos][zi]  = lPos[zi];
					++verPos;

					verts[verPos][xyz] = ext[xyz];
					verts[verPos][yi]  = lPos[yi];
					verts[verPos][zi]  = rPos[zi];
					++verPos;

					verts[verPos][xyz] = ext[xyz];
					verts[verPos][yi]  = rPos[yi];
					verts[verPos][zi]  = rPos[zi];
					++verPos;

					verts[verPos][xyz] = ext[xyz];
					verts[verPos][yi]  = rPos[yi];
					verts[verPos][zi]  = lPos[zi];
					++verPos;
				}
			}
		}
		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// The box's x range is laid along the curve by arc length and its z range across it along the
	/// curve normal, with y kept as given. The mesh has two end frames, two side walls and a top
	/// and bottom, each a band with an open middle, and every triangle is added again reversed so
	/// it shows from both sides.
	/// </summary>
	public static void CreateCurvedWireBoxMesh( Mesh mesh,
												Vector3 min, Vector3 max,
												Vector3 widths,
												Curve curve)
	{
		mesh.Clear();

		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		List<Vector3> pts = new List<Vector3>();

		Vector3 pt, edgePt, normal;
		Vector3 halfDif = (max - min)/2.0f;

		int i, j, k, inds, first;

		// Find channels
		float len = curve.ArcLength();
		float xMid = ((min.x + max.x)/2.0f);
		// Centres the box on the curve: with len = 10, min.x = -1 and max.x = 1, midDist = 5, so
		// the ends sit at distances 4 and 6.
		float midDist = (len /2.0f) - xMid;
		Vector3 startPt = curve.GetPtAtDist( min.x + midDist, 0.0f);
		Vector3 startNorm = -curve.GetNormal( startPt, true);
		Vector3 endPt = curve.GetPtAtDist( max.x + midDist, 0.0f);
		Vector3 endNorm = -curve.GetNormal( endPt, true);


		// Vertical walls on ends.
		for( k=0; k<2; ++k)
		{
			if (k == 0)
			{
				pt = startPt;
				normal = startNorm;
			}
			else
			{
				pt = endPt;
				normal = endNorm;
			}
			first = verts.Count;

			// Vert wall at start.
			edgePt = pt + normal*halfDif.z;
			verts.Add( new Vector3( edgePt.x, min.y, edgePt.z));
			verts.Add( new Vector3( edgePt.x, max.y, edgePt.z));
					
			edgePt = pt - normal*halfDif.z;
			verts.Add( new Vector3( edgePt.x, max.y, edgePt.z));
			verts.Add( new Vector3( edgePt.x, min.y, edgePt.z));

			// Inner surface
			edgePt = verts[first] - normal*widths.z;
			verts.Add( new Vector3( edgePt.x, min.y+widths.y, edgePt.z));
			verts.Add( new Vector3( edgePt.x, max.y-widths.y, edgePt.z));

			edgePt = verts[first+2] + normal*widths.z;
			verts.Add( new Vector3( edgePt.x, max.y-widths.y, edgePt.z));
			verts.Add( new Vector3( edgePt.x, min.y+widths.y, edgePt.z));

			for( i=0; i<4; ++i)
			{
				j = IncMod( i, 4);
				tris.Add( first+i);
				tris.Add( first+j);
				tris.Add( first+4+i);

				tris.Add( first+4+i);
				tris.Add( first+j);
				tris.Add( first+4+j);
			}
		}

		// Walls on curvey things.
		float startFrac = (min.x + widths.x + midDist) / len;
		float endFrac = (max.x - widths.x + midDist) / len;
		curve.GetOutline( pts, IncludeEnds.Both, 0.0f, 0, startFrac, endFrac, 0.0f, float.MaxValue, defaultFullCircleSubdivs, 3);



		// walls
		for( k=0; k<2; ++k)
		{
			// Short quad from each end frame's edge to the first or last outline point, bridging
			// the gap the inset fractions leave.
			for( j=0; j<2; ++j)
			{
				if (j==0)
				{
					pt = startPt;
					normal = (k==0)?-startNorm:startNorm;
					inds = 0;
				}
				else
				{
					pt = endPt;
					normal = (k==0)?-endNorm:endNorm;
					inds = pts.Count-1;
				}
				first = verts.Count;

				// First part.
				edgePt = pt + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, min.y, edgePt.z));
				verts.Add( new Vector3( edgePt.x, max.y, edgePt.z));

				normal = curve.GetNormal( pts[inds], true);
				if (k == 1)
					normal = -normal;
						
				edgePt = pts[inds] + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, max.y, edgePt.z));
				verts.Add( new Vector3( edgePt.x, min.y, edgePt.z));

				tris.Add( first);
				tris.Add( first+1);
				tris.Add( first+2);
				tris.Add( first);
				tris.Add( first+2);
				tris.Add( first+3);
			}

			first = verts.Count;
			// pairs with GetOutline( ..., 3);
			for(int pt_i = 0; pt_i < pts.Count; ++pt_i)
			{
				normal = curve.GetNormal( pts[pt_i], true);
				if (k == 1)
					normal = -normal;

				edgePt = pts[pt_i] + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, min.y,             edgePt.z));
				verts.Add( new Vector3( edgePt.x, min.y + widths.y,  edgePt.z));
				verts.Add( new Vector3( edgePt.x, max.y - widths.y,  edgePt.z));
				verts.Add( new Vector3( edgePt.x, max.y,             edgePt.z));
			}

			// Each point adds 4 vertices at increasing height; each segment gets a lower quad
			// (slots 0 to 1) and an upper quad (slots 2 to 3), leaving the middle open.
			for( i=1; i<pts.Count; ++i)
			{
				inds = i * 4;
				// 2 triangles
				tris.Add( first + inds - 4);
				tris.Add( first + inds - 3);
				tris.Add( first + inds + 0);
				tris.Add( first + inds + 0);
				tris.Add( first + inds - 3);
				tris.Add( first + inds + 1);

				// 2 triangles
				tris.Add( first + inds - 2);
				tris.Add( first + inds - 1);
				tris.Add( first + inds + 2);
				tris.Add( first + inds + 2);
				tris.Add( first + inds - 1);
				tris.Add( first + inds + 3);
			}
		}


		// Floors and ceilings
		for(int yr = 0; yr < 2; ++yr)
		{
			float yVal = (yr==0)?max.y:min.y;
			for(int startOrEnd = 0; startOrEnd < 2; ++startOrEnd)
			{
				if (startOrEnd == 0)
				{
					pt = startPt;
					normal = startNorm;
					inds = 0;
				}
				else
				{
					pt = endPt;
					normal = endNorm;
					inds = pts.Count-1;
				}
				first = verts.Count;

				// First part.
				edgePt = pt - normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));
				edgePt = pt + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));
						
				normal = -curve.GetNormal( pts[inds], true);
				edgePt = pts[inds] + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));
				edgePt = pts[inds]- normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));

				tris.Add( first);
				tris.Add( first+1);
				tris.Add( first+2);
				tris.Add( first);
				tris.Add( first+2);
				tris.Add( first+3);
			}

			first = verts.Count;
			// pairs with GetOutline( ..., 3);
			for(int pt_i = 0; pt_i < pts.Count; ++pt_i)
			{
				normal = -curve.GetNormal( pts[pt_i], true);

				edgePt = pts[pt_i] - normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));

				// Inner rows sit widths.z in from each outer edge, so each strip is a band along
				// both edges of the top or bottom.
				edgePt = pts[pt_i] - normal*(halfDif.z - widths.z);
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));

				edgePt = pts[pt_i] + normal*(halfDif.z - widths.z);
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));

				edgePt = pts[pt_i] + normal*halfDif.z;
				verts.Add( new Vector3( edgePt.x, yVal, edgePt.z));
			}

			for( i=1; i<pts.Count; ++i)
			{
				inds = i * 4;
				// 2 triangles
				tris.Add( first + inds - 4);
				tris.Add( first + inds - 3);
				tris.Add( first + inds + 0);
				tris.Add( first + inds + 0);
				tris.Add( first + inds - 3);
				tris.Add( first + inds + 1);

				// 2 triangles
				tris.Add( first + inds - 2);
				tris.Add( first + inds - 1);
				tris.Add( first + inds + 2);
				tris.Add( first + inds + 2);
				tris.Add( first + inds - 1);
				tris.Add( first + inds + 3);
			}
		}

		// Add the inverse triangles.
		first = tris.Count;
		for( i=0; i<first; i+=3)
		{
			tris.Add( tris[i]);
			tris.Add( tris[i+2]);
			tris.Add( tris[i+1]);
		}

		mesh.vertices = verts.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateBounds();
	}

	// A cut line crossing a polygon outline (a linked list of points)
	public class CrossPt
	{
		public LinkedListNode<Vector3> mNode;      // Outline point before the crossing
		public LinkedListNode<Vector3> mExitNode;  // Where the cut leaves the polygon again
		public Vector3 mPt;                        // Coords
		public float mUpCoord;                     // Position along the cut, to pair crossings
		public int mDirSign;                       // 1=crosses into the polygon, -1 out of it
		public bool mDone;                         // Polygon cut along this crossing
	}

	/// <summary>
	/// For each crossing logs its sort coordinate, point, direction and the edge it lies on; an
	/// edge from the last node wraps back to the first.
	/// </summary>
	public static void LogCrossPts( List<CrossPt> crossPts, string title=null)
	{
		if (title == null)
			title = " ";
		else
			title += ": ";
		Log( title + crossPts.Count + " crossPts");
		for( int pos=0; pos<crossPts.Count; ++pos)
		{
			LinkedListNode<Vector3> start = crossPts[pos].mNode;
			LinkedListNode<Vector3> end = start.Next;
			if (end == null)
			{
				end = start;
				while (end.Previous != null)
					end = end.Previous;
			}
			Log( "    " + pos + ": " + crossPts[pos].mUpCoord +
				", " + crossPts[pos].mPt + ", dir " + crossPts[pos].mDirSign + ", " +
					start.Value + " to " + end.Value);
		}

	}

	/// <summary>
	/// Signed value is dot(p, cutNorm) - dot(cutPt, cutNorm); only the part below -eps is kept. A
	/// polygon wholly below comes back unchanged, one with no point below gives an empty list, and
	/// a crossed one gives one new list per piece.
	/// </summary>
	public static List<LinkedList<Vector3>> CutPolygon( LinkedList<Vector3> polygon, 
														Vector3 cutPt, Vector3 cutNorm,
														Vector3 up,
														float eps = 0.001f)
	{
		List<LinkedList<Vector3>> outPolys = new List<LinkedList<Vector3>>();
		if (polygon.First == null)
			return outPolys;

		LinkedList<Vector3> currPoly;
		LinkedListNode<Vector3> node, nextNode, currNode, startNode, exitNode;

		List<CrossPt> crossPts = new List<CrossPt>();
		CrossPt crossPt;

		float maxDot = Vector3.Dot( cutPt, cutNorm);
		float currVal = 0, prevVal = 0;
		int baseCount = polygon.Count;
		int i, j, num;

		// Scanning starts at the first node not below -eps, so the first crossing always goes
		// downward (mDirSign -1) and crossings then alternate; that is why an upward crossing
		// always has an earlier entry to link to.
		node = polygon.First;
		while (node != null)
		{
			currVal = Vector3.Dot( node.Value, cutNorm) - maxDot;
			if (currVal >= -eps)
				break;
			node = node.Next;
		}
		if (node == null)
		{
			// All out, nothing cut.
			outPolys.Add( polygon);
			return outPolys;
		}

		// baseCount cyclic steps return to the starting node, so every edge, including
		// last-to-first, is tested once.
		for( j=0; j<baseCount; ++j)
		{
			prevVal = currVal;
			currNode = node;

			node = GetNextCyclic( node, polygon);
			currVal = Vector3.Dot( node.Value, cutNorm) - maxDot;

			if ((currVal < -eps) != (prevVal < -eps))
			{
				// Found a crossing.
				crossPt = new CrossPt();
				crossPt.mNode = currNode;
				crossPt.mDirSign = (currVal > prevVal)?1:-1;
				// Fraction prevVal/(prevVal - currVal) is where the linearly varying signed value
				// reaches zero along the edge.
				crossPt.mPt = Interp( currNode.Value, node.Value, prevVal/(prevVal - currVal));

				// Find polygon coordinate of the crossing point, so we can match up
				// inner and outer cuts.
				Vector3 pt = Interp( currNode.Value, node.Value, (prevVal+eps*2)/(prevVal - currVal));
				crossPt.mUpCoord = Vector3.Dot( pt, up);
				crossPt.mDone = false;

				// A downward crossing's mExitNode becomes the node of the next upward crossing, so
				// walking from it to its exit visits just the kept run of nodes below the plane.
				if (crossPt.mDirSign > 0)
				{
					// We are coming into the polygon now.
					// Set up links so that we always have the exit node for a start of a crossing.
					// (ie, if inner to outer, set the inner node exit to the outer node);
					// (if outer to inner, set prior exit to the outer node).
					crossPt.mExitNode = crossPts[crossPts.Count-1].mNode;
					crossPts[crossPts.Count-1].mExitNode = crossPt.mNode;
				}
				crossPts.Add( crossPt);
			}
		}

		j = crossPts.Count;
		if (j == 0)
		{
			// No cuts, probably the whole thing's out.
			if (prevVal < -eps)	
				outPolys.Add( polygon);
			return outPolys;
		}

		// Sort the cuts based on the axis perpendicular to the cut plane.
		crossPts.Sort( (CrossPt a, CrossPt b) => {return a.mUpCoord.CompareTo( b.mUpCoord);});

		// Move overlapping mDirSign==1's to ends, overlapping mDirSign==-1 to beginnings.
		num = crossPts.Count;
		// Adjacent crossings with nearly equal up coordinates are swapped when the first repeats
		// its predecessor's direction.
		for( i=1; i<num-1; ++i)
		{
			if (AlmostEqual( crossPts[i].mUpCoord, crossPts[i+1].mUpCoord, eps) &&
				crossPts[i].mDirSign == crossPts[i-1].mDirSign)
			{
				crossPt = crossPts[i];
				crossPts[i] = crossPts[i+1];
				crossPts[i+1] = crossPt;
			}
		}
		// Arrange mDirSign==1's to end and mDirSign==-1's to start.
		if (crossPts[0].mDirSign < 0)
		{
			// we have a -1 in first slot, reverse all.
			crossPts.Reverse();
		}

		// Now go through till we find an unassigned cut.
		for( i=0; i<num; ++i)
		{
			crossPt = crossPts[i];
			if (crossPt.mDone)
				continue;

			// This is an exit wound, go around it and record the pts.
			startNode = crossPt.mNode;
			currPoly = new LinkedList<Vector3>();
			int scan = i;
			while(true)
			{
				nextNode = new LinkedListNode<Vector3>( crossPt.mPt);
				currPoly.AddLast( nextNode);
				crossPt.mDone = true;

				// Find the next crosspt coming in (find the -1).
				int dir = crossPt.mDirSign;
				for( ++scan; scan<num; ++scan)
				{
					dir += crossPts[scan].mDirSign;
					if (dir == 0)
						break;
				}
				// Running sum never reached zero, so the crossings cannot be paired; pieces built
				// so far are returned.
				if (dir != 0)
				{
					// Unmatched 1/-1's.
					return outPolys;
				}
				crossPt = crossPts[scan];

				nextNode = new LinkedListNode<Vector3>( crossPt.mPt);
				currPoly.AddLast( nextNode);
				crossPt.mDone = true;

				node = crossPt.mNode;
				exitNode = crossPt.mExitNode;
				while( node != exitNode)
				{
					node = GetNextCyclic( node, polygon);
					nextNode = new LinkedListNode<Vector3>( node.Value);
					currPoly.AddLast( nextNode);
				}

				// Find the next crosspoint going out.
				if (node == startNode)
					break;

				for( scan=0; scan<num; ++scan)
				{
					if (crossPts[scan].mNode == node)
						break;
				}

				crossPt = crossPts[scan];
			}
			outPolys.Add(currPoly);
		}
		return outPolys;
	}

	// Keep untouched pieces. Elements should not have cyclic links.
	public static List<LinkedList<Vector3>> CutPolygons(  List<LinkedList<Vector3>> polygons, 
														  Vector3 cutPt, Vector3 cutNorm,
														  Vector3 up,
														  float eps = 0.001f)
	{
		// Results of each CutPolygon are concatenated in input order, so a polygon wholly below
		// the plane is kept and one wholly above adds nothing.
		List<LinkedList<Vector3>> outPolys = new List<LinkedList<Vector3>>();
		for( int p_index = 0; p_index < polygons.Count; ++p_index)
		{
			outPolys.AddRange( CutPolygon( polygons[p_index], cutPt, cutNorm, up, eps));
		}
		return outPolys;
	}

	/// <summary>
	/// Keeps the part where the plane value is below eps. A mesh with no vertex above eps comes
	/// back as the same object, and one with no vertex below -eps gives null. Otherwise a new mesh
	/// is built with only positions, uv and triangles copied.
	/// </summary>
	public static Mesh TrimMesh( Mesh m, 
								 Vector4 planeEqn,
								 float eps)
	{
		if (m == null)
			return null;
		
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();

		Vector3[] pts = new Vector3[3];
		Vector2[] st = new Vector2[3];
		float[] test = new float[3];
		int[] sign = new int[3];
		int[] tri = new int[3];
		// map takes an original vertex index to its index in the new list; it is filled only for
		// kept vertices.
		int[] map = new int[m.vertices.Length];

		int v, evict, keep, topP;
		int mapPos = 0;
		int num;
		bool allIn = true;
		bool allOut = true;
		for( v=0; v<m.vertices.Length; ++v)
		{
			pts[0] = m.vertices[v];
			test[0] = ApplyPlaneEqn( pts[0], planeEqn);

			if (test[0] < eps)
			{
				map[v] = mapPos++;
				verts.Add( pts[0]);
				if (m.uv != null)
					uvs.Add( m.uv[v]);
			}
			if (test[0] < -eps)
				allOut = false;
			else if (test[0] > eps)
				allIn = false;
		}

		if (allIn)
			return m;
		else if (allOut)
			return null;

		topP = 0;
		while( topP < m.triangles.Length)
		{
			tri[0] = m.triangles[ topP++];
			tri[1] = m.triangles[ topP++];
			tri[2] = m.triangles[ topP++];

			pts[0] = m.vertices[ tri[0]];
			pts[1] = m.vertices[ tri[1]];
			pts[2] = m.vertices[ tri[2]];
			test[0] = ApplyPlaneEqn( pts[0], planeEqn);
			test[1] = ApplyPlaneEqn( pts[1], planeEqn);
			test[2] = ApplyPlaneEqn( pts[2], planeEqn);
			sign[0] = Sign( test[0], eps);
			sign[1] = Sign( test[1], eps);
			sign[2] = Sign( test[2], eps);
			if (m.uv != null)
			{
				st[0] = m.uv[ tri[0]];
				st[1] = m.uv[ tri[1]];
				st[2] = m.uv[ tri[2]];
			}

			// Triangles with no vertex on the positive side keep their vertices through map; those
			// with none on the negative side are dropped, as no branch handles them.
			if (sign[0]<=0 && sign[1]<=0 && sign[2]<=0)
			{
				// Keep 'em all.
				tris.Add( map[tri[0]]);
				tris.Add( map[tri[1]]);
				tris.Add( map[tri[2]]);
			}
			else if (sign[0]<0 || sign[1]<0 || sign[2]<0)
			{
				// num counts the vertices on the negative side and v is the one alone on its side:
				// with one negative vertex v is it, with two v is the positive one.
				num = 1;

				// Figure out which dog to piss on.
				if (sign[0]<0)
				{
					if (sign[1] < 0)
					{
						// lone dog
						v = 2;
						num = 2;
					}
					else if (sign[2] < 0)
					{
						// lone dog
						v = 1;
						num = 2;
					}
					else
						v = 0;
				}
				else if (sign[1]<0)
				{
					if (sign[2] < 0)
					{
						v = 0;
						num = 2;
					}
					else
						v = 1;
				}
				else
					v = 2;

				// v is the lone dog.
				evict = DecMod3(v);
				keep = IncMod3(v);

				// All the tests are on vertices, 
				// pts[v] is lone dog, pts[keep] is pissing dog, pts[evict] is dieing dog
				pts[evict] = Interp( pts[evict], pts[v], Ratio( 0.0f, test[evict], test[v]));
				pts[keep] = Interp( pts[keep], pts[v], Ratio( 0.0f, test[keep], test[v]));
				if (m.uv != null)
				{
					st[evict] = Interp( st[evict], st[v], Ratio( 0.0f, test[evict], test[v]));
					st[keep] = Interp( st[keep], st[v], Ratio( 0.0f, test[keep], test[v]));
				}


				// Make updated triangle from clipping planes.
				if (num == 1)
				{
					// Lone dog, all clipped on pis string.
					tri[evict] = verts.Count;
					verts.Add( pts[evict]);
					tri[v] = map[ tri[v]];
					tri[keep] = verts.Count;
					verts.Add( pts[keep]);
					if (m.uv != null)
					{
						uvs.Add( st[evict]);
						uvs.Add( st[keep]);
					}
				}
				else
				{
					// 0 to 1 dogs clipped: 2 tris.
					tri[evict] = map[ tri[evict]];
					tri[v] = verts.Count;
					verts.Add( pts[evict]);
					tri[keep] = map[ tri[keep]];
					tris.Add( tri[0]);
					tris.Add( tri[1]);
					tris.Add( tri[2]);
					tri[evict] = tri[v];
					tri[v] = verts.Count;
					verts.Add( pts[keep]);
					if (m.uv != null)
					{
						uvs.Add( st[evict]);
						uvs.Add( st[keep]);
					}
				}
				tris.Add( tri[0]);
				tris.Add( tri[1]);
				tris.Add( tri[2]);
			}
		}

		Mesh m2 = new Mesh();
		m2.name = m.name;
		m2.vertices = verts.ToArray();
		if (m.uv != null)
			m2.uv = uvs.ToArray();
		m2.triangles = tris.ToArray();
		return m2;
	}

	public static Mesh TrimMesh( Mesh m,
								 Vector3 planePt,
								 Vector3 norm,
								 float eps)
	{
		Vector4 planeEqn = CalcPlaneEqn( planePt, norm);
		return TrimMesh( m, planeEqn, eps);
	}

	/// <summary>
	/// Like TrimMesh but keeps both sides: all original vertices keep their indices and straddling
	/// triangles are split into three at the plane. A mesh wholly on one side is returned as the
	/// same object.
	/// </summary>
	public static Mesh SubdivideMesh( Mesh m,
								 Vector4 planeEqn,
								 float eps)
	{
		if (m == null)
			return null;
		
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();

		Vector3[] pts = new Vector3[3];
		Vector2[] st = new Vector2[3];
		float[] test = new float[3];
		int[] sign = new int[3];
		int[] tri = new int[3];

		int v, evict, keep, topP;
		bool allIn = true;
		bool allOut = true;
		for( v=0; v<m.vertices.Length; ++v)
		{
			pts[0] = m.vertices[v];
			test[0] = ApplyPlaneEqn( pts[0], planeEqn);
			verts.Add( pts[0]);
			if (m.uv != null)
				uvs.Add( m.uv[v]);
			if (test[0] < -eps)
				allOut = false;
			else if (test[0] > eps)
				allIn = false;
		}

		if (allIn || allOut)
			return m;

		topP = 0;
		while( topP < m.triangles.Length)
		{
			tri[0] = m.triangles[ topP++];
			tri[1] = m.triangles[ topP++];
			tri[2] = m.triangles[ topP++];

			pts[0] = m.vertices[ tri[0]];
			pts[1] = m.vertices[ tri[1]];
			pts[2] = m.vertices[ tri[2]];
			test[0] = ApplyPlaneEqn( pts[0], planeEqn);
			test[1] = ApplyPlaneEqn( pts[1], planeEqn);
			test[2] = ApplyPlaneEqn( pts[2], planeEqn);
			sign[0] = Sign( test[0], eps);
			sign[1] = Sign( test[1], eps);
			sign[2] = Sign( test[2], eps);
			if (m.uv != null)
			{
				st[0] = m.uv[ tri[0]];
				st[1] = m.uv[ tri[1]];
				st[2] = m.uv[ tri[2]];
			}

			// Only triangles with vertices strictly on both sides are split.
			if ( (sign[0]<=0 && sign[1]<=0 && sign[2]<=0) ||
			     (sign[0]>=0 && sign[1]>=0 && sign[2]>=0))
			{
				// Keep 'em all.
				tris.Add( tri[0]);
				tris.Add( tri[1]);
				tris.Add( tri[2]);
			}
			else
			{
				// Need to split at least one triangle.

				if (sign[0]<0)
				{
					if (sign[1] < 0)
						v = 2;
					else if (sign[2] < 0)
						v = 1;
					else
						v = 0;
				}
				else if (sign[1]<0)
				{
					if (sign[2] < 0)
						v = 0;
					else
						v = 1;
				}
				else
					v = 2;

				// v is the dog all on our pee.
				evict = DecMod3(v);
				keep = IncMod3(v);

				// All the tests are on vertices, 
				// pts[v] is the dog, pts[evict] and pts[keep] are the pissing dogs,
				pts[evict] = Interp( pts[evict], pts[v], Ratio( 0.0f, test[evict], test[v]));
				pts[keep] = Interp( pts[keep], pts[v], Ratio( 0.0f, test[keep], test[v]));
				if (m.uv != null)
				{
					st[evict] = Interp( st[evict], st[v], Ratio( 0.0f, test[evict], test[v]));
					st[keep] = Interp( st[keep], st[v], Ratio( 0.0f, test[keep], test[v]));
				}

				// New points:
				int a = verts.Count;
				verts.Add( pts[evict]);
				int b = verts.Count;
				verts.Add( pts[keep]);
				if (m.uv != null)
				{
					uvs.Add( st[evict]);
					uvs.Add( st[keep]);
				}

				int t = tri[evict];
				int w = tri[keep];

				// New triangle
				tri[evict] = a;
				tri[keep] = b;

				tris.Add( tri[0]);
				tris.Add( tri[1]);
				tris.Add( tri[2]);

				tri[evict] = t;
				tri[keep] = w;
				tri[v] = a;

				tris.Add( tri[0]);
				tris.Add( tri[1]);
				tris.Add( tri[2]);

				tri[evict] = a;
				tri[v] = b;

				tris.Add( tri[0]);
				tris.Add( tri[1]);
				tris.Add( tri[2]);
			}
		}

		Mesh m2 = new Mesh();
		m2.name = m.name;
		m2.vertices = verts.ToArray();
		if (m.uv != null)
			m2.uv = uvs.ToArray();
		m2.triangles = tris.ToArray();
		return m2;
	}

	public static Mesh SubdivideMesh( Mesh m,
									  Vector3 planePt,
									  Vector3 norm,
									  float eps)
	{
		Vector4 planeEqn = CalcPlaneEqn( planePt, norm);
		return SubdivideMesh( m, planeEqn, eps);
	}

	/// <summary>
	/// Works on the merged copy from MergeAllSubmeshes, moving each vertex along its normal, or out
	/// from the vertex centroid when normals are missing, by expansionDistance. inverted swaps two
	/// indices per triangle to flip its facing.
	/// </summary>
	public static Mesh CreateExpandedMesh( GameObject obj, float expansionDistance, bool inverted)
	{
		Mesh mesh = GetObjectMesh( obj);
		if (mesh == null)
			return null;
		mesh = MergeAllSubmeshes( mesh, true);

		Vector3 center, normal;
		center = Vector3.zero;
		int i;
		for( i=0; i<mesh.vertexCount; ++i)
		{
			center += mesh.vertices[i];
		}
		center /= mesh.vertexCount;

		Vector3[] verts = mesh.vertices;
		for( i=0; i<mesh.vertexCount; ++i)
		{
			if (mesh.normals != null && mesh.normals.Length > i)
				normal = mesh.normals[i];
			else
				normal = (verts[i] - center).normalized;
			verts[i] += normal * expansionDistance;
		}
		mesh.vertices = verts;

		if (inverted)
		{
			int[] tris = mesh.triangles;
			for( i=0; i<tris.Length; i+=3)
			{
				Swap( ref tris[i+1], ref tris[i+2]);
			}
			mesh.triangles = tris;
		}

		return mesh;
	}

	// Often useful items.
	//
	public static Transform PrevSibling( Transform xform)
	{
		int pos = xform.GetSiblingIndex() - 1;
		if (pos < 0)
			return null;

		return xform.parent.GetChild( pos);
	}

	/// <summary>
	/// Returns null for the last child.
	/// </summary>
	public static Transform NextSibling( Transform xform)
	{
		int pos = xform.GetSiblingIndex() + 1;
		if (pos >= xform.parent.childCount)
			return null;

		return xform.parent.GetChild( pos);
	}

	/// <summary>
	/// Steps a depth-first, parent-before-children walk under root: null gives root, otherwise the
	/// first child when allowed, else the next sibling of the nearest ancestor below root. Calling
	/// it repeatedly from null visits root and every descendant, then returns null.
	/// </summary>
	public static Transform NextInTree( Transform xform, Transform root, bool enterChildren = true)
	{
		if (xform == null)
			return root;

		if (enterChildren && xform.childCount > 0) 
		{
			return xform.GetChild(0);
		}

		while (xform != root && xform != null) 
		{
			Transform sibling = NextSibling (xform);
			if (sibling != null)
				return sibling;
			xform = xform.parent;
		}

		return null;
	}

	// Does ancestor contain descendant (including equality).
	public static bool IsAncestor( Transform ancestor, Transform descendant)
	{
		while (descendant != null)
		{
			if (descendant == ancestor)
				return true;
			descendant = descendant.parent;
		}
		return false;
	}

	/// <summary>
	/// Either argument null gives false.
	/// </summary>
	public static bool IsAncestor( GameObject ancestor, GameObject descendant)
	{
		if (ancestor == null || descendant == null)
			return false;
		
		return IsAncestor( ancestor.transform, descendant.transform);
	}

	/// <summary>
	/// Tag null removes every child; otherwise only children with that tag. Each is detached before
	/// DestroyObject.
	/// </summary>
	public static void DestroyChildren( this Transform transform, string withTag = null)
	{
		// Go backwards, since we'll be deleting as we go.
		for( int pos = transform.childCount-1; pos >= 0; --pos)
		{
			Transform ch = transform.GetChild( pos);
			if (withTag == null || ch.CompareTag( withTag))
			{
				ch.SetParent( null, false);
				DestroyObject( ch.gameObject, false, false);
			}
		}
	}

}
