/*
 * Builds and maintains the 3D geometry of a wall, and removes walls from the model. CreateMesh
 * builds a quad for each side, cuts holes for the openings, and adds ceiling strips, the wall top,
 * opening reveals and floor strips. DeleteWall tears down openings, attachments, room links,
 * joints and sides, then fixes up the wall vectors left alone at each end. Update requests set a
 * flag bit and add the wall to a static queue, so each wall is queued at most once per pass. The
 * static UpdateAll methods drain the queues in order and clear them, even after an exception.
 * UpdateAllMeshes leads through ApplyGeometryUpdate and RegenerateMesh into CreateMesh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Wall : BaseObject, Walkthrough2D.Sketch.Directable
{
  ////////////////////////////////////////////////////////////////////////////
  // Mesh handling.
  ////////////////////////////////////////////////////////////////////////////

  // Build the mesh for this wall.
  public bool CreateMesh( ReadIFC readIFC, float maxHeight = float.MaxValue)
  {
// Compute outer extents of all windows & doors.
    float lo = System.Single.MaxValue;
    // lo ends as the smallest startDist and hi as the largest endDist over all openings. With no
    // openings they stay at MaxValue and MinValue, so the side overlap test below never passes.
    float hi = System.Single.MinValue;
    // Besides finding the extents, the loop points each window and door back at its opening before
    // any geometry is built.
    for( int i = 0; i < openings.Count; ++i)
    {
      Opening op = openings[i];
      if( op.window != null)
        op.window.opening = op;
      if( op.door != null)
        op.door.opening = op;
      if( op.startDist < lo)
        lo = op.startDist;
      if( op.endDist > hi)
        hi = op.endDist;
    }

    Storey nextAbove = storey.nextAbove;
    float ceilingToFloorDist = System.Single.MaxValue;
    bool reducedHeight = false;
    // If there is a storey above and this wall reaches the ceiling and has an exterior side, the
    // outer height becomes the full floor-to-floor distance. For example, elevations 0 and 3.0
    // give externalHeight 3.0 and set reducedHeight.
    externalHeight = internalHeight; // From storey bottom.
    if( nextAbove != null)
    {
      ceilingToFloorDist = nextAbove.GetElevation() - storey.GetElevation();
      if( reachesCeiling && HasExteriorSide())
      {
        externalHeight = ceilingToFloorDist;
          // Means lowered exterior rendering if storey high enough.
        reducedHeight = true;
      }
    }

    bool cutWalls = false;
    // Clamping to maxHeight sets cutWalls. That skips all per-side geometry and reveals and sends
    // the outer mesh to the cut object. For example, maxHeight 1.2 with externalHeight 2.7 gives
    // ht 1.2 and cutWalls true.
    float ht = externalHeight;
    if( ht > maxHeight)
    {
      ht = maxHeight;
      cutWalls = true;
    }

// Outputs.
    PolyMesh externalMesh = new PolyMesh();
    PolyMesh ceilingMesh = new PolyMesh(); // For non-lowered rendering.
    PolyMesh floorMesh = new PolyMesh();
    Vector3 vq;
// Min and max lengths of curve radii.
    float rmn = float.MinValue;
    // Going by the loop below, rmx ends as the smallest radius (or z, for straight walls) and rmn
    // as the largest. The straight-wall reveals later place their inside points at rmn and their
    // outside points at rmx.
    float rmx = float.MaxValue;

    // Overwritten by each side's own count inside the loop. Its value here matters only when no
    // side is processed.
    int numSubdivs = 1;
    bool hasArc = IsCurved();
    if( !cutWalls)
    {
// Create the 3D geometry.
      float ceilingElevation = storey.GetCeilingHeight();
      // ForEachWallSide is given the previous side, starting from null, and returns null after the
      // last one.
      for( WallSide wallSide = null;
           (wallSide = ForEachWallSide( wallSide)) != null;)
      {
        if( wallSide.discard)
          continue;
        numSubdivs = wallSide.NumSubdivs();
        Vector3 vf;
        Vector3 vg;
        vf = vg = Vector3.zero;
        // Ends are taken into parametric space, where x is later compared with opening distances
        // and z with radii. The base height is then reset to zero.
        vf = StoreySpaceToParametric( wallSide.start);
        vg = StoreySpaceToParametric( wallSide.end);
        vf.y = 0;
        vg.y = 0;
        // The base drops by ceilingToFloor below zero when the room's floor is hidden; otherwise
        // it sits at the room's floor offset.
        if( wallSide.room != null)
        {
          if( wallSide.room.IsFloorHidden())
            vf.y = vg.y = -ReadIFC.self.ceilingToFloor;
          else
            vf.y = vg.y = wallSide.room.floorHeightOffset;
        }
        Vector3 vh;
        vh = vg - vf;
        vh.Normalize();
        // Curved sides contribute their radius. Straight sides contribute their z only if the
        // whole wall has no arc, so a straight side of a curved wall contributes nothing.
        if( wallSide.IsCurved())
        {
          if( wallSide.radius < rmx)
            rmx = wallSide.radius;
          if( wallSide.radius > rmn)
            rmn = wallSide.radius;
        }
        else if( !hasArc)
        {
          if( vf.z < rmx)
            rmx = vf.z;
          if( vf.z > rmn)
            rmn = vf.z;
        }
        float startHt = wallSide.startHeight;
        float endHt = wallSide.endHeight;
        // With a raised exterior height, sides without a room or facing an exterior room take the
        // clamped height at both ends. Sides of interior rooms keep their own heights.
        if( reducedHeight)
        {
          if( wallSide.room == null || !wallSide.room.isInterior)
            startHt = endHt = ht;
        }
        // Under a hidden ceiling, a side whose ends both reach the ceiling (within eps) is
        // extended at both ends to ceiling elevation plus ceilingToFloor.
        if( wallSide.room != null && wallSide.room.IsCeilingHidden()
         && startHt >= ceilingElevation - eps
         && endHt >= ceilingElevation - eps)
        {
          startHt = endHt = ceilingElevation + ReadIFC.self.ceilingToFloor;
        }
        // The side quad runs base at start, top at start, top at end, base at end.
        LinkedList< PolygonPt> pts = new LinkedList< PolygonPt>();
        LinkedListNode< PolygonPt> node;
        node = PolygonPt.NewNode( vf, true);
        pts.AddLast( node);
        vq = vf;
        vq.y = startHt;
        node = PolygonPt.NewNode( vq, true);
        pts.AddLast( node);
        vq = vg;
        vq.y = endHt;
        node = PolygonPt.NewNode( vq, true);
        pts.AddLast( node);
        node = PolygonPt.NewNode( vg, true);
        pts.AddLast( node);
        List< LinkedList< PolygonPt>> polygons = new List<LinkedList<PolygonPt>>();
        polygons.Add( pts);
        // The side's x span is tested against the combined opening extent, with eps shrinking the
        // overlap. For example, a side spanning 0 to 4 and openings spanning 3.9 to 5 pass the
        // test, because 3.9 < 4 - eps.
        float wsmn = Mathf.Min( vf.x, vg.x);
        float wsmx = Mathf.Max( vf.x, vg.x);
        Vector3 pwvec = vg - vf;
        if( lo < wsmx - eps && hi > wsmn + eps)
// Check for intersection of any opening extent with this side.
        {
          Utils.debugHoleIndex = 0;
          PolygonPt[] holeCorners = PolygonPt.CreateArray( 4);
          // Once the combined extent overlaps, every opening is inserted as a hole, not just those
          // over this side.
          foreach( Opening op in openings)
          {
            float hgtOffset = op.GetHeightOffset();
            // Corners 0 and 1 are the opening's end points on this side at sill level plus the
            // height offset. Corners 2 and 3 repeat them at op.top plus the offset.
            op.GetEndPoints( out holeCorners[0].pt, out holeCorners[1].pt,
                              wallSide, 0);
            holeCorners[0].y += hgtOffset;
            holeCorners[1].y += hgtOffset;
            holeCorners[2].pt = holeCorners[1].pt;
            holeCorners[2].y = op.top + hgtOffset;
            holeCorners[3].pt = holeCorners[0].pt;
            holeCorners[3].y = op.top + hgtOffset;
            // The corner order is reversed when the side runs toward negative x, so the hole
            // follows the side's direction.
            if( pwvec.x < 0)
              Array.Reverse( holeCorners);
            Utils.InsertHole( polygons, holeCorners, true, false);
          }
        }
// The wall with holes for doors and windows.
        PolyMesh wall = new PolyMesh();
        wall.AddPolygons( polygons);
          // Need to compute normals before subdviding.
        wall.GenerateNormals();
        wall.AddUVCoords( gameObject, default(Vector3), default(Vector3),
                          eps);
        PolyMesh subdivedWall = wall;
        // Each pass splits at an evenly spaced point between vf and vg along vh. For example,
        // numSubdivs 3 cuts at 1/3 and then 2/3; a value of 1 leaves the wall unsplit.
        for( int subdiv = 1; subdiv < numSubdivs; ++subdiv)
        {
          subdivedWall = subdivedWall.Subdivide(
                           Utils.Interp( vf, vg, (float) subdiv / numSubdivs),
                           vh, eps);
        }
        // Converted back to storey space before gap filling, so the fill pieces and the applied
        // mesh share that space.
        ParametricToStoreySpace( subdivedWall);
        // Cap sides get no gap fill. Other sides have pieces for both ends added to externalMesh
        // rather than to the side's own mesh.
        if( !wallSide.isCap)
        {
          FillGapAboveShortWalls( subdivedWall, externalMesh, wallSide,
                                  WhichEnd.Start);
          FillGapAboveShortWalls( subdivedWall, externalMesh, wallSide,
                                  WhichEnd.End);
        }
        // The finished side mesh goes onto the side's own game object, not onto the wall object.
        subdivedWall.ApplyToObject( wallSide.gameObject, eps);
      }
    }

    if( HasCeilingStrip())
    {
      // This is the ceiling-strip variant of the top mesh, built before holes are cut for rooms
      // above.
      CreateWallTopMesh( ceilingMesh, ht, reducedHeight, cutWalls, true, false);

// Add ceiling holes due to floor levels of interior rooms above.
      nextAbove = storey.nextAbove;
      if( nextAbove != null)
// Rooms above are within the same cut volume as our wall.
      {
        // The loop stops early once the strip mesh becomes empty, since nothing is left to cut.
        for( ArchRoom room = null;
             !PolyMesh.IsEmpty( ceilingMesh)
          && (room = nextAbove.ForEachInteriorRoom( room)) != null;)
        {
          // Only rooms above with hidden floors cut a hole. Their outline is taken into this
          // wall's local space and cut in the XZ plane.
          if( room.IsFloorHidden())
          {
            List< Vector3> pts =
                     room.GetOutline( OutlineType.IgnoreOpenings);
            PolygonPt[] holeBdry = new PolygonPt[pts.Count];
            for( int i = 0; i < pts.Count; ++i)
            {
              holeBdry[i] =
                new PolygonPt( InverseTransformPoint( pts[i]), true);
            }
            ceilingMesh = ceilingMesh.CutHoleXZ( holeBdry, true);
          }
        }
        // A cut can leave ceilingMesh null, so an empty mesh is substituted before it is applied.
        if( ceilingMesh == null)
          ceilingMesh = new PolyMesh();
      }
      Mesh strpMesh = ceilingMesh.ApplyToObject( ceilingStrips);
      // Reversing the whole index list reverses the vertex order of every triangle, which flips
      // their facing. For example, [0,1,2,0,2,3] becomes [3,2,0,2,1,0].
      List< int> strpTris = new List<int>( strpMesh.triangles);
      strpTris.Reverse();
      strpMesh.triangles = strpTris.ToArray();
      strpMesh.name = name + " ceiling";
      CameraController.ApplyMaterialReference( ceilingStrips);
    }

    // Reveal geometry (jambs, head and sill) is built for each opening whose bottom lies below
    // maxHeight. None is built when the wall is cut.
    if( !cutWalls)
    {
// Openings which fail to reach the top of the wall.
      Vector3 fj = InverseTransformPoint( arcCentre);
      foreach( Opening op in openings)
      {
        float oStart = op.startDist;
        float oEnd = op.endDist;
        if( op.bottom >= maxHeight)
          continue;
        float endOffset = op.GetHeightOffset();
        float rsBot = op.bottom + endOffset;
// Above openings.
        List< Vector3> outside = new List<Vector3>();
        List< Vector3> inside = new List<Vector3>();
        // For curved walls, the outer outline is walked forward and the inner outline backward.
        // Each list starts where the ray from the centre through the opening's start point meets
        // the current segment. It then takes the outline vertices past startDist and ends at the
        // ray intersection for the end point. If a ray misses, the end point itself is used.
        if( IsCurved())
        {
          WallSide wallSide;
          WallSide rs;
          GetSides( out wallSide, out rs);
          if( wallSide != null && rs != null)
          {
            List< Vector3> sideBdry =
                             wallSide.GetOutline( true, false, false, false);
            List< Vector3> reverseBdry =
                          rs.GetOutline( true, false, false, false);
            Vector3 sidePt = Vector3.zero;
            Vector3 s, t, r;
            op.GetEndPoints( out s, out t, wallSide, 0);
            // Starting at 1 because the previous vertex, i - 1, forms the segment used for the ray
            // intersection.
            for( int i = 1; i < sideBdry.Count; ++i)
            {
              Vector3 pq = StoreySpaceToParametric( sideBdry[i]);
              if( pq.x + eps > op.startDist)
              {
                sidePt = InverseTransformPoint( sideBdry[i]);
                // The first vertex past startDist first adds the projected start point. The check
                // at 288 then adds the vertex itself after it.
                if( outside.Count == 0)
                {
                  r = s;
                  Vector3 reverseSidePt =
                           InverseTransformPoint( sideBdry[i - 1]);
                  Vector3 ro;
                  if( Utils.IsectRaysXZ( out ro, fj, (r - fj).normalized,
                                         reverseSidePt,
                                         (sidePt - reverseSidePt).normalized))
                  {
                     r = ro;
                  }
                  r.y = rsBot;
                  outside.Add( r);
                }
              }
              // A vertex at or beyond endDist adds the projected end point instead of itself and
              // ends the walk.
              if( pq.x - eps >= op.endDist)
              {
                r = t;
                Vector3 reverseSidePt = InverseTransformPoint( sideBdry[i - 1]);
                Vector3 ro;
                if( Utils.IsectRaysXZ( out ro, fj, (r - fj).normalized,
                                       reverseSidePt,
                                       (sidePt - reverseSidePt).normalized))
                {
                  r = ro;
                }
                r.y = rsBot;
                outside.Add( r);
                break;
              }
              if( pq.x + eps > op.startDist)
              {
                r = sidePt;
                r.y = rsBot;
                outside.Add( r);
              }
            }

            op.GetEndPoints( out s, out t, rs, 0);
            // The inner outline is walked in reverse, from Count - 2 down, so j + 1 is the
            // previous vertex of each segment.
            for( int j = reverseBdry.Count - 2; j >= 0; --j)
            {
              Vector3 pq = StoreySpaceToParametric( reverseBdry[j]);
              if( pq.x + eps > op.startDist)
              {
                sidePt = InverseTransformPoint( reverseBdry[j]);
                if( inside.Count == 0)
                {
                  r = s;
                  Vector3 reverseSidePt =
                             InverseTransformPoint( reverseBdry[j + 1]);
                  Vector3 ro;
                  if( Utils.IsectRaysXZ( out ro, fj, (r - fj).normalized,
                                         reverseSidePt,
                                         (sidePt - reverseSidePt).normalized))
                  {
                     r = ro;
                  }
                  r.y = rsBot;
                  inside.Add( r);
                }
              }
              if( pq.x - eps >= op.endDist)
              {
                r = t;
                Vector3 reverseSidePt =
                           InverseTransformPoint( reverseBdry[j + 1]);
                Vector3 ro;
                if( Utils.IsectRaysXZ( out ro, fj, (r - fj).normalized,
                                       reverseSidePt,
                                       (sidePt - reverseSidePt).normalized))
                {
                  r = ro;
                }
                r.y = rsBot;
                inside.Add( r);
                break;
              }
              if( pq.x + eps > op.startDist)
              {
                r = sidePt;
                r.y = rsBot;
                inside.Add( r);
              }
            }
          }
        }
        else
        {
          // Straight walls need only the two end distances, at sill height, at the inside and
          // outside depths found earlier.
          inside.Add( new Vector3( oStart, rsBot, rmn));
          inside.Add( new Vector3( oEnd, rsBot, rmn));

          outside.Add( new Vector3( oStart, rsBot, rmx));
          outside.Add( new Vector3( oEnd, rsBot, rmx));
        }

        // Curved walls missing either side leave both lists empty, and no reveal is made.
        if( inside.Count > 0 && outside.Count > 0)
        {
          PolyMesh tp = new PolyMesh();
          // The reveal's top is clipped to maxHeight and then shifted by the opening's height
          // offset.
          float topBt = Mathf.Min( op.top, maxHeight) + endOffset;
          Vector3[] vertices = new Vector3[4];
          // The first quad is the start jamb, from inside[0] to outside[0] and up to topBt. The
          // second quad is the end jamb, listed in the opposite vertical order.
          vertices[0] = inside[0];
          vertices[1] = outside[0];
          vertices[2] = outside[0];
          vertices[2].y = topBt;
          vertices[3] = inside[0];
          vertices[3].y = topBt;
          tp.AddPolygon( vertices);
          vertices[0] = inside[inside.Count - 1];
          vertices[0].y = topBt;
          vertices[1] = outside[outside.Count - 1];
          vertices[1].y = topBt;
          vertices[2] = outside[outside.Count - 1];
          vertices[3] = inside[inside.Count - 1];
          tp.AddPolygon( vertices);
          // The head polygon, outside points forward then inside points backward at topBt, is
          // added only if the opening's top is within maxHeight and it has no bay ceiling.
          if( op.top <= maxHeight && !op.HasBayCeiling)
          {
            vertices = new Vector3[inside.Count + outside.Count];
            for( int i = 0; i < outside.Count; ++i)
            {
              vertices[i] = outside[i];
            }
            for( int i = 0; i < inside.Count; ++i)
            {
              vertices[outside.Count + i]
                 = inside[inside.Count - 1 - i];
            }
            for( int i = 0; i < vertices.Length; ++i)
            {
              vertices[i].y = topBt;
            }
            tp.AddPolygon( vertices);
          }

          // The bottom polygon lists inside points forward then outside points backward, the
          // reverse winding of the head. At floor level (bottom <= eps) it goes to the floor
          // strips, unless there is a bay floor; otherwise it joins the reveal.
          bool isSill = op.bottom <= eps;
          if( !isSill || !op.HasBayFloor)
          {
            vertices = new Vector3[inside.Count + outside.Count];
            for( int i = 0; i < inside.Count; ++i)
            {
              vertices[i] = inside[i];
            }
            for( int i = 0; i < outside.Count; ++i)
            {
              vertices[inside.Count + i] = outside[outside.Count - 1 - i];
            }
            if( isSill)
              floorMesh.AddPolygon( vertices);
            else
              tp.AddPolygon( vertices);
          }
          if( op.emptyOpening != null)
          {
            // The reveal is moved into the opening's local frame before it is applied to the rim.
            // Openings without an EmptyOpening discard the reveal.
            tp.InverseLocalTransform( op.GetTransform());
            GameObject rim = op.emptyOpening.wallRim;
            tp.ApplyToObject( rim);
          }
        }
      }
    }

    // The wall top is built even for cut walls, at the clamped height.
    CreateWallTopMesh( externalMesh, ht, reducedHeight, cutWalls, false,
                       false);

    GameObject g = gameObject;
    if( cutWalls)
      g = GetCutObj( g);
    externalMesh.ApplyToObject( g);
    CameraController.ApplyMaterialReference( g);
    // Floor strips are applied only for uncut walls, since their polygons come only from the
    // reveal pass above.
    if( !cutWalls)
    {
      Mesh fm = floorMesh.ApplyToObject( floorStrips);
      fm.name = name + " floor";
      CameraController.ApplyMaterialReference( floorStrips);
    }
    // Every path reaches this return, so the result is always true.
    return( true);
  }

  public static void DeleteWall( Wall wall,
                                 bool considerMergingNeighbours = true,
                                 bool updateUndo = false)
  {
    // Invalid or already destroyed walls are ignored, so repeated calls are harmless.
    if( !IsValid( wall))
      return;

    // With undo active, a wall not yet recorded is logged as a DeleteWall entry. A wall created
    // within the same action is only dropped from newWalls. A wall already recorded just has its
    // undo node located.
    if( updateUndo || UndoAction.isOpen)
    {
      if( !wall.HasBit( BaseFlags.AddedToUndo))
      {
        UndoAction.Log( "DeleteWall: " + wall.description);
        UndoAction.Add( UndoType.DeleteWall, wall.gameObject);
        }
        else if( UndoAction.newWalls.Contains( wall))
        {
          UndoAction.Log(
            "DeleteWall, remove from newWalls list: " + wall.description);
          UndoAction.newWalls.Remove( wall);
        }
        else
        {
          UndoAction.Log( "DeleteWall: Wall was already in undo: "
                          + wall.description);
          UndoAction.FindCurrentNode( wall.gameObject);
        }
      }
      // Length locks at both ends are released only when the caller asked for undo updates
      // explicitly.
      if( updateUndo)
      {
// Release locks located at the start and end of the wall.
      wall.wallVecs[0].UnlockLength();
      wall.wallVecs[1].UnlockLength();
    }

    // The parent room comes from the first non-interior wall vector. Its own parent room, if any,
    // is asked to refresh geometry.
    ArchRoom parentRoom = null;
    if( !wall.wallVecs[0].isInterior && wall.wallVecs[0].room != null)
      parentRoom = wall.wallVecs[0].room;
    else if( !wall.wallVecs[1].isInterior)
      parentRoom = wall.wallVecs[1].room;
    if( parentRoom != null && parentRoom.parentRoom != null)
    {
// Update placement of feature walls.
      parentRoom.parentRoom.RequestGeometryUpdate();
    }
    MainSystem.inBayObjects.OnWallDeleted( wall);

    CameraController.self.InformRemovedWall( wall);
    SceneTrackers.DestroyWall( wall);
    if( wall.gameObject == CameraController.self.selectedObj)
      CameraController.self.Select( null);

    // Neighbours are captured before RemoveFromJoint below changes the joint links. A wall vector
    // whose nextInJoint is itself has no neighbour, so null is used.
    WallVec secondNeighbour = wall.wallVecs[0].nextInJoint;
    if( secondNeighbour == wall.wallVecs[0])
      secondNeighbour = null;
    WallVec secondNeighbour2 = wall.wallVecs[1].nextInJoint;
    if( secondNeighbour2 == wall.wallVecs[1])
      secondNeighbour2 = null;

// Remove the openings.
    while( wall.openings.Count > 0)
    {
      // Opening.Delete removes the opening from the list. If the count does not drop, the loop
      // logs an error and breaks instead of spinning forever.
      int numOp = wall.openings.Count;
      wall.openings[wall.openings.Count - 1].Delete( false);
        // Destroys and removes from openings list.
      if( wall.openings.Count >= numOp)
      {
        Utils.LogError( "Wall.DeleteWall(): Failed to delete an opening");
        break;
      }
    }

// Remove attachments: skirting, cornices etc.
    for( int i = 0; i < wall.wallVecs.Length; ++i)
    {
      WallVec wallVec = wall.wallVecs[i];
      wallVec.skirting.DeleteSkirtingObjects();
      wallVec.cornice.DeleteSkirtingObjects();

// Remove reference to wall in structures which reference it.
      if( wallVec.room != null)
      {
        wallVec.room.RequestDeletionTest();
        // If the room's first wall vector belongs to this wall, it is advanced up to twice,
        // because the wall may touch the room on both sides. If it still belongs to this wall, it
        // is cleared.
        if( wallVec.room.firstWallVec == wallVec)
        {
          wallVec.room.firstWallVec = wallVec.nextInRoom;
          if( wallVec.room.firstWallVec != null
           && wallVec.room.firstWallVec.wall == wall)
          {
// In case the wall had a double join, i.e. touched two sides of the same room.
            wallVec.room.firstWallVec = wallVec.room.firstWallVec.nextInRoom;
            if( wallVec.room.firstWallVec != null
             && wallVec.room.firstWallVec.wall == wall)
            {
              wallVec.room.firstWallVec = null;
            }
          }
        }
      }
      wallVec.RemoveFromJoint();
    }

    // DeleteWallSide must unlink firstSide, or this loop would not end. Child objects are removed
    // first, iterating backwards because removal changes the child list.
    for( ;;)
    {
      WallSide rs = wall.firstSide;
      if( rs == null)
        break;
// Destroy any openings which might have been left accidentally floating in
// the side.
      int i = rs.transform.childCount - 1;
      for( ; i >= 0; --i)
      {
        ObjectInfo oi = rs.transform.GetChild(i).GetComponent< ObjectInfo>();
        if( oi != null)
          CameraController.self.RemoveObject( oi.gameObject, false);
      }
      ArchRoom room = rs.room;
      if( room != null)
        room.RequestDeletionTest();
      WallSide.DeleteWallSide( rs, false);
    }
    // The wall is unlinked from its list and detached from its parent before it is marked as being
    // deleted and destroyed.
    wall.RemoveFromList();
    wall.transform.SetParent( null, false);
    wall.isBeingDeleted = true;
    Utils.DestroyObject( wall.gameObject);
    
    if( !UndoAction.isUndoing)
    {
// Setting the width of a stand-alone wall in applyToOrigin mode can result in
// the wall being completely eliminated during this operation. It makes things
// inelegant since the logic above would have to handle multiple complete
// removals of a wall, after a revert to the undo position. Protect against it.
      if( secondNeighbour != null && secondNeighbour.nextInJoint == secondNeighbour)
      {
// The wall has no other neighbours at the other end of secondNeighbour. Adjust
// the thickness of the remaining wall to the minimum along its whole length.
        if( secondNeighbour.IsLocked())
          secondNeighbour.SetSideLength( secondNeighbour.GetLockedLength(), WhichEnd.Start);
        else if( secondNeighbour.otherWay.IsLocked())
          secondNeighbour.otherWay.SetSideLength( secondNeighbour.otherWay.GetLockedLength(), WhichEnd.End);
      }

      if( secondNeighbour2 != null && secondNeighbour2.nextInJoint == secondNeighbour2)
      {
        if( secondNeighbour2.IsLocked())
          secondNeighbour2.SetSideLength( secondNeighbour2.GetLockedLength(), WhichEnd.Start);
        else if( secondNeighbour2.otherWay.IsLocked())
          secondNeighbour2.otherWay.SetSideLength( secondNeighbour2.otherWay.GetLockedLength(), WhichEnd.End);
      }

      if( considerMergingNeighbours && !UndoAction.isUndoing)
      {
// Might result in removing a neighbouring wall or rooms.
        foreach( WallVec neighbour in new WallVec[]{ secondNeighbour,
                                                     secondNeighbour2})
        {
          if( neighbour != null)
          {
            // Merging starts from the wall vector before each neighbour in its room and may remove
            // neighbouring walls or rooms.
            neighbour.prevInRoom.ConsiderMergingOrFixLocks( true, false);
          }
        }
      }
    }
  }

  public bool SetActive( bool isActive)
  {
    // Returns the previous active state of the wall object. The new state is applied to the wall
    // and to each of its sides.
    bool was = gameObject.activeSelf;
    gameObject.SetActive( isActive);
    for( WallSide rs = null; (rs = ForEachWallSide( rs)) != null;)
    {
      rs.gameObject.SetActive( isActive);
    }

    return( was);
  }

  public void AddOpening( Opening opening)
  {
    // A duplicate opening is not added again, but it is still reparented, reported and marked for
    // update.
    if( !openings.Contains( opening))
      openings.Add( opening);
    opening.SetWallParent( this);
    Transform archTransform = storey.architraveHolder;
    if( opening.archObj != null)
    {
      // The architrave, sill and apron objects at both indices move under the storey's architrave
      // holder. Passing false keeps their local transform values.
      for( int i = 0; i < 2; ++i)
      {
        if( opening.archObj[i] != null)
          opening.archObj[i].transform.SetParent( archTransform, false);
        if( opening.sillObj[i] != null)
          opening.sillObj[i].transform.SetParent( archTransform, false);
        if( opening.apronObj[i] != null)
          opening.apronObj[i].transform.SetParent( archTransform, false);
      }
    }

    CameraController.self.InformNewOpening( opening);
    NeedUpdate();
  }

  public void RemoveOpening( Opening opening)
  {
    // Only a wall that actually held the opening is marked for update.
    if( openings.Contains( opening))
    {
      openings.Remove( opening);
      NeedUpdate();
    }
  }

  public void RegenerateMesh()
  {
    // Openings are created first so that CreateMesh sees their current data. The default maxHeight
    // means the wall is never cut here. Skirting is then flagged for both wall vectors with both
    // argument values.
    CreateWindowsAndDoors();
    CreateMesh( ReadIFC.self);
    wallVecs[0].NeedSkirting( false);
    wallVecs[0].NeedSkirting( true);
    wallVecs[1].NeedSkirting( false);
    wallVecs[1].NeedSkirting( true);
    NeedCutGeometry();
  }

// Create Unity door and window components for children EmptyOpening
// components.
  public void CreateWindowsAndDoors()
  {
    // Children are walked from last to first. A Door takes precedence over a Window; a plain
    // EmptyOpening only has its transform updated.
    for( int i = transform.childCount - 1; i >= 0; --i)
    {
      Transform child = transform.GetChild(i);
      EmptyOpening em = child.GetComponent< EmptyOpening>();
      if( em != null)
      {
        Door door = child.GetComponent< Door>();
        Window win = child.GetComponent< Window>();
        if( door != null)
          door.Create();
        else if( win != null)
          win.Create();
        else
          em.UpdateTransform();
      }
    }
  }

///////////////////////////////////////////////////////////////////////////////
// Updating walls.
///////////////////////////////////////////////////////////////////////////////

  public void NeedUpdateFromWallVecs()
  {
    // The flag makes repeat calls no-ops. It also stops the pinched-side propagation below from
    // looping back to this wall.
    if( HasBit( WallFlags.NeedWallSides))
      return;

    SetBit( WallFlags.NeedWallSides);
    toUpdateSidesFromWallVecs.Add( this);
    MainSystem.inBayObjects.OnWallUpdated( this);
    for( int i = 0; i < 2; ++i)
    {
      ArchRoom room = wallVecs[i].room;
      if( room != null && room.isInterior
       && !room.HasBit( RoomFlags.IsCeilingHorizontal))
      {
        room.SetBit( RoomFlags.FixCeilingObjectHeights);
      }
      // A pinched wall vector also queues the walls of its previous and next vectors in the room,
      // skipping this wall and vectors that are themselves pinched.
      if( wallVecs[i].HasBit( WallVecFlags.PinchedSide))
      {
        WallVec nwv = wallVecs[i].prevInRoom;
        if( nwv.wall != this && !nwv.HasBit( WallVecFlags.PinchedSide))
          nwv.wall.NeedUpdateFromWallVecs();
        nwv = wallVecs[i].nextInRoom;
        if( nwv.wall != this && !nwv.HasBit( WallVecFlags.PinchedSide))
          nwv.wall.NeedUpdateFromWallVecs();
      }
    }
  }

  public void NeedNeighbouringWallSidesUpdate()
  {
    NeedUpdateFromWallVecs();
    wallVecs[0].NeedNeighbouringWallSideUpdate( WhichEnd.Start);
    wallVecs[0].NeedNeighbouringWallSideUpdate( WhichEnd.End);
    wallVecs[1].NeedNeighbouringWallSideUpdate( WhichEnd.Start);
    wallVecs[1].NeedNeighbouringWallSideUpdate( WhichEnd.End);
  }

  public static void UpdateAllFromWallVecs( bool updateWallThickness = true)
  {
    // The order matters: joints, changed connections, interior/exterior state and auto thicknesses
    // are settled before any wall sides are rebuilt.
    WallJoint.UpdateAll();
  // Should be before any possible room updates. Handles cases eg wall deletion
  // where the last yellow point was being deleted - that wall had been marked
  // for update.
    WallVec.CheckChangedConnections();
    WallVec.UpdateAllInteriorExterior();
    if( updateWallThickness)
      WallVec.UpdateAutoThicknesses();
    if( toUpdateSidesFromWallVecs.Count > 0)
    {
      try
      {
        Utils.LogUpdateOverview( "Update WallSides for "
                                 + toUpdateSidesFromWallVecs.Count + " Walls");
        // Pinched flags are cleared for every queued wall before any side update, so Part1 sees
        // fresh state.
        int i;
        for( i = 0; i < toUpdateSidesFromWallVecs.Count; ++i)
        {
          if( IsValid( toUpdateSidesFromWallVecs[i]))
          {
// Recompute whether walls are more internal or external. Needed before computing
// wall end conditions.
            Wall wall = toUpdateSidesFromWallVecs[i];
            wall.wallVecs[0].ClearBit( WallVecFlags.PinchedSide);
            wall.wallVecs[1].ClearBit( WallVecFlags.PinchedSide);
          }
        }
        // Part1 runs for all walls before Part2 for any, passing each wall's list of sides to
        // delete through tofDels by index.
        WallSide[][] tofDels = new WallSide[toUpdateSidesFromWallVecs.Count][];
        for( i = 0; i < toUpdateSidesFromWallVecs.Count; ++i)
        {
// Remove any unneeded infinitesima WallSides. Killing of infinitesimal
// WallSides will later mean that only one wall satisfying specified
// conditions can exist between to pairs of connection points.
          if( IsValid( toUpdateSidesFromWallVecs[i]))
            toUpdateSidesFromWallVecs[i].UpdateWallSidesFromWallVecs_Part1(
              ref tofDels[i]);
        }
        for( i = 0; i < toUpdateSidesFromWallVecs.Count; ++i)
        {
// Recompute side attributes and update attachments to wall.
          if( IsValid( toUpdateSidesFromWallVecs[i]))
            toUpdateSidesFromWallVecs[i].UpdateWallSidesFromWallVecs_Part2(
              tofDels[i]);
        }
        needUpdateCurvesFromWallVecs = false;
        tofDels = null;
        // Locked spans are refreshed only after all sides are rebuilt. Validity is checked again
        // because Part2 may have deleted a wall.
        if( updateWallThickness)
        {
          for( i = 0; i < toUpdateSidesFromWallVecs.Count; ++i)
          {
// Wall could have been permanently deleted in the above loop!
            if( IsValid( toUpdateSidesFromWallVecs[i]))
            {
              Wall wall = toUpdateSidesFromWallVecs[i];
              wall.wallVecs[0].UpdateLockedSpan();
              wall.wallVecs[1].UpdateLockedSpan();
            }
          }
        }
      }
      catch( Exception e)
      {
        Utils.LogError( "Wall.UpdateAllFromWallVecs: " + e);
      }
      // The queue is cleared even after an exception, so a failing wall is not retried on the next
      // pass.
      toUpdateSidesFromWallVecs.Clear();
    }
  }

  public void NeedUpdate()
  {
    // NeedOpeningOrder set means the wall is already queued, including for a mesh. Otherwise both
    // wall vectors get a lock test, and the opening-order, object and mesh queues each receive the
    // wall once.
    if( HasBit( WallFlags.NeedOpeningOrder))      // Implies needMesh true.
      return;

    this.wallVecs[0].NeedLockTest();
    this.wallVecs[1].NeedLockTest();
    SetBit( WallFlags.NeedOpeningOrder);
    toUpdateOpeningOrder.Add( this);
    RequestObjectUpdate();

    if( !HasBit( WallFlags.NeedMesh))
    {
      SetBit( WallFlags.NeedMesh);
      toUpdateMeshes.Add( this);
    }
  }

  private void ApplyOpeningOrderUpdate()
  {
    if( HasBit( WallFlags.NeedOpeningOrder))
    {
      // Clearing the bit before the work lets a request made during it queue the wall again.
      ClearBit( WallFlags.NeedOpeningOrder);
      CheckOpeningOrder();
    }
  }

  private void ApplyGeometryUpdate()
  {
    if( HasBit( WallFlags.NeedMesh))
    {
      // The flag is cleared before regeneration; afterwards the sketch is told this wall changed.
      ClearBit( WallFlags.NeedMesh);
      RegenerateMesh();
      CameraController.self.sketch.AddUpdatedWalls( this);
    }
  }

  public static void UpdateAllOpeningOrderUpdates()
  {
    if( toUpdateOpeningOrder.Count > 0)
    {
      try
      {
        Utils.LogUpdateOverview(
          "Wall.UpdateAllOpeningOrderUpdates for " + toUpdateOpeningOrder.Count
          + " walls");
        // Count is read on each pass, so walls queued during the loop are handled in the same
        // drain before Clear.
        for( int i = 0; i < toUpdateOpeningOrder.Count; ++i)
        {
          Wall wall = toUpdateOpeningOrder[i];
          if( IsValid( wall))
          {
            Utils.LogUpdate( " Wall.UpdateAllOpeningOrderUpdates: update "
                             + wall.description);
            wall.ApplyOpeningOrderUpdate();
          }
        }
        Utils.LogUpdate( " Wall.UpdateAllOpeningOrderUpdates done");
      }
      catch( Exception e)
      {
        Utils.LogError( "Wall.UpdateAllOpeningOrderUpdates: " + e);
      }
      toUpdateOpeningOrder.Clear();
    }
  }

  public static void UpdateAllMeshes()
  {
    if( toUpdateMeshes.Count > 0)
    {
      try
      {
        Utils.LogUpdateOverview( "Wall.UpdateAllMeshes for "
                                 + toUpdateMeshes.Count + " walls");
        // Invalid walls are skipped. An exception stops the drain, is logged, and the rest of the
        // queue is dropped.
        for( int i = 0; i < toUpdateMeshes.Count; ++i)
        {
          Wall wall = toUpdateMeshes[i];
          if( IsValid( wall))
          {
            Utils.LogUpdate( " Wall.UpdateAllMeshes: update "
                             + wall.description);
            wall.ApplyGeometryUpdate();
          }
        }
        Utils.LogUpdate( " Wall.UpdateAllMeshes done");
      }
      catch( Exception e)
      {
        Utils.LogError( "Wall.UpdateAllMeshes: " + e);
      }
      toUpdateMeshes.Clear();
    }
  }

  public void RequestObjectUpdate()
  {
    // The flag keeps the wall in toUpdateObjects at most once until UpdateObjects clears it.
    if( HasBit( WallFlags.NeedObjectUpdate))
      return;

    SetBit( WallFlags.NeedObjectUpdate);
    toUpdateObjects.Add( this);
  }

  public void UpdateObjects()
  {
    // Without the flag nothing is done. After clearing it, wall-mounted child objects of every
    // side refresh their mount and are queued for a 2D refresh.
    if( !HasBit( WallFlags.NeedObjectUpdate))
      return;

    ClearBit( WallFlags.NeedObjectUpdate);
// Update child objects of sides of the wall. Addresses the following scenario:
// a bay window wall and a regular wall are generated at the same floor
// position, with the consequence that the objects in the 2 walls get updated
// possibly before the bay window wall is generated. The consequence
// basis is that we can only update objects after all the walls have been
// created. Wall sides either store link to the parent wall or the parent
// wall vector.
    for( WallSide rs = null; (rs = ForEachWallSide( rs)) != null;)
    {
      for( int i = 0; i < rs.transform.childCount; ++i)
      {
        Transform child = rs.transform.GetChild(i);
        ObjectInfo oi = child.GetComponent< ObjectInfo>();
        if( oi != null)
        {
          oi.UpdateWallMount();
          CameraController.self.InformFor2DRefresh( child.gameObject);
        }
      }
    }
    // The shared static list is used when it is set; otherwise a fresh list is gathered for this
    // wall. Each object then gets a snap update.
    List< ObjectInfo> snappedObjs = Wall.snappedObjs;
    if( snappedObjs == null)
    {
      snappedObjs = new List<ObjectInfo>();
      AddSnappedObjects( snappedObjs);
    }
    for( int i = 0; i < snappedObjs.Count; ++i)
    {
      snappedObjs[i].NeedSnapUpdate();
    }
  }
}
