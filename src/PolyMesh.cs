using System.Collections.Generic;
using System;
using UnityEngine;

/* Code relating to remodelling of the mesh that forms the faces of buildings.
 * Mainly used in 'cutting holes' to place doors and windows.
 */

public class PolyMesh
{
  // A polygonal mesh class used for cutting holes and for decorating surfaces
  // (e.g. adding skirting).

  public List<Vector3> mVerts;        // Mesh vertices
  /// <summary>
  /// When non-null, mUVs and mNorms hold one entry per vertex, at the same index as mVerts. Every
  /// method that adds vertices keeps them in step.
  /// </summary>
  public List<Vector2> mUVs;          // Mesh UV coords - may be null
  public List<Vector3> mNorms;        // Mesh normals - may be null
  /// <summary>
  /// Each face lists indices into mVerts in perimeter order, and its winding sets the sign of
  /// DirectedPolygonArea.
  /// </summary>
  public List<int[]> mPolys;          // Faces - arrays of vertices

  public string      name;            // May be null
  public int         type;            // E.g. MainSystem.WALL_MESH

  public Skirting    skirting;        // E.g. floor or ceiling skirted

  public PolyMesh(string newName=null, int newType=-1)
  {
    name = newName;
    type = newType;
    mVerts = new List<Vector3>();
    mPolys = new List<int[]>();
  }

  /// <summary>
  /// A mesh with vertices but no faces also counts as empty.
  /// </summary>
  public static bool IsEmpty(PolyMesh mesh) => mesh == null || mesh.mPolys.Count <= 0;  // Has no polygons

  public void CopyAttributesFrom( PolyMesh mesh )
  // Copy metadata from mesh (excluding vertices and faces - but
  // may create UVs and/or normals arrays).
  {
    name = mesh.name;
    type = mesh.type;
    skirting = mesh.skirting;
    
    // These are fresh empty lists, not copies, so they fill in step as the caller adds vertices. A
    // source without UVs or normals leaves them null.
    mUVs = null;
    mNorms = null;
    if( mesh.mUVs != null ) mUVs = new List<Vector2>();
    if( mesh.mNorms != null ) mNorms = new List<Vector3>();
  }

  public void AddPolygon(Vector3[] polygon, Vector2[] uvs=null)
  // Add a polygon
  {
    int[] face = new int[polygon.Length];

    // Every vertex of the face gets the same flat normal, and a zero-area polygon normalizes to
    // zero.
    Vector3 norm = Vector3.zero;
    if( mNorms != null ) {
      norm = Utils.GetDirectedArea(polygon);
      norm.Normalize();
    }

    // AddUVCoords first gives UVs to the vertices already present, so the list matches mVerts
    // before this polygon's UVs are appended.
    if( uvs != null && mUVs == null ) AddUVCoords();  // Needed to keep UVs in sync

    for( var j=0 ; j<polygon.Length ; ++j )
    {
      face[j] = mVerts.Count;
      mVerts.Add(polygon[j]);
      if( mUVs != null ) {
        if( uvs != null ) mUVs.Add(uvs[j]);
        else          mUVs.Add(new Vector2(0.5f,0.5f));      // Default mid-range UVs
      }
      if( mNorms != null ) mNorms.Add(norm);
    }
    mPolys.Add(face);
  }

  public void AddPolygon( LinkedList<PolygonPt> polygon )
  // Add a polygon
  {
    int[] face = new int[polygon.Count];

    Vector3 norm = Vector3.zero;
    if( mNorms != null ) {
      norm = Utils.GetDirectedArea(polygon);
      norm.Normalize();
    }

    int i=0;
    for( var it=polygon.First ; it!=null ; it=it.Next, ++i )
    {
      face[i] = mVerts.Count;
      mVerts.Add(it.Value.pt);
      if( mUVs != null )  mUVs.Add(new Vector2(0.5f,0.5f));  // Default mid-range UVs
      if( mNorms != null ) mNorms.Add(norm);
    }

    mPolys.Add(face);
  }

  public void AddPolygons(List<LinkedList<PolygonPt>> polygons)
  // Add several polygons
  {
    foreach( var poly in polygons )
      AddPolygon(poly);
  }

  public void Log()
  // Print mesh to Unity log - for debugging
  {
    const string fmt = "f3";
    Utils.Log("PolyMesh " + name + ", type " + type + ", " + mVerts.Count+" vertices, "+mPolys.Count+" faces");
    for( var i=0 ; i<mVerts.Count ; ++i ) Utils.Log("  V"+i+": "+mVerts[i].ToString(fmt));
    for( var i=0 ; i<mPolys.Count ; ++i ) {
      var txt = "  F"+i+": (";
      for( var j=0 ; j<mPolys[i].Length ; ++j ) {
        if( j > 0 ) txt += ", ";
        txt += mPolys[i][j];
      }
      txt += ")";
      Utils.Log(txt);
    }
  }
 
  public Vector3 FaceNorm(int faceIndex)
  {
    var norm = DirectedPolygonArea(faceIndex);
    norm.Normalize();
    return norm;
  }

  public Vector3 DirectedPolygonArea(int faceIdx)
  // Calc directed area of the specified face's polygon, by summing
  // directed areas of triangles with one vertex fixed at the first vertex
  // in the face and the other two at consecutive vertices of the face's
  // perimeter.
  {
    var face = mPolys[faceIdx];
    Vector3 a,b;
    // Fan sum example: the square (0,0,0),(1,0,0),(1,0,1),(0,0,1) gives (0,-1,0)+(0,-1,0), halved
    // to (0,-1,0), which is area 1. A face with fewer than 3 vertices gives zero.
    var area = Vector3.zero;
    for (var i = 2; i < face.Length; i++)
    {
      a = mVerts[face[i-1]] - mVerts[face[0]];
      b = mVerts[face[i]] - mVerts[face[0]];
      area += Vector3.Cross(a, b);
    }
    return area / 2;
  }

  public void GetBBox(out Vector3 min, out Vector3 max)
  {
    Utils.InitMinMax(out min, out max);
    foreach(var v in mVerts) {
      Utils.StretchBBox(ref min, ref max, v);
    }
  }

  int CopyPoint(PolyMesh newMesh, int oldIdx)
  // Copy coords, uvs and normals for specified vertex from this mesh to
  // the new mesh.
  //
  // So it's cheap, we don't worry about eliminating points that
  // are identical to existing points - instead we ignore newMesh.mPolys
  // and just copy all vertices, even if former polys assume coincident
  // points are the same point.
  // Returns result index.
  {
    var newIdx = newMesh.mVerts.Count;
    newMesh.mVerts.Add(mVerts[oldIdx]);
    if( mUVs   != null ) newMesh.mUVs.Add(mUVs[oldIdx]);
    if( mNorms != null ) newMesh.mNorms.Add(mNorms[oldIdx]);
    return newIdx;
  }

  int AddCrossPt(PolyMesh newMesh, PolyMesh.CrossPt crossPt)
  // Copy coords, uvs and normals for specified vertex from this mesh to
  // the new mesh - the vertex is the cross point between the cut
  // plane and one face's perimeter.
  // Returns result index.
  {
    var newIdx = newMesh.mVerts.Count;
    newMesh.mVerts.Add(crossPt.mPt);
    if( mUVs   != null ) newMesh.mUVs.Add(crossPt.mUV); //UV = interp between UV of trails and lead
    if( mNorms != null ) newMesh.mNorms.Add(crossPt.mNorm);
    return newIdx;
  }

  void CopyPolygon(PolyMesh newMesh, int[] mapToNew, int faceIndex)
  // Copy face. The mapToNew array maps the old mesh's point indices to their
  // equivalents in the new mesh.
  {
    var face    = mPolys[faceIndex];
    var newFace = new int[face.Length];
    for( var i=0 ; i<face.Length ; ++i )
    {
      var oldIdx = face[i];
      var newIdx = mapToNew[oldIdx];
      // mapToNew is not updated here, so a removed vertex that several faces use is copied once
      // per use.
      if( newIdx < 0 )  // Copy if not already copied
        newIdx = CopyPoint(newMesh, oldIdx);
      newFace[i] = newIdx;
    }
    newMesh.mPolys.Add(newFace);
  }

  public void CutPolygon(PolyMesh newMesh, int[] mapToNew, int faceIndex,
                  Vector4 planeEqn, float eps=0.001f)
  // Remove from specified face any parts on the positive side of the specified plane.
  // For now our Trim algorithm DOESN'T correctly handle a hole in one plane that
  // crosses another plane - we assume the holes don't wrap right over the top
  // of a face - e.g. an L-shaped face and a cut that is higher than the bottom
  // of the shaped cut - the shape is left unchanged by the cut.

  // Also our algorithm is potentially too simple - in the same way we
  // can't cope with some shaped holes, we might have problems with
  // some cuts that exit the face and then subsequently re-enter it later.
  // We mitigate this by holding polygon vertices in the order provided,
  // so the ordering of points is persistent.
  {
    var face = mPolys[faceIndex];
    if( face.Length < 3 )  // Not a polygon
      return;
    float v=0.0f,pv=0.0f;

    // For each polygon edge that crosses the cut plane
    
    var cutPts = new List<CrossPt>();  // Cross points in order around polygon

    var n = face.Length;
    int j;

    // Skip past vertices behind plane
    int i=0;
    // Starting from a vertex on or in front of the plane makes the first crossing found a -1.
    // Every later +1 crossing then has an earlier entry to link to.
    for( ; i<n ; ++i ) {
      v = Utils.ApplyPlaneEqn(mVerts[face[i]],planeEqn);
      if( v >= -eps ) break;
    }
    if( i >= n ) {  // All vertices are behind plane
      CopyPolygon(newMesh,mapToNew,faceIndex);
      return;
    }

    var norm = FaceNorm(faceIndex);
    // Converting the Vector4 to Vector3 drops w and leaves the plane normal. The cross product
    // therefore runs along the cut line within the face, and mUpCoord orders the crossings along
    // that line.
    var tangent = Vector3.Cross(planeEqn,norm);
    tangent.Normalize();

    for( var k=0 ; k<n ; ++k ) {
      var prev = i;
      pv       = v;
      i        = Utils.IncMod(i,n);
      v        = Utils.ApplyPlaneEqn(mVerts[face[i]],planeEqn);
      if( (v<-eps) != (pv<-eps) ) {
        // Include the crossing point. Sign of dir indicates
        // if line crosses plane from front to back or back to front
        var cp = new CrossPt();
        cp.mIdx     = prev;     // First vertex of edge
        cp.mDirSign = v > pv ? 1 : -1;
        // pv/(pv-v) is the fraction along the edge where the plane value reaches zero. For
        // example, pv=0.2 and v=-0.6 give 0.25.
        cp.mPt      = Utils.Interp(mVerts[face[prev]],mVerts[face[i]],pv/(pv-v));
        if( mUVs != null )
          cp.mUV    = Utils.Interp(    mUVs[face[prev]],    mUVs[face[i]],pv/(pv-v));
        if( mNorms != null ) {
          cp.mNorm    = Utils.Interp(  mNorms[face[prev]],  mNorms[face[i]],pv/(pv-v));
          cp.mNorm.Normalize();
        }
        
        // Ordering uses a point slightly past the crossing, where the plane value is -2*eps, not
        // the crossing itself.
        Vector3 pt = Utils.Interp(mVerts[face[prev]],mVerts[face[i]],(pv+eps*2)/(pv-v));
        
        cp.mUpCoord = Vector3.Dot(pt,tangent);
        cp.mDone    = false;

        // The kept run lies between the last -1 crossing and this +1 crossing. The -1 crossing's
        // mExitIdx points at this edge, and this crossing's mExitIdx points back at that one's
        // edge.
        if( cp.mDirSign > 0 ) { // Crosses from behind to front
          cp.mExitIdx = cutPts[cutPts.Count-1].mIdx;          // Exit point of poly
          cutPts[cutPts.Count-1].mExitIdx = cp.mIdx;          // Start of new poly
        }

        cutPts.Add(cp);
      }
    }

    // If all the polygon is on the negative side of the plane,
    // just copy the face to the new mesh.
    if( cutPts.Count == 0 ) {
      if( pv < -eps )  // All the polygon is on the negative side of the plane
        CopyPolygon(newMesh,mapToNew,faceIndex);
      return;
    }

    // This sorts the crossings along the cut line; it does not sort them around the perimeter.
    cutPts.Sort( (a,b)=>a.mUpCoord.CompareTo(b.mUpCoord) );

    // Sometimes we get a cut that is exactly at the bottom of the wall, but we don't
    // have any floor line to cut along, so the upper coord will be the same for
    // the two points that mark where the cut crosses the floor, so we need
    // to swap them if necessary to ensure crosses have
    // mDirSign -1 then 1 (entering and exiting from behind going forwards).

    var cutCount = cutPts.Count;
    for (i = 1; i < cutCount - 1; ++i) {
      if( Utils.AlmostEqual(cutPts[i].mUpCoord,cutPts[i+1].mUpCoord,eps)
       && cutPts[i].mDirSign == cutPts[i-1].mDirSign ) {
        // (Some coords very close rather than equal: -1.386289E-05 and 4.767585E-15)

        var cp         = cutPts[i];
        cutPts[i]      = cutPts[i+1];
        cutPts[i+1]    = cp;
      }
    }

    if( cutPts[0].mDirSign < 0 ) cutPts.Reverse();  // First should be exiting

    // Sometimes the cut crosses itself (e.g. the window reaches the ceiling on one
    // side and the floor on the other) - this results in a sequence of dirs
    // like this: -1,1,1,-1 - direction back and forwards to a sub-face.
    // Sometimes the cut crosses the face twice and the new face crosses back
    // and forwards from the main face: -1,1,-1,1. So process as a sequence
    // of cut paths, starting with one that has a dir of -1 and continuing
    // until sum of dir signs is zero again.
    for( i=0 ; i<cutCount ; ++i ) {
      var cp = cutPts[i];
      if (!cp.mDone)
      {
        var start = cp.mIdx;    // Start of crossing poly
        var newFace = new List<int>();
        var prev =i;
        // Each output face takes a crossing, then the crossing where the running dir sum returns
        // to zero. It then takes the kept perimeter from that crossing's edge up to its mExitIdx
        // edge, and repeats until it is back at the start edge.
        while( true) {
          {
            newFace.Add(AddCrossPt(newMesh,cp));
            cp.mDone = true;
            var dir = cp.mDirSign;
            ++prev;
            for( ; prev < cutCount; ++prev ) {      // Find matching exit point
              dir += cutPts[prev].mDirSign;
              if( dir == 0 ) break;
            }
            if( dir != 0 )  // No matching exit point
            {
              return;
            }
            
            cp = cutPts[prev];

            newFace.Add(AddCrossPt(newMesh,cp));
            cp.mDone = true;
            j = cp.mIdx;        // Exit poly
            var newJ = cp.mExitIdx;
            while( j != newJ ) {  // Trace new poly cut - always forward in this case
              j = Utils.IncMod(j,n);
              newFace.Add(CopyPoint(newMesh,face[j]));
            }

            if( j == start )  // newMesh end back at same point where started
              break;

            // This finds the crossing on the edge where the perimeter trace stopped.
            for( prev=0 ; prev < cutCount ; ++prev ) { // Find next cut that we do to get back to start
              if( cutPts[prev].mIdx == j ) break;
            }

            cp = cutPts[prev];
          }
        }
        newMesh.mPolys.Add(newFace.ToArray());
      }
    }
  }

  public void CutPolygon(PolyMesh newMesh, int[] mapToNew, int faceIndex, Vector3 cutPt, Vector3 cutNorm, float eps = 0.001f)
  {
    var planeEqn = Utils.CalcPlaneEqn(cutPt,cutNorm);
    CutPolygon(newMesh,mapToNew,faceIndex,planeEqn,eps);
  }

  public PolyMesh Trim( Vector4 planeEqn, float eps=0.001f, 
          Vector3 trimCentre=new Vector3(), float maxTrimRadSq=float.MaxValue )
  // trimCentre defines centre of a sphere containing the specific window/door and 
  // attachments, regardless of prior cuts to the hole. Any mesh vertices that
  // fall outside this radius should not be cut.
  {
    var newMesh = new PolyMesh();
    newMesh.CopyAttributesFrom(this);

    var mapToNew = new int[mVerts.Count];

    float v,radSq=-1.0f;    // -1 indicates ignored
    int cutCount=0;

    // The distance test applies only when a radius is passed in. Otherwise radSq stays -1, which
    // never exceeds maxTrimRadSq.
    bool dontCutFar = maxTrimRadSq != float.MaxValue;

    for( var i=0 ; i<mVerts.Count ; ++i )
    {
      v = Utils.ApplyPlaneEqn(mVerts[i],planeEqn);
      if( dontCutFar )
        radSq = (mVerts[i]-trimCentre).sqrMagnitude;
      // A vertex survives when it is on or behind the plane, or outside the sphere. mapToNew holds
      // its new index, or -1 if it is removed.
      if( v <= eps || radSq > maxTrimRadSq ) {
        mapToNew[i] = newMesh.mVerts.Count;
        newMesh.mVerts.Add(mVerts[i]);
        if( mUVs   != null ) newMesh.mUVs.Add(mUVs[i]);
        if( mNorms != null ) newMesh.mNorms.Add(mNorms[i]);
        if( v < -eps ) ++cutCount;
      }
      else {
        mapToNew[i] = -1;
      }
    }

    if( cutCount == 0 ) {  // No parts of polygon are cut off
      return null;
    }

    // This returns this mesh itself, not a copy.
    if( newMesh.mVerts.Count == mVerts.Count ) { // All vertices kept: This mesh is untouched
      return this;
    }

    for( var f=0 ; f<mPolys.Count ; ++f ) {
      // A face with any vertex outside the sphere is copied whole, including vertices that were
      // removed above.
      if( dontCutFar ) {
        // If any point in the face is too far away to cut, just copy it unchanged.
        var farVerts  = mPolys[f];
        var i=0;
        for( ; i<farVerts.Length ; ++i ) {
          radSq = (mVerts[farVerts[i]]-trimCentre).sqrMagnitude;
          if( radSq > maxTrimRadSq )
            break;
        }
        if( i < farVerts.Length ) {
          CopyPolygon(newMesh,mapToNew,f);
          continue;
        }
      }
      CutPolygon(newMesh,mapToNew,f,planeEqn,eps);
    }

    if( newMesh.mPolys.Count <= 0 )
      return null;

    return newMesh;
  }

  public PolyMesh Trim(Vector3 planePt, Vector3 norm, float eps=0.001f, float maxTrimRadSq=float.MaxValue)
  {
   var planeEqn = Utils.CalcPlaneEqn(planePt,norm);
    // planePt doubles as the centre of the trim sphere.
    return Trim(planeEqn,eps,planePt,maxTrimRadSq);
  }

  public PolyMesh Subdivide(Vector4 planeEqn, float eps=0.001f )
  // Cut all polygons by the specified plane. Result polygons must fit precisely
  // with all existing polygons - so all new polygons are cut down to the
  // plane by existing polygons.
  {
    PolyMesh newMesh = new PolyMesh();
    newMesh.CopyAttributesFrom(this);


    float v;
    var mapToNew = new int[mVerts.Count];
    var neg=0;
    var pos=0;
    for( var i=0 ; i<mVerts.Count ; ++i )
    {
      // Every vertex is copied, so the map is the identity.
      mapToNew[i] = i;
      newMesh.mVerts.Add(mVerts[i]);
      if( mUVs != null )   newMesh.mUVs.Add(mUVs[i]);
      if( mNorms != null ) newMesh.mNorms.Add(mNorms[i]);
      v = Utils.ApplyPlaneEqn(mVerts[i],planeEqn);
      if( v < -eps )
        ++neg;
      else if( v > eps )
        ++pos;
    }
    // This returns this mesh itself when no vertex is clearly on each side of the plane.
    if( neg == 0 || pos == 0 )  // Cut plane doesn't go through face
      return this;

    // Cut a new polygon out of each of our polygons.
    for( var i=0 ; i<mPolys.Count ; ++i ) {
      // The plane and its negation each keep one side, so both halves of every face come out. The
      // cut points sit at the same positions but are separate vertices.
      CutPolygon(newMesh,mapToNew,i, planeEqn, eps);
      CutPolygon(newMesh,mapToNew,i,-planeEqn, eps);
    }

    if( newMesh.mPolys.Count <= 0 )
      return null;

    return newMesh;
  }

  public PolyMesh Subdivide(Vector3 planePt, Vector3 norm, float eps=0.001f)
  {
    // w makes points on the plane give 0. For example, norm=(0,1,0) and planePt=(0,2,0) give w=-2,
    // so a vertex at y=3 gives 1.
    var planeEqn = (Vector4)norm;
    planeEqn.w = -Vector3.Dot(planePt,norm);
    return Subdivide(planeEqn,eps);
  }

  public List<LinkedList<PolygonPt>> ToLinkedList()
  // Convert to the old mesh representation
  {
    // Only positions are carried over; UVs and normals are dropped.
    var list = new List<LinkedList<PolygonPt>>();
    LinkedList<PolygonPt> poly;
    for( var j=0 ; j<mPolys.Count ; ++j ) {
      poly = new LinkedList<PolygonPt>();
      for( var i=0 ; i<mPolys[j].Length ; ++i ) {
        poly.AddLast(new PolygonPt(mVerts[mPolys[j][i]]));
      }
      list.Add(poly);
    }
    return list;
  }

  public PolyMesh CutHoleXZ( PolygonPt[] hole, bool twoSided=true, float eps=0.001f )
  // Splice hole into XZ-plane (XY plane if its normal is parallel to XY plane) aligned
  // poygons - assuming attaches to the plane on it's outside edge and that mesh is on
  // the same side of the plane as the centre of hole. Note that for windows that
  // are really holes this is usno identical to BuildingBlock.SpliceWallHole.

  // Note if hole has more than 2 points it MUST be in a plane parallel
  // to the XZ plane or it won't be inserted correctly.
  {
    var meshOld   = ToLinkedList();
    Utils.InsertHoleXZ(meshOld,hole,twoSided,eps);
    // The result has no UVs or normals, no name or skirting, and type -1.
    var newMesh = new PolyMesh();
    newMesh.AddPolygons(meshOld);
    return newMesh;
  }

  public void LocalTransform(Transform transform)
  // Put vertices and normals into world coords (from coords local to obj)
  {
    for( var i=0 ; i<mVerts.Count ; ++i )
      mVerts[i] = Utils.LocalTransformPt(transform,mVerts[i]);

    // Normals are transformed as directions, so no translation is applied.
    if( mNorms != null ) {
      for( var i=0 ; i<mNorms.Count ; ++i )
        mNorms[i] = Utils.LocalTransformVec(transform,mNorms[i]);
    }
  }

  public void InverseLocalTransform(Transform transform)
  // Put vertices and normals into coords local to obj (from world coords)
  {
    for( var i=0 ; i<mVerts.Count ; ++i )
      mVerts[i] = Utils.InverseLocalTransformPt(transform,mVerts[i]);

    if( mNorms != null ) {
      for( var i=0 ; i<mNorms.Count ; ++i )
        mNorms[i] = Utils.InverseLocalTransformVec(transform,mNorms[i]);
    }
  }

  public void AddUVCoords(GameObject obj=null, Vector3 xAxis=new Vector3(),
                  Vector3 yAxis=new Vector3(), float eps=0.001f)
  // Ignore normals - use x/y coords before transforming object
  // If axes are specified, must be aligned with the major axes
  // and be unit length. If xAxis is non-zero, yAxis must also
  // be non-zero.
  {
    var uvs = new Vector2[mVerts.Count];

    // Each entry starts at -1, so the first face above the area threshold always sets that
    // vertex's UV.
    var best = new float[mVerts.Count];     // Handle vertices with multiple normals
    for( int i=0 ; i<mVerts.Count ; ++i)
      best[i] = -1.0f;

    var bestAxis = xAxis;
    var bestDown = yAxis;

    Vector3 norm;
    float bigness;
    for( var j=0 ; j<mPolys.Count ; ++j )
    {
      norm    = DirectedPolygonArea(j);
      bigness = norm.sqrMagnitude;
      // bigness is the squared directed area, so faces with area below eps are skipped.
      if( bigness < eps*eps ) continue;           // Probably a tiny slither of a triangle
      if( xAxis == Vector3.zero || yAxis == Vector3.zero ) {  // Either or both axes not known - try to figure out an orientation
        var xyz = Utils.GetMajorAxis(norm);       // Try to make the UVs where the poly is pointiest
        var y = Utils.IncMod3(xyz);
        var z = Utils.IncMod3(y);
        // For a non-vertical major axis, U follows z for x-facing faces and x for z-facing faces,
        // and V always follows height.
        if( xyz != 1 ) {                        // If major axis is vert use xz
          y = 2 - xyz;
          z =         1;
        }
        // When the axes aren't given, they are recomputed for each face, so each face projects
        // along its own dominant axis.
        bestAxis = Vector3.zero;
        bestDown = Vector3.zero;
        bestAxis[y] = 1.0f;
        bestDown[z] = 1.0f;
      }
      var polyVerts = mPolys[j];
      for( var i=0 ; i<polyVerts.Length ; ++i )
      {
        if( bigness > best[polyVerts[i]] ) { // Only use biggest face normal for each vertex
          uvs[polyVerts[i]].Set(Vector3.Dot(mVerts[polyVerts[i]],bestAxis),
                                Vector3.Dot(mVerts[polyVerts[i]],bestDown));
          best[polyVerts[i]] = bigness;
        }
      }
    }
    // Vertices used by no face, or only by skipped faces, get UV (0,0).
    mUVs = new List<Vector2>(uvs);
  }

  public void GenerateNormals()
  {
    mNorms = new List<Vector3>();
    for( var i=0 ; i<mVerts.Count ; ++i )
      mNorms.Add(Vector3.zero);
    Vector3 norm;
    for( var j=0 ; j<mPolys.Count ; ++j )
    {
      // The sum is left unnormalized, so larger faces weigh more in the shared vertex normals. A
      // zero sum stays zero.
      norm       = DirectedPolygonArea(j);
      var verts  = mPolys[j];
      for( var i=0 ; i<verts.Length ; ++i )
        mNorms[verts[i]] += norm;
    }
    for( var i=0 ; i<mVerts.Count ; ++i )
      mNorms[i] = mNorms[i].normalized;
  }

  public static PolyMesh MergeMeshes(List<PolyMesh> meshes)
  // Add all the meshes together into new mesh that doesn't use any
  // shared vertices, even if they are at the same location - this
  // is so they can be seperated again later. We may want to change that. 
  {
    if( meshes == null   ) return null;
    if( meshes.Count < 1 ) return null;
    // The single mesh is returned itself, even if it is null, not a copy.
    if( meshes.Count == 1 ) return meshes[0];

    var merged = new PolyMesh();
    var first = meshes.Find(m => m != null);
    // The first non-null mesh decides whether the merged mesh has UVs and normals. Meshes lacking
    // them get defaults, and extra ones are dropped.
    if( first != null ) merged.CopyAttributesFrom(first);

    for( var j=0 ; j<meshes.Count ; ++j )
    {
      var mesh = meshes[j];
      if( mesh == null ) continue;
      var vertCnt = merged.mVerts.Count;
      var i = 0;
      for( ; i<mesh.mVerts.Count ; ++i ) {
        merged.mVerts.Add(mesh.mVerts[i]);
        if( merged.mUVs   != null ) merged.mUVs.Add(mesh.mUVs != null ? mesh.mUVs[i] : new Vector2(0.5f,0.5f));  // Default mid-range UVs
        if( merged.mNorms != null ) merged.mNorms.Add(mesh.mNorms != null ? mesh.mNorms[i] : Vector3.zero);
      }
      for( i=0 ; i<mesh.mPolys.Count ; ++i ) { // Copy polygons, changing vertIdx to index in merged list
        var face    = mesh.mPolys[i];
        var newFace = new int[face.Length];
        for( var k=0; k<face.Length ; ++k )
          newFace[k] = vertCnt + face[k];
        merged.mPolys.Add(newFace);
      }
    }

    return merged;
  }

  public class CrossPt
  // A cut path crossing a face outline
  {
    public int     mIdx;        // Index of previous point in mVerts
    public int     mExitIdx;    // If it crosses back over face
    public Vector3 mPt;         // Coords
    public Vector2 mUV;
    public Vector3 mNorm;
    public float   mUpCoord;
    public int     mDirSign;    // 1=crosses face from back to front, -1 from front to back
    public bool    mDone;       // Face trimmed along this path
  }


  public Mesh Triangulate(Mesh mesh=null, float eps=0.001f)
  // Convert polygon mesh with multiple points per mesh into
  // a Unity mesh with triangular faces only.
  //
  // Note that if mesh is non-null, it's arrays will be trimmed
  // or expanded for each duplicate triangulate call, so it's a
  // good idea to have one canonical mesh and triangulate separately
  // for each instance of it.
  {
    var indices = new List<int>();

    int[] tris;
    int[] face;
    for( var i=0 ; i<mPolys.Count ; ++i )
    {
      face = mPolys[i];
      var faceSize = face.Length;   // Vertices in face
      var faceVerts = new Vector3[faceSize];
      for( var j=0 ; j<faceSize ; ++j )
        faceVerts[j] = mVerts[face[j]];
      int[] map;
      tris = Utils.Triangulate(ref faceVerts,out map,eps);
      for( var k=0 ; k<tris.Length ; ++k )
        indices.Add(face[map[tris[k]]]);
    }
    if( mesh == null ) mesh = new Mesh();
    else               mesh.Clear();
    mesh.name = name;
    mesh.vertices = mVerts.ToArray();
    if( mUVs   != null ) mesh.uv      = mUVs.ToArray();
    if( mNorms != null ) mesh.normals = mNorms.ToArray();
    // Triangles are set after vertices because Unity checks their indices against the current
    // vertex array.
    mesh.triangles = indices.ToArray();

    return mesh;
  }

  public Mesh ApplyToObject(GameObject obj, float eps=0.001f)
  // Apply all vertices, uvs, indices, and normals to object,
  // overwriting them - but split the polygonal mesh into triangles,
  // so face indices may be different.
  //
  // The object should be clean - i.e. it should not be sharing it's
  // mesh with another object.
  {
    var mesh = Utils.GetObjectMesh(obj);
    mesh = Triangulate(mesh,eps);

    if( mesh == null ) return null;

    if( string.IsNullOrEmpty(mesh.name) )
      mesh.name = obj.name;

    // Triangulate left the mesh without UVs, so they are generated from the object.
    if( mUVs == null )
      Utils.AddUVCoords(mesh,obj);

    Utils.SetObjectMesh(obj, mesh);

    return mesh;
  }
}
