/*
 * Models an object's footprint as a closed loop of edge regions in the XZ plane and decides how
 * two footprints join. SetRect builds four regions in Left, Back, Right, Front order, each a plain
 * SnapRegion, a SnapSocket or a SnapSide picked from bit flags. UpdateRect then moves those same
 * regions as the object or its curve changes. Snapping finds overlapping shapes in the same storey
 * (GetCollisions), picks the closest facing pair of regions (Snap) and joins their sockets through
 * a SnapJunction. UpdateSnap later breaks joins whose shapes no longer touch, and a static queue
 * defers pruning of sockets left without a junction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Represents the rectangular shape of the base of a cabinet or bench,
// and how it snaps to other rectangles
public class SnapShape
{
    /// <summary>
    /// Edge regions in fixed list order after SetRect: index 0 Left, 1 Back, 2 Right, 3 Front. This
    /// order differs from the Side enum values (Front 0, Right 1, Back 2, Left 3), so the
    /// Get*Region accessors and UpdateRect rely on list position, not on the enum.
    /// </summary>
    public List<SnapRegion> regions;
    public Transform objTransform;
    /// <summary>
    /// Its InverseTransformPoint and InverseTransformVector define the local space used for wall
    /// normals, snapped extents and local outlines.
    /// </summary>
    public Transform geomTransform;
    /// <summary>
    /// World position of objTransform, recorded at the end of each UpdateRect. UpdateSnap moves the
    /// object back here horizontally when a joined neighbour still touches.
    /// </summary>
    public Vector3 snapPos;
    /// <summary>
    /// Local endpoints taken from ObjectInfo.GetLocalEndpoints. When any region is connected,
    /// UpdateSnapShape replaces them with points on the curve at the snapped left and right arc
    /// distances.
    /// </summary>
    public Vector3 startPt, endPt;
    public bool canStretch;
    /// <summary>
    /// Outline saved by RememberOrigOutline before an interactive snap. UpdateSnap counts an
    /// overlap with either the current outline or this one as still touching. DiscardOrigOutlines
    /// resets it to null.
    /// </summary>
    public Vector2[] origOutline;

    /// <summary>
    /// Tolerance passed to Utils.PolygonsIntersect when UpdateSnap checks that joined shapes still
    /// touch. GetCollisions uses snapTolerance instead when looking for new partners, so keeping a
    /// join and making one use different thresholds (0.1 and 0.02).
    /// </summary>
    public const float unsnapTolerance = 0.1f;
    public const float snapTolerance = 0.02f;
    /// <summary>
    /// Shapes queued by RequestStraySocketUpdate, each at most once. UpdateAllStraySockets prunes
    /// them and then empties the list.
    /// </summary>
    public static List<SnapShape> needStraySocketUpdate = new List<SnapShape>();

    public GameObject gameObject
    {
        get { return objTransform != null ? objTransform.gameObject : null; }
    }
    public string name
    {
        // Dereferences gameObject, which is null when objTransform is unset.
        get { return gameObject.name; }
    }

    // The four sides for a basic snap-shape
    public enum Side { Front, Right, Back, Left }

    // Construct a snap-shape for a given gameObject and a given geometry-object
    // slaved to it.
    public SnapShape(Transform _objTransform, Transform _geomTransform, bool _canStretch)
    {
        // Regions stay empty until SetRect runs. Until then the region accessors return null, and
        // UpdateRect would index past the end.
        regions = new List<SnapRegion>();
        objTransform = _objTransform;
        geomTransform = _geomTransform;
        canStretch = _canStretch;
        origOutline = null;
    }

    /// <summary>
    /// Stairs take priority over a kitchen bench. The result is null when the object is neither,
    /// and callers treat null like an uncurved curve, using the straight-rectangle paths.
    /// </summary>
    public Curve GetCurve()
    {
        Stairs stairs = GetStairs();
        if (stairs != null)
        {
            return stairs.curve;
        }
        KitchenBench kitchen = GetKitchenBench();
        if (kitchen != null)
        {
            return kitchen.curve;
        }
        return null;
    }

    /// <summary>
    /// Rebuilds all four regions from scratch, so sockets and their junction links held by the old
    /// regions are no longer reachable from this shape. UpdateRect is the in-place alternative.
    /// </summary>
    public void SetRect(Vector3 min, Vector3 max, int snapSides, bool keepFrontLength)
    {
        if (regions.Count != 0)
        {
            regions.Clear();
        }

        Vector3 a, b;
        // Options handed to sockets: optionsLeft is 0 and optionsRight is 1. keepFrontLength adds
        // bit 2 to the left value and bit 4 to the right value, giving 2 and 5.
        int optionsLeft = 0;
        int optionsRight = 1;

        if (keepFrontLength)
        {
            optionsLeft |= 2;
            optionsRight |= 4;
        }

        // max.y carries the height, so both corners are flattened to y = 0. For example, min
        // (0,_,0) and max (2,_,1) give Left (0,0)→(0,1), Back (0,1)→(2,1), Right (2,1)→(2,0) and
        // Front (2,0)→(0,0) in (x,z), and each edge starts where the previous one ended.
        min.y = max.y = 0f;

        a = min;
        b = new Vector3(min.x, min.y, max.z);
        int options = optionsLeft;
        // For each edge a socket flag wins over a side flag, and with neither flag the edge is a
        // plain region that never takes part in Snap. Left uses bit 32 for a socket and bit 512
        // for a side.
        if (Utils.HasBit(snapSides, 32))
        {
            regions.Add(new SnapSocket(a, b, this, Side.Left, options));
        }
        else if (Utils.HasBit(snapSides, 512))
        {
            regions.Add(new SnapSide(a, b, this, Side.Left));
        }
        else
        {
            regions.Add(new SnapRegion(a, b, this, Side.Left, 0));
        }

        a = b;
        b = max;
        options = optionsLeft;
        // The Back socket takes optionsRight when the Right edge is a socket (bit 64), otherwise
        // optionsLeft. Back itself uses bit 16 for a socket and bit 256 for a side.
        if (Utils.HasBit(snapSides, 64))
        {
            options = optionsRight;
        }
        if (Utils.HasBit(snapSides, 16))
        {
            regions.Add(new SnapSocket(a, b, this, Side.Back, options));
        }
        else if (Utils.HasBit(snapSides, 256))
        {
            regions.Add(new SnapSide(a, b, this, Side.Back));
        }
        else
        {
            regions.Add(new SnapRegion(a, b, this, Side.Back, 0));
        }

        a = b;
        b = new Vector3(max.x, min.y, min.z);
        options = optionsRight;
        // Right uses bit 64 for a socket and bit 1024 for a side, and its socket always takes
        // optionsRight.
        if (Utils.HasBit(snapSides, 64))
        {
            regions.Add(new SnapSocket(a, b, this, Side.Right, options));
        }
        else if (Utils.HasBit(snapSides, 1024))
        {
            regions.Add(new SnapSide(a, b, this, Side.Right));
        }
        else
        {
            regions.Add(new SnapRegion(a, b, this, Side.Right, 0));
        }

        a = b;
        b = min;
        options = optionsLeft;
        // The Front socket takes optionsRight when the Left edge is a socket (bit 32). Front uses
        // bit 128 for a socket and bit 2048 for a side.
        if (Utils.HasBit(snapSides, 32))
        {
            options = optionsRight;
        }
        if (Utils.HasBit(snapSides, 128))
        {
            regions.Add(new SnapSocket(a, b, this, Side.Front, options));
        }
        else if (Utils.HasBit(snapSides, 2048))
        {
            regions.Add(new SnapSide(a, b, this, Side.Front));
        }
        else
        {
            regions.Add(new SnapRegion(a, b, this, Side.Front, 0));
        }
    }

    /// <summary>
    /// Moves the existing regions in place rather than rebuilding them, and needs at least four
    /// entries from SetRect. Each region also receives whether its side is snapped or flush to a
    /// wall. Those flags are looked up by Side enum value, while the regions are walked by list
    /// index.
    /// </summary>
    public void UpdateRect(Vector3 min, Vector3 max, ref bool[] snappedToWall,
                           ref bool[] flushToWall)
    {
        min.y = max.y = 0f;

        Vector3 a, b;
        int side = 0;
        Curve curve = GetCurve();
        // Straight shapes use the rectangle corners. On a curved shape the corners come from the
        // curve at ratio 0 or 1 along it and offset min.z or max.z across it, so min.x and max.x
        // are not used there.
        if (curve == null || !curve.IsCurved())
        {
            a = min;
            b = new Vector3(min.x, min.y, max.z);
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Left],
                                         flushToWall[(int) Side.Left]);

            a = b;
            b = max;
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Back],
                                         flushToWall[(int) Side.Back]);

            a = b;
            b = new Vector3(max.x, min.y, min.z);
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Right],
                                         flushToWall[(int) Side.Right]);

            a = b;
            b = min;
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Front],
                                         flushToWall[(int) Side.Front]);
        }
        else
        {
            // loc0 is kept so the Front edge ends exactly on the Left edge's start point and the
            // loop closes.
            Vector3 loc0 = curve.GetPtAtRatio(0f, min.z, true);
            a = loc0;
            b = curve.GetPtAtRatio(0f, max.z, true);
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Left],
                                                flushToWall[(int) Side.Left]);

            a = b;
            b = curve.GetPtAtRatio(1f, max.z, true);
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Back],
                                                flushToWall[(int) Side.Back]);

            a = b;
            b = curve.GetPtAtRatio(1f, min.z, true);
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Right],
                                                flushToWall[(int) Side.Right]);

            a = b;
            b = loc0;
            regions[side++].UpdateRegion(a, b, snappedToWall[(int) Side.Front],
                                                flushToWall[(int) Side.Front]);
        }
        // This is the position the regions now match, and UpdateSnap returns the object here.
        snapPos = objTransform.position;
    }

    public void UpdateRect()
    {
        // The first array marks any side facing a snapped wall by quadrant. The second marks only
        // sides whose local normal lines up with a wall normal to within 0.99.
        bool[] snappedToWall = GetSidesSnappedToWalls(false);
        bool[] flushToWall = GetSidesSnappedToWalls(true);
        Vector3 min, max;

        // If ObjectInfo reports no bounding box, nothing happens and the regions keep their old
        // positions.
        if (GetLocalBBox(out min, out max)) // max.y is height
        {
            UpdateRect(min, max, ref snappedToWall, ref flushToWall);
        }
    }

    public SnapRegion GetLeftRegion()
    {
        // These index-based accessors mirror SetRect's order, and each returns null while regions
        // has too few entries.
        return (regions.Count > 0) ? regions[0] : null;
    }
    public SnapSocket GetLeftSocket(bool allowFirstSocketOfSnapSide = false)
    {
        SnapRegion leftRegion = GetLeftRegion();
        SnapSide side = leftRegion as SnapSide;
        // With the flag set, a SnapSide's first socket stands in for the side. Otherwise any
        // region that is not itself a socket yields null.
        if (allowFirstSocketOfSnapSide && side != null && side.sockets.Count > 0)
        {
            return side.sockets[0];
        }
        return leftRegion as SnapSocket;
    }
    public SnapRegion GetRightRegion()
    {
        return (regions.Count > 2) ? regions[2] : null;
    }
    public SnapSocket GetRightSocket(bool allowFirstSocketOfSnapSide = false)
    {
        SnapRegion rightRegion = GetRightRegion();
        SnapSide side = rightRegion as SnapSide;
        if (allowFirstSocketOfSnapSide && side != null && side.sockets.Count > 0)
        {
            return side.sockets[0];
        }
        return rightRegion as SnapSocket;
    }
    public SnapRegion GetFrontRegion()
    {
        return (regions.Count > 3) ? regions[3] : null;
    }
    public SnapSocket GetFrontSocket(bool allowFirstSocketOfSnapSide = false)
    {
        SnapRegion frontRegion = GetFrontRegion();
        SnapSide side = frontRegion as SnapSide;
        if (allowFirstSocketOfSnapSide && side != null && side.sockets.Count > 0)
        {
            return side.sockets[0];
        }
        return frontRegion as SnapSocket;
    }
    public SnapRegion GetBackRegion()
    {
        return (regions.Count > 1) ? regions[1] : null;
    }
    public SnapSocket GetBackSocket(bool allowFirstSocketOfSnapSide = false)
    {
        SnapRegion backRegion = GetBackRegion();
        SnapSide side = backRegion as SnapSide;
        if (allowFirstSocketOfSnapSide && side != null && side.sockets.Count > 0)
        {
            return side.sockets[0];
        }
        return backRegion as SnapSocket;
    }

    /// <summary>
    /// Maps the wall normal into geometry-local space and accepts only near-exact alignment: z ≥
    /// 0.99 is Front, z ≤ -0.99 is Back, x ≥ 0.99 is Left and x ≤ -0.99 is Right. A wall at 45
    /// degrees, with normal (0.71, 0, 0.71), returns -1, and so does a null wall.
    /// </summary>
    int GetSnappedSide(WallSide wallSide)
    {
        if (wallSide == null)
        {
            return -1;
        }
        Vector3 normal = wallSide.GetNormal(geomTransform.localPosition);
        normal = geomTransform.InverseTransformVector(normal);
        if (normal.z >= 0.99f)
        {
            return (int) Side.Front;
        }
        if (normal.z <= -0.99f)
        {
            return (int) Side.Back;
        }
        if (normal.x >= 0.99f)
        {
            return (int) Side.Left;
        }
        if (normal.x <= -0.99f)
        {
            return (int) Side.Right;
        }
        return -1;
    }

    int[] GetSnappedSides(WallSide wallSide, WallSide wallSide2, WallSide wallSide3,
                          bool flushAgainstWallOnly)
    {
        // Slots match the three wall arguments, and -1 means no side. Without a first wall nothing
        // else is checked, even if the other walls are set.
        int[] sides = new int[3] { -1, -1, -1 };
        if (wallSide == null)
        {
            return sides;
        }

        // Flush mode tests each wall on its own with the strict alignment test in GetSnappedSide.
        if (flushAgainstWallOnly)
        {
            sides[0] = GetSnappedSide(wallSide);
            sides[1] = GetSnappedSide(wallSide2);
            sides[2] = GetSnappedSide(wallSide3);
            return sides;
        }

        Vector3 normal = wallSide.GetNormal(geomTransform.localPosition);
        normal = geomTransform.InverseTransformVector(normal);
        // Otherwise the first wall's local normal picks a side by quadrant: the larger of |x| and
        // |z| wins, together with its sign. For example, (0.3, 0, 0.9) gives Front, (-0.9, 0, 0.1)
        // gives Right and (0.9, 0, -0.1) gives Left.
        if (normal.z > normal.x)
        {
            if (normal.z>-normal.x)
            {
                sides[0] = (int) Side.Front;
            }
            else
            {
                sides[0] = (int) Side.Right;
            }
        }
        else
        {
            if (normal.z > -normal.x)
            {
                sides[0] = (int) Side.Left;
            }
            else
            {
                sides[0] = (int) Side.Back;
            }
        }
        // The second and third walls are not measured. Each gets a side next to sides[0], through
        // Utils.DecMod or Utils.IncMod modulo 4, depending on whether it is the first wall's
        // nextInRoom.
        if (wallSide2 != null)
        {
            sides[1] = wallSide2 == wallSide.nextInRoom
                            ? Utils.DecMod(sides[0], 4)
                            : Utils.IncMod(sides[0], 4);
        }
        if (wallSide3 != null)
        {
            sides[2] = wallSide3 == wallSide.nextInRoom
                            ? Utils.DecMod(sides[0], 4)
                            : Utils.IncMod(sides[0], 4);
        }

        return sides;
    }

    /// <summary>
    /// Returns an array indexed by Side value, with true at each side that GetSnappedSides reports
    /// for the ObjectInfo's snappedWall, snappedWall2 and snappedWall3. It expects an ObjectInfo
    /// component on objTransform.
    /// </summary>
    public bool[] GetSidesSnappedToWalls(bool flushAgainstWallOnly)
    {
        bool[] sides = new bool[4] { false, false, false, false };
        ObjectInfo oInfo = GetObjectInfo();
        int[] snappedSides = GetSnappedSides(oInfo.snappedWall,
            oInfo.snappedWall2, oInfo.snappedWall3, flushAgainstWallOnly);
        if (snappedSides[0] >= 0)
        {
            sides[snappedSides[0]] = true;
        }
        if (snappedSides[1] >= 0)
        {
            sides[snappedSides[1]] = true;
        }
        if (snappedSides[2] >= 0)
        {
            sides[snappedSides[2]] = true;
        }
        
        return sides;
    }

    /// <summary>
    /// Non-zero only for stairs, which supply their own baseHeight.
    /// </summary>
    float GetBaseHeight()
    {
        Stairs stairs = GetStairs();
        if (stairs != null)
        {
            return stairs.baseHeight;
        }
        return 0f;
    }

    // Note: max.y is the height
    public bool GetLocalBBox(out Vector3 min, out Vector3 max)
    {
        // Delegates to the ObjectInfo component. The returned flag is what UpdateRect checks
        // before using min and max.
        return GetObjectInfo().GetLocalBBox(out min, out max);
    }

    /// <summary>
    /// Gives the shape's reach once snapped: leftX and rightX along its length (arc distance on a
    /// curve), and frontZ and backZ across it. Socket regions contribute their snapped newLocal
    /// points and other regions their unsnapped local points, so the extents follow any adjustment
    /// a join made.
    /// </summary>
    public void GetSnappedExtentsInCurvedSpace(out float leftX, out float rightX,
                                               out float frontZ, out float backZ)
    {
        Vector3 leftStartPt, rightStartPt;
        Vector3 leftEndPt, rightEndPt;
        // Find the left end of the left region...
        {
            SnapRegion leftRegion = GetLeftRegion();
            SnapSocket leftSocket = leftRegion as SnapSocket;
            leftStartPt = (leftSocket != null)
                    ? leftSocket.newLocalStartPt
                    : leftRegion.localStartPt;
            leftEndPt = (leftSocket != null)
                    ? leftSocket.newLocalEndPt
                    : leftRegion.localEndPt;
        }
        // Find right end of right region...
        {
            SnapRegion rightRegion = GetRightRegion();
            SnapSocket rightSocket = rightRegion as SnapSocket;
            rightStartPt = (rightSocket != null)
                    ? rightSocket.newLocalStartPt
                    : rightRegion.localStartPt;
            rightEndPt = (rightSocket != null)
                    ? rightSocket.newLocalEndPt
                    : rightRegion.localEndPt;
        }

        // Straight-case example: dimensions.x = 2 makes extentMargin -1, so left points at x = -1
        // give leftX = 0, and right points at x = 1 give rightX = 2.
        float extentMargin = -GetObjectInfo().dimensions.x / 2.0f;

        // The bounds start wide open so that Mathf.Max and Mathf.Min can only tighten them.
        leftX = float.MinValue;
        rightX = float.MaxValue;
        Curve curve = GetCurve();
        if (curve != null && curve.IsCurved())
        {
            // On a curve, points with x almost zero are skipped. The end point is still used
            // whenever the start point set nothing, so each side yields at least one arc distance.
            if (!leftStartPt.x.AlmostZero())
            {
                leftX = Mathf.Max(curve.ArcDist(leftStartPt), leftX);
            }
            if (!leftEndPt.x.AlmostZero() || leftX == float.MinValue)
            {
                leftX = Mathf.Max(curve.ArcDist(leftEndPt), leftX);
            }
            if (!rightStartPt.x.AlmostZero())
            {
                rightX = Mathf.Min(curve.ArcDist(rightStartPt), rightX);
            }
            if (!rightEndPt.x.AlmostZero() || rightX == float.MaxValue)
            {
                rightX = Mathf.Min(curve.ArcDist(rightEndPt), rightX);
            }
        }
        else
        {
            leftX = Mathf.Max(leftStartPt.x, leftEndPt.x) - extentMargin;
            rightX = Mathf.Min(rightStartPt.x, rightEndPt.x) - extentMargin;
        }

        // Depth normally comes from the front and back region centres. When the front or back
        // socket (or a SnapSide's first socket) is in a junction, the centre of the next socket in
        // that junction is used instead.
        Vector3 frontEndPt = GetFrontRegion().centre;
        Vector3 backEndPt = GetBackRegion().centre;
        SnapSocket frontSocket = GetFrontSocket(true);
        if (frontSocket != null && frontSocket.junction != null)
        {
            frontSocket = frontSocket.junction.GetNextSocket(frontSocket);
            frontEndPt = frontSocket.centre;
        }
        SnapSocket backSocket = GetBackSocket(true);
        if (backSocket != null && backSocket.junction != null)
        {
            backSocket = backSocket.junction.GetNextSocket(backSocket);
            backEndPt = backSocket.centre;
        }
        // The points are converted to geometry-local space. A curve turns each into a radial
        // offset, while a straight shape simply uses local z.
        frontEndPt = geomTransform.InverseTransformPoint(frontEndPt);
        backEndPt = geomTransform.InverseTransformPoint(backEndPt);
        if (curve != null && curve.IsCurved())
        {
            frontZ = curve.RadialOffset(frontEndPt);
            backZ = curve.RadialOffset(backEndPt);
        }
        else
        {
            frontZ = frontEndPt.z;
            backZ = backEndPt.z;
        }
    }

    void UpdateEndpoints()
    {
        GetObjectInfo().GetLocalEndpoints(GetCurve(), out startPt, out endPt);
    }

    /// <summary>
    /// Order matters: endpoints come first, then the regions are refreshed from the bounding box,
    /// and only then can the snapped extents be read back from the regions. The 2D view is told to
    /// refresh before any of this.
    /// </summary>
    public void UpdateSnapShape()
    {
        CameraController.self.InformFor2DRefresh(gameObject);
        UpdateEndpoints();
        UpdateRect();
        if (IsConnected())
        {
            float leftX, rightX, frontZ, backZ;
            GetSnappedExtentsInCurvedSpace(out leftX, out rightX, out frontZ,
                                           out backZ);
            // Recalculate endpoints based on the new extents...
            Curve curve = GetCurve();
            // New endpoints sit at offset 0 across the curve, at the snapped left and right
            // distances along it.
            Vector3 newEndPt = curve.GetPtAtDist(rightX, 0f);
            Vector3 newStartPt = curve.GetPtAtDist(leftX, 0f);
            endPt = newEndPt;
            startPt= newStartPt;
        }
    }

    public void PerFrameDiagnostic()
    {
    }

    public Storey GetStorey()
    {
        return CameraController.self.GetStorey(objTransform.gameObject);
    }

    public ObjectInfo GetObjectInfo()
    {
        // The component is looked up on every call rather than cached.
        return objTransform.GetComponent<ObjectInfo>();
    }

    /// <summary>
    /// Falls back to a unit cube when there is no ObjectInfo.
    /// </summary>
    public Vector3 GetUnsnappedDimensions()
    {
        ObjectInfo objInfo = GetObjectInfo();
        if (objInfo != null)
        {
            return objInfo.dimensions;
        }
        // default
        return new Vector3(1f, 1f, 1f);
    }

    public KitchenBench GetKitchenBench()
    {
        return CameraController.GetKitchenBench(gameObject);
    }

    public Stairs GetStairs()
    {
        return CameraController.GetStairs(gameObject);
    }

    public Column GetColumn()
    {
        return CameraController.GetColumn(gameObject);
    }

    public Beam GetBeam()
    {
        return CameraController.GetBeam(gameObject);
    }

    public ISnappableDynamicObject GetSnappableDynamicObject()
    {
        return CameraController.GetSnappableDynamicObject(gameObject);
    }

    /// <summary>
    /// Iterates over every socket, both those that are regions themselves and those held inside
    /// SnapSide regions. Callers start with both indices at -1 and loop until null. Between calls,
    /// regionIndex holds the current region and sideSockIndex the position inside a SnapSide, or -1
    /// when the region is itself a socket. Both indices are reset to -1 at the end, so the same
    /// variables can start a new pass.
    /// </summary>
    public SnapSocket ForEachSocket(ref int regionIndex, ref int sideSockIndex)
    {
        if (sideSockIndex >= 0)
        {
            SnapSide side = regions[regionIndex] as SnapSide;
            // Continues through the current SnapSide's sockets, and once they are used up falls
            // through to later regions.
            if (++sideSockIndex < side.sockets.Count)
            {
                return side.sockets[sideSockIndex];
            }
            sideSockIndex = -1;
        }

        while (++regionIndex < regions.Count)
        {
            SnapSocket socket = regions[regionIndex] as SnapSocket;
            if (socket != null)
            {
                return socket;
            }
            SnapSide side = regions[regionIndex] as SnapSide;
            // A SnapSide with no sockets is skipped entirely.
            if (side != null && side.sockets.Count > 0)
            {
                sideSockIndex = 0;
                return side.sockets[0];
            }
        }
        regionIndex = sideSockIndex = -1;

        return null;
    }

    public bool IsConnected()
    {
        for (int i = 0; i < regions.Count; i++)
        {
            if (regions[i].IsConnected())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsConnected(SnapShape shape)
    {
        if (shape == null)
        {
            return false;
        }
        // A shape counts as connected to itself, which is what makes CanSnap refuse snapping a
        // shape to itself.
        if (shape == this)
        {
            return true;
        }
        for (int i = 0; i < regions.Count; i++)
        {
            if (regions[i].IsConnected(shape))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsConnectedViaJoiner(SnapShape shape)
    {
        if (shape == null)
        {
            return false;
        }

        if (IsConnected(shape))
        {
            return true;
        }

        // Joiner routing applies only when this shape is stairs. It looks one step out, through
        // each connected socket's junction to sockets whose shape is joiner stairs, and asks
        // whether that joiner connects to the target.
        if (GetStairs() == null)
        {
            return false;
        }

        for (int i = 0; i < regions.Count; i++)
        {
            SnapSocket socket = regions[i] as SnapSocket;
            if (socket != null && socket.IsConnected())
            {
                // Check all connections for this socket other than this one
                SnapJunction junc = socket.junction;
                for (int j = 0; j < junc.sockets.Count; j++)
                {
                    SnapSocket otherSocket = junc.sockets[j];
                    if (otherSocket != null && otherSocket != socket)
                    {
                        Stairs stairs = otherSocket.snapShape.GetStairs();
                        if (stairs != null && stairs.IsJoiner())
                        {
                            if (otherSocket.snapShape.IsConnected(shape))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true when any socket region's junction holds a socket other than that socket and
    /// ignoreThisSocket. Sockets held by SnapSide regions are not examined here.
    /// </summary>
    public bool IsSnappedElsewhere(SnapSocket ignoreThisSocket)
    {
        for (int i = 0; i < regions.Count; i++)
        {
            SnapSocket socket = regions[i] as SnapSocket;
            if (socket != null && socket.junction != null)
            {
                // See if there are other sockets connected to this one...
                for (int j = 0; j < socket.junction.sockets.Count; j++)
                {
                    SnapSocket otherSocket = socket.junction.sockets[j];
                    if (otherSocket != socket && otherSocket != ignoreThisSocket)
                    {
                        // ...yes
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first walk over junctions that collects this shape and every shape reachable from it.
    /// The Contains check on entry ends the recursion on cycles (A joined to B joined to A) and
    /// keeps each shape in the list once. Pass a list to accumulate results across several starting
    /// shapes.
    /// </summary>
    public List<SnapShape> GetAllConnected(List<SnapShape> list = null)
    {
        if (list == null)
        {
            list = new List<SnapShape>();
        }
        if (list.Contains(this))
        {
            return list;
        }
        list.Add(this);
        for (int i = 0; i < regions.Count; i++)
        {
            SnapSocket socket = regions[i] as SnapSocket;
            if (socket != null && socket.junction != null)
            {
                // Follow all connections for this socket other than this one
                SnapJunction junc = socket.junction;
                for (int j = 0; j < junc.sockets.Count; j++)
                {
                    SnapSocket otherSocket = junc.sockets[j];
                    // Null or invalid sockets in a junction are not followed.
                    if (otherSocket != socket && otherSocket != null && otherSocket.IsValid())
                    {
                        otherSocket.snapShape.GetAllConnected(list);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Rejects null, shapes already connected (including this one) and any pairing of stairs with
    /// non-stairs: both shapes or neither must have Stairs.
    /// </summary>
    public bool CanSnap(SnapShape shape)
    {
        if (shape == null || IsConnected(shape))
        {
            return false;
        }
        if ((GetStairs() != null) != (shape.GetStairs() != null))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Zeroes temporaryCurveExtension on every socket, so the amount UpdateSnap later subtracts
    /// from the curve counts only extension added after this call.
    /// </summary>
    public void StartMove()
    {
        int regionIndex = -1, sideSockIndex = -1;
        SnapSocket socket;
        while ((socket = ForEachSocket(ref regionIndex,
                                           ref sideSockIndex)) != null)
        {
            socket.temporaryCurveExtension = 0f;
        }
    }

    /// <summary>
    /// Every socket or side of this shape is tried against every socket or side of shape, and plain
    /// regions never take part. The lowest-scoring pair wins. Any side in that pair is then
    /// resolved to a concrete socket, and the two sockets are snapped.
    /// </summary>
    public bool Snap(SnapShape shape, bool allowJump = true, Vector3 constrainDir = new Vector3(),
                     bool isInteractive = true)
    {
        if (!CanSnap(shape))
        {
            return false;
        }
        // When this shape is stairs, other sockets already in a junction are off limits, both in
        // the search and in the final check.
        Stairs stairsOfMoved = GetStairs(); // May be null

        // After we've tested this and shape for overlapping, we then need to
        // decide where they should snap *to* each other - we do this by
        // finding the closest pair of sockets between the proposed transform
        // region and the given shape
        SnapRegion myRegion;
        SnapRegion otherRegion;
        SnapRegion bestRegion = null;
        SnapRegion bestOtherRegion = null;

        int i, j;
        SnapSocket mySocket, otherSocket;
        SnapSide mySide, otherSide;
        Vector3 myCentre, otherCentre;
        Vector3 myNormal;
        Vector3 toOther;
        Vector3 myDims = GetUnsnappedDimensions();
        Vector3 otherDims = shape.GetUnsnappedDimensions();
        float bestToDist = float.MaxValue;
        // Find the nearest pair of regions that could touch
        for (i = 0; i < regions.Count; i++)
        {
            myRegion = regions[i];
            mySocket = myRegion as SnapSocket;
            mySide = myRegion as SnapSide;
            if (mySocket != null || mySide != null)
            {
                myCentre = myRegion.centre;
                myNormal = myRegion.normal;
                for (j = 0; j < shape.regions.Count; j++)
                {
                    otherRegion = shape.regions[j];
                    otherSocket = otherRegion as SnapSocket;
                    otherSide = otherRegion as SnapSide;
                    mySocket = myRegion as SnapSocket;
                    mySide = myRegion as SnapSide;
                    if (otherSocket != null || otherSide != null)
                    {
                        // Never touch to another that's already connected to other in a different way
                        if (stairsOfMoved != null && otherSocket != null
                            && otherSocket.IsConnected())
                        {
                            continue;
                        }
                        // Sides should only snap to each other if they are anti-parallel
                        if ((mySide != null || otherSide != null)
                            && Vector3.Dot(myNormal, otherRegion.normal) >= -0.001f)
                        {
                            continue;
                        }
                        // Each socket must be inside the other, to within the width of the other one
                        otherCentre = otherRegion.centre;
                        // Rejects pairs where my centre lies behind the other region by more than
                        // the other shape's depth along that region's normal. For example, other
                        // dimensions (2, 1, 0.6) with uncurved local normal (0, 0, 1) give a
                        // threshold of 0.6, so a centre 0.8 behind is skipped and one 0.5 behind
                        // is kept. The next test applies the same rule the other way round.
                        if (Vector3.Dot(myCentre - otherCentre, otherRegion.normal)
                                < -Mathf.Abs(Vector3.Dot(otherDims, otherRegion.GetUncurvedLocalNormal())))
                        {
                            continue;
                        }
                        if (Vector3.Dot(otherCentre - myCentre, myNormal)
                                < -Mathf.Abs(Vector3.Dot(myDims, myRegion.GetUncurvedLocalNormal())))
                        {
                            continue;
                        }

                        toOther = otherCentre - myCentre;
                        // Use distance of closer socket center or nearest socket end point to other region
                        float toDist = toOther.sqrMagnitude;

                        if (mySide != null && otherSocket != null)
                        {
                            // After the swap, mySocket and otherSide hold whichever of the pair is
                            // the socket and which is the side. myNormal, myCentre and otherRegion
                            // still describe the original regions.
                            Utils.Swap(ref mySocket, ref otherSocket);
                            Utils.Swap(ref mySide, ref otherSide);
                        }
                        if (mySocket != null && otherSide != null)
                        {
                            Vector3 iPt;
                            // A side with options bit 8 is excluded from socket-to-side pairing.
                            // Otherwise, rays along myNormal from the socket's start and end must
                            // both hit the side's line. The score becomes the largest squared
                            // distance from either hit point, or from myCentre, to otherRegion's
                            // segment, so the worst-placed of the three points decides.
                            if (Utils.HasBit(otherSide.options, 8)
                                || !Utils.IsectRaysXZ(out iPt, mySocket.startPt, myNormal,
                                                      otherSide.startPt, otherSide.direction, 0.001f))
                            {
                                continue;
                            }
                            toDist = Utils.DistPtToLineSegmentXZSq(iPt, otherRegion.startPt,
                                                                   otherRegion.endPt, otherRegion.direction);
                            if (!Utils.IsectRaysXZ(out iPt, mySocket.endPt, myNormal,
                                                   otherSide.startPt, otherSide.direction, 0.001f))
                            {
                                continue;
                            }
                            float toDistB = Utils.DistPtToLineSegmentXZSq(iPt, otherRegion.startPt,
                                                                          otherRegion.endPt, otherRegion.direction);
                            if (toDistB > toDist)
                            {
                                toDist = toDistB;
                            }
                            toDistB = Utils.DistPtToLineSegmentXZSq(myCentre, otherRegion.startPt,
                                                                    otherRegion.endPt, otherRegion.direction);
                            if (toDistB > toDist)
                            {
                                toDist = toDistB;
                            }
                        }

                        // Only a strictly smaller score wins, so on a tie the earliest pair found
                        // is kept.
                        if (toDist < bestToDist)
                        {
                            bestToDist = toDist;
                            bestRegion = myRegion;
                            bestOtherRegion = otherRegion;
                        }
                    }
                }
            }
        }

        // Snap bestRegion to bestOtherRegion
        if (bestRegion == null || bestOtherRegion == null)
        {
            return false;
        }
        // The winning regions are cast again because the loop variables hold the last pair tried,
        // possibly swapped.
        mySocket = bestRegion as SnapSocket;
        mySide = bestRegion as SnapSide;
        otherSocket = bestOtherRegion as SnapSocket;
        otherSide = bestOtherRegion as SnapSide;

        if (CameraController.self.visualizeSnapping)
        {
            // Debug text only, with no effect on the snap.
            CameraController.self.debugText.text = "Snap " + Time.frameCount + " " + bestRegion + " " + bestRegion.normal
                                                    + " to " + bestOtherRegion + " " + bestOtherRegion.normal;
        }

        if (mySide != null)
        {
            // A side is resolved to one of its sockets suited to the chosen region. If none is
            // found, the snap fails below.
            mySocket = mySide.FindSocketToSnapTo(bestOtherRegion, true);
            if (CameraController.self.visualizeSnapping)
            {
                CameraController.self.debugText.text += ", onSideA " + mySocket;
            }
        }
        if (otherSide != null)
        {
            otherSocket = otherSide.FindSocketToSnapTo(bestRegion, true);
            if (CameraController.self.visualizeSnapping)
            {
                CameraController.self.debugText.text += ", onSideB " + otherSocket;
            }
        }
        if (mySocket == null || otherSocket == null)
        {
            return false;
        }

        // This is checked again because a socket chosen through FindSocketToSnapTo was not covered
        // by the search loop's own connection check.
        if (stairsOfMoved != null && otherSocket.IsConnected())
        {
            return false;
        }

        // A non-zero constrainDir only switches on constrained snapping, and its direction is not
        // passed on. On failure, otherSocket.RemoveJunctionIfNecessary is called to clean up after
        // the attempt.
        if (!mySocket.Snap(otherSocket, allowJump, constrainDir != new Vector3(), isInteractive))
        {
            otherSocket.RemoveJunctionIfNecessary();
            return false;
        }

        return true;
    }

    public void Unsnap()
    {
        int regionIndex = -1, sideSockIndex = -1;
        SnapSocket socket;
        while ((socket = ForEachSocket(ref regionIndex,
                                           ref sideSockIndex)) != null)
        {
            socket.Unsnap(true);
        }
    }

    /// <summary>
    /// Queues this shape at most once, whatever the number of calls before the next
    /// UpdateAllStraySockets.
    /// </summary>
    public void RequestStraySocketUpdate()
    {
        if (!needStraySocketUpdate.Contains(this))
        {
            needStraySocketUpdate.Add(this);
        }
    }

    /// <summary>
    /// Only sockets inside SnapSide regions are pruned, and a region that is itself a socket is
    /// never removed here.
    /// </summary>
    public void DeleteStraySockets()
    {
        for (int i = 0; i < regions.Count; i++)
        {
            SnapSide side = regions[i] as SnapSide;
            // Traverse socket list backwards because "we remove as we go".
            if (side != null)
            {
                for (int j = side.sockets.Count - 1; j >= 0; j--)
                {
                    SnapSocket socket = side.sockets[j];
                    // Remove sockets that are inactive or don't have a junction
                    if (socket == null || socket.junction == null)
                    {
                        side.sockets.RemoveAt(j);
                    }
                }
            }
        }
    }

    public static void UpdateAllStraySockets()
    {
        // The queue is cleared after the loop even if a shape throws. The exception is logged and
        // the remaining shapes in that pass are skipped.
        try
        {
            for (int i = 0; i < needStraySocketUpdate.Count; i++)
            {
                needStraySocketUpdate[i].DeleteStraySockets();
            }
        }
        catch (Exception e)
        {
            Utils.LogError("SnapShape.UpdateAllStraySockets: " + e);
        }
        needStraySocketUpdate.Clear();
    }

    /// <summary>
    /// Rechecks each joined socket against the shapes it is joined to, using this shape's outline
    /// computed once up front. A socket whose junction partners no longer intersect within
    /// unsnapTolerance, against either their current outline or their saved origOutline, is
    /// unsnapped.
    /// </summary>
    public void UpdateSnap(bool repairUnsnappedObjects = false)
    {
        SnapSocket socket;
        Vector2[] outline = GetOutline2D(false);
        int regionIndex = -1, sideSockIndex = -1;
        bool allUnSnapped = false;
        int j;
        while ((socket = ForEachSocket(ref regionIndex,
                                       ref sideSockIndex)) != null)
        {
            // See if there are other sockets connected to this one
            if (socket.IsConnected())
            {
                SnapJunction junc = socket.junction;
                // otherTouching starts true and is cleared by the first valid partner that still
                // intersects. It stays true, and the socket is unsnapped, only when no partner
                // intersects.
                bool otherTouching = true;
                for (j = 0; j < junc.sockets.Count; j++)
                {
                    SnapShape otherShape = junc.sockets[j].snapShape;
                    if (otherShape != this && junc.sockets[j].IsValid())
                    {
                        Vector2[] shape2 = otherShape.GetOutline2D(false);
                        bool isTouching = Utils.PolygonsIntersect
                                                (outline, shape2, unsnapTolerance);
                        if (!isTouching && otherShape.origOutline != null)
                        {
                            isTouching = Utils.PolygonsIntersect(outline,
                                                    otherShape.origOutline, unsnapTolerance);
                        }
                        if (isTouching)
                        {
                            otherTouching = false;
                            break;
                        }
                    }
                }
                if (otherTouching)
                {
                    List<GameObject> others = null;
                    // With repairUnsnappedObjects set and an UndoAction open, partner objects are
                    // gathered before socket.Unsnap, so the list reflects the junction as it stood
                    // while joined.
                    if (repairUnsnappedObjects && UndoAction.isOpen)
                    {
                        others = new List<GameObject>();
                        for (j = 0; j < junc.sockets.Count; j++)
                        {
                            SnapShape otherShape = junc.sockets[j].snapShape;
                            if (otherShape != this
                                && junc.sockets[j].IsValid())
                            {
                                others.Add(otherShape.gameObject);
                            }
                        }
                    }
                    socket.Unsnap(true);
                    // Check that we're not disconnecting any connected objects
                    if (others != null)
                    {
                        // Each partner is rolled back through UndoOneObject with
                        // ApexFormat.allowLoadingConnectivity off. The flag is switched back on
                        // after the try block whether or not an undo throws, and such exceptions
                        // are ignored.
                        ApexFormat.allowLoadingConnectivity = false;
                        try
                        {
                            for (j = 0; j < others.Count; j++)
                            {
                                UndoAction.UndoOneObject(others[j],
                                    WhatToUndo.AllOtherThanCreation);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        ApexFormat.allowLoadingConnectivity = true;
                        
                        // Only in this repair path is the curve pulled back by the extension
                        // recorded since StartMove. The record is then zeroed so it is not
                        // subtracted twice.
                        if (socket.temporaryCurveExtension != 0f)
                        {
                            socket.ExtendCurve(-socket.temporaryCurveExtension);
                            socket.temporaryCurveExtension = 0f;
                        }
                    }
                }
                else
                {
                    // A socket that still touches a partner sets allUnSnapped, which sends the
                    // object back to snapPos at the end.
                    allUnSnapped = true;
                }
            }
        }
        // Queues this shape so that UpdateAllStraySockets later prunes side sockets whose junction
        // is now null.
        RequestStraySocketUpdate();

        if (allUnSnapped)
        {
            // Horizontal position only: the current y is kept.
            objTransform.position = snapPos.SetY(objTransform.position.y);
        }
    }

    /// <summary>
    /// Walks the storey's linked object list and appends each other shape whose outline intersects
    /// this one within snapTolerance. A shape is appended only if CanSnap allows it, it is not
    /// already joined through a joiner and it is not already in the list. AutoSnapAllObjects passes
    /// startFromThisShape so the walk starts at the object after this one.
    /// </summary>
    public void GetCollisions(List<ObjectInfo> objectCollisions,
                              bool startFromThisShape = false)
    {
        Vector2[] outline = GetOutline2D(false);
        ObjectInfo oInfo = GetObjectInfo();
        ObjectInfo iterator = GetStorey().firstObject;
        if (startFromThisShape && oInfo != null)
        {
            iterator = oInfo.nextInStorey;
        }

        while (iterator != null)
        {
            SnapShape otherShape = iterator.snapShape;
            if (otherShape != null && otherShape != this
                && CanSnap(otherShape)
                && !IsConnectedViaJoiner(otherShape)
                && !objectCollisions.Contains(iterator))
            {
                Vector2[] shape2 = otherShape.GetOutline2D(false);
                if (Utils.PolygonsIntersect(outline, shape2, snapTolerance))
                {
                    objectCollisions.Add(iterator);
                }
            }
            iterator = iterator.nextInStorey;
        }
    }

    public bool SnapToGivenObjects(List<ObjectInfo> objectCollisions,
                                   bool allowJump = true, bool isInteractive = true)
    {
        // When this shape is stairs and at least one collision is a joiner, every non-joiner is
        // removed from the caller's list. The j-- keeps the index on the element that slid into
        // the removed slot.
        if (GetStairs() != null)
        {
            // We are being snapped to a joiner: we can only snap to other joiners
            for (int i = 0; i < objectCollisions.Count; i++)
            {
                Stairs stairs = objectCollisions[i].GetStairs();
                if (stairs != null && stairs.IsJoiner())
                {
                    // Delete everything that isn't a joiner
                    for (int j = 0; j < objectCollisions.Count; j++)
                    {
                        stairs = objectCollisions[j].GetStairs();
                        if (stairs == null || !stairs.IsJoiner())
                        {
                            objectCollisions.RemoveAt(j);
                            j--;
                        }
                    }
                    break;
                }
            }
        }

        ObjectInfo oInfo = GetObjectInfo();
        bool retVal = false;
        for (int h = 0; h < objectCollisions.Count; h++)
        {
            SnapShape otherShape = objectCollisions[h].snapShape;
            // Interactive snaps save the other shape's outline first, so UpdateSnap can still test
            // against the outline from before this snap. An outline already saved is kept.
            if (isInteractive)
            {
                otherShape.RememberOrigOutline();
            }
            // Every collision is attempted even after one succeeds, and the result is true if any
            // attempt succeeded.
            if (oInfo.SnapToObject(otherShape.GetObjectInfo(),
                                   allowJump, isInteractive))
            {
                retVal = true;
            }
        }
        return retVal;
    }

    public bool SnapToOtherObjects(List<ObjectInfo> objectCollisions = null,
                                   bool allowJump = true, bool isInteractive = true,
                                   bool startFromThisShape = false)
    {
        if (objectCollisions == null)
        {
            objectCollisions = new List<ObjectInfo>();
        }

        // Collisions are appended to whatever the list already holds, and a caller's list is
        // changed in place, including by the joiner filtering in SnapToGivenObjects.
        GetCollisions(objectCollisions, startFromThisShape);

        bool retVal = false;
        if (objectCollisions.Count > 0)
        {
            // currentStorey is switched to this shape's storey for the snap. An exception is
            // logged rather than rethrown, so the restore afterwards always runs.
            Storey oldStorey = CameraController.self.currentStorey;
            CameraController.self.currentStorey = GetStorey();
            try
            {
                retVal = SnapToGivenObjects(objectCollisions, allowJump, isInteractive);
            }
            catch (System.Exception ex)
            {
                Utils.LogError("SnapToOtherObjects: " + ex);
            }
            CameraController.self.currentStorey = oldStorey;
        }
        return retVal;
    }

    public static void AutoSnapAllObjects()
    {
        CameraController cController = CameraController.self;
        ObjectInfo objectInfo = null;
        // The first pass initialises every object and applies stairs geometry, so that all regions
        // and outlines exist before any snapping.
        while ((objectInfo = cController.ForEachObject(objectInfo)) != null)
        {
            objectInfo.Init();
            Stairs stairs = objectInfo.GetStairs();
            if (stairs != null)
            {
                stairs.ApplyGeometryUpdate();
            }
        }
        // This loop can start again from null because the first loop ends only when ForEachObject
        // has returned null.
        while ((objectInfo = cController.ForEachObject(objectInfo)) != null)
        {
            SnapShape shape = objectInfo.snapShape;
            if (shape != null)
            {
                // Runs non-interactive and without jumps, and each object searches only objects
                // after it in its storey.
                shape.SnapToOtherObjects(null, false, false,
                                         true);
            }
        }
    }

    /// <summary>
    /// Appends a point, its exposed flag and its entry and exit directions to four parallel lists
    /// that stay the same length. A point within 0.001 of the first point is dropped when asked to
    /// avoid closing repeats. A point within 0.001 of the last point overwrites that entry, so the
    /// later edge's flags and directions win.
    /// </summary>
    void AddOutlinePt(Vector3 pt, bool exposed, Vector3 entryDir, Vector3 exitDir,
                      bool avoidRepeatingFirstPt, List<Vector3> pts,
                      List<bool> _exposedSides,
                      List<Vector3> _entryDirs, List<Vector3> _exitDirs)
    {
        if (avoidRepeatingFirstPt && pts.Count > 0
                    && Utils.AlmostEqual(pt, pts[0], 0.001f))
        {
            return;
        }
        int last = pts.Count - 1;
        if (pts.Count > 0 && Utils.AlmostEqual(pt, pts[last], 0.001f))
        {
            pts[last] = pt;
            _exposedSides[last] = exposed;
            _entryDirs[last] = entryDir;
            _exitDirs[last] = exitDir;
        }
        else
        {
            pts.Add(pt);
            _exposedSides.Add(exposed);
            _entryDirs.Add(entryDir);
            _exitDirs.Add(exitDir);
        }
    }

    void AddOutlineEdgeEnd(Vector3 pt, bool exposed, Vector3 entryDir,
                           Vector3 exitDir,
                           List<Vector3> pts, List<bool> _exposedSides,
                           List<Vector3> _entryDirs, List<Vector3> _exitDirs)
    {
    }

    public Vector3[] GetOutline(out bool[] exposedSides,
                                out Vector3[] prevDirs, out Vector3[] nextDirs)
    {
        // Builds the world-space outline vertex by vertex from the regions, recording for each
        // vertex whether its edge is exposed and which directions lead in and out. Sockets use
        // their snapped newStartPt and newEndPt.
        List<Vector3> pts = new List<Vector3>();
        List<bool> _exposedSides = new List<bool>();
        List<Vector3> _entryDirs = new List<Vector3>();
        List<Vector3> _exitDirs = new List<Vector3>();

        for (int i = 0; i < regions.Count; i++)
        {
            SnapSocket s;
            SnapRegion r = regions[i];
            // A region with options bit 16 adds only its start point. That point is unexposed,
            // with the region's normal as entry direction and the reversed normal as exit
            // direction.
            if (Utils.HasBit(r.options, 16))
            {
                Vector3 dir = r.endPt - r.startPt; dir.Normalize();
                AddOutlinePt(r.startPt, false, r.normal, -r.normal, false,
                                pts, _exposedSides, _entryDirs, _exitDirs);
            }
            else if ((s = r as SnapSocket) != null)
            {
                Vector3 dir = s.newEndPt - s.newStartPt; dir.Normalize();

                // A socket joined at equal height starts with an unexposed vertex whose directions
                // come from the neighbouring sockets in its junction. Otherwise the start vertex
                // is exposed and both of its directions follow the edge.
                if (s.IsConnected() && s.AllSameHeight())
                {
                    // Non-exposed edge - ends half way around corner
                    SnapSocket nextSock = s.junction.GetNextSocket(s);
                    SnapSocket prevSock = s.junction.GetPrevSocket(s);
                    AddOutlinePt(s.newStartPt, false, -nextSock.normal, prevSock.normal, false,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
                }
                else
                {
                    AddOutlinePt(s.newStartPt, true, dir, dir, false,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
                }
                // Where more than two sockets meet, the junction centre is inserted as an extra
                // unexposed vertex that reuses the directions just recorded.
                if (s.junction != null && s.junction.sockets.Count > 2)
                {
                    AddOutlinePt(s.junction.centre, false, _entryDirs[_entryDirs.Count - 1],
                                 _exitDirs[_exitDirs.Count - 1], false,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
                }
                // The last region's end is dropped if it lands on the first point, which closes
                // the loop without a duplicate.
                AddOutlinePt(s.newEndPt, true, -s.normal, -s.normal, i >= regions.Count-1,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
            }
            else
            {
                Vector3 dir = r.endPt - r.startPt; dir.Normalize();
                AddOutlinePt(r.startPt, true, dir, dir, false,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
                AddOutlinePt(r.endPt, true, dir, dir, i >= regions.Count-1,
                                 pts, _exposedSides, _entryDirs, _exitDirs);
            }
        }

        exposedSides = _exposedSides.ToArray();
        nextDirs = new Vector3[_entryDirs.Count];
        prevDirs = new Vector3[_exitDirs.Count];
        // Shifts the directions to neighbours: nextDirs[i] is the entry direction of vertex i+1
        // and prevDirs[i] the exit direction of vertex i-1, wrapping at both ends. With 4
        // vertices, prevDirs[0] takes exit direction 3 and nextDirs[3] takes entry direction 0.
        for (int i = 0; i < prevDirs.Length; i++)
        {
            int next = Utils.IncMod(i, prevDirs.Length);
            int prev = Utils.DecMod(i, prevDirs.Length);
            nextDirs[i] = _entryDirs[next];
            prevDirs[i] = _exitDirs[prev];
        }

        // FixDegeneraciesXZ edits pts and returns the original indices it kept. If any vertex was
        // removed, prevDirs is remapped by kept index, and nextDirs takes the slot before the next
        // kept index, which holds that vertex's entry direction. For example, with kept {0, 2, 3}
        // of 4, the new nextDirs[0] is old nextDirs[1], the entry direction of vertex 2.
        int[] keptVertIndices = Utils.FixDegeneraciesXZ(ref pts, 0.001f);
        int keptLength = keptVertIndices.Length;
        if (nextDirs.Length != keptLength)
        {
            Vector3[] newNextDirs = new Vector3[keptLength];
            Vector3[] newPrevDirs = new Vector3[keptLength];

            int oldLength = nextDirs.Length;
            for (int i = 0; i < keptLength; i++)
            {
                newPrevDirs[i] = prevDirs[keptVertIndices[i]];
                newNextDirs[i] = nextDirs[Utils.DecMod(keptVertIndices[Utils.IncMod(i, keptLength)], oldLength)];
            }
            nextDirs = newNextDirs;
            prevDirs = newPrevDirs;
        }

        return pts.ToArray();
    }

    public Vector3[] GetLocalOutline(out bool[] exposedSides,
                                     out Vector3[] prevDirs, out Vector3[] nextDirs)
    {
        // Points go through InverseTransformPoint and directions through InverseTransformVector,
        // so directions are not translated. A single loop sized by pts converts all three arrays.
        Vector3[] pts = GetOutline(out exposedSides, out prevDirs, out nextDirs);
        for (int i = 0; i < pts.Length; i++)
        {
            pts[i] = geomTransform.InverseTransformPoint(pts[i]);
            prevDirs[i] = geomTransform.InverseTransformVector(prevDirs[i]);
            nextDirs[i] = geomTransform.InverseTransformVector(nextDirs[i]);
        }
        return pts;
    }

    public Vector2[] GetOutline2D(bool wantSnappedOutline = false, bool useLocalSpace = false)
    {
        List<Vector3> pts = new List<Vector3>();
        
        // Each region appends its own points. wantSnappedOutline asks the regions for their
        // snapped rather than unsnapped outline, and ShowOutlines draws both.
        for (int i = 0; i < regions.Count; i++)
        {
            regions[i].GetOutline(pts, wantSnappedOutline);
        }

        // Remove duplicates
        if (pts.Count >= 2 && Utils.AlmostEqual(pts[0], pts[pts.Count - 1], 0.001f))
        {
            // Only a closing point that repeats the first point is removed, and repeats elsewhere
            // are left in.
            pts.RemoveAt(pts.Count - 1);
        }

        Vector2[] outline = new Vector2[pts.Count];
        for (int i = 0; i < outline.Length; i++)
        {
            // Points are projected by Utils.To2D. The local-space option lifts each 2D point back
            // to 3D at y = 0 before converting it, then projects it again.
            outline[i] = Utils.To2D(pts[i]);
        }
        if (useLocalSpace)
        {
            for (int i = 0; i < outline.Length; i++)
            {
                outline[i] = Utils.To2D(geomTransform.InverseTransformPoint(Utils.To3D(outline[i], 0f)));
            }
        }
        return outline;
    }

    /// <summary>
    /// Clears the saved outline on this shape and on every valid shape joined directly through its
    /// sockets, so the next RememberOrigOutline captures a fresh one. Shapes further along a chain
    /// keep theirs.
    /// </summary>
    public void DiscardOrigOutlines()
    {
        origOutline = null;
        SnapSocket socket;
        int regionIndex = -1, sideSockIndex = -1;
        while ((socket = ForEachSocket(ref regionIndex,
                                           ref sideSockIndex)) != null)
        {
            if (socket.IsConnected())
            {
                SnapJunction junc = socket.junction;
                for (int j = 0; j < junc.sockets.Count; j++)
                {
                    SnapShape otherShape = junc.sockets[j].snapShape;
                    if (otherShape != this && junc.sockets[j].IsValid())
                    {
                        otherShape.origOutline = null;
                    }
                }
            }
        }
    }
        
    public void RememberOrigOutline()
    {
        // Only the first capture is kept, and later calls leave the older outline until
        // DiscardOrigOutlines clears it.
        if (origOutline == null)
        {
            origOutline = GetOutline2D(false);
        }
    }

    public static void ShowOutlines()
    {
        CameraController camCont = CameraController.self;
        // Debug drawing only, gated by showSnapShapes: the unsnapped outline is drawn in yellow
        // and the snapped one in green.
        if (!camCont.showSnapShapes)
        {
            return;
        }
        ObjectInfo iterator = null;
        while ((iterator = camCont.ForEachObject(iterator)) != null)
        {
            SnapShape shape = iterator.snapShape;
            if (shape != null)
            {
                Vector2[] outline2D = shape.GetOutline2D(false);
                Utils.DebugDrawPoly(outline2D, Color.yellow);
                outline2D = shape.GetOutline2D(true);
                Utils.DebugDrawPoly(outline2D, Color.green);
            }
        }
    }

    public void LogSnapShape(string title = "")
    {
        ObjectInfo objInf = GetObjectInfo();
        // Logs position, yaw and dimensions, then each socket region with its junction size and
        // centre, snapped and original endpoints and normal. Each SnapSide is logged with its
        // sockets indented beneath it.
        Utils.Log(title + " " + name + " "
                  + objInf.transform.position.ToString("f4")
                  + ", rot "
                  + objInf.transform.eulerAngles.y.ToString("f1")
                  + ", dims " + objInf.dimensions.ToString("f4"));
        for (int j = 0; j < regions.Count; j++)
        {
            SnapSocket s = regions[j] as SnapSocket;
            SnapSide side = regions[j] as SnapSide;
            if (s != null)
            {
                string str = " ";
                if (s.junction != null)
                {
                    str = str + " Junction x" + s.junction.sockets.Count
                              + " " + s.junction.centre + ",";
                }
                str = str + " Socket " + j + ": "
                          + s.newStartPt.ToString("f4") + " to "
                          + s.newEndPt.ToString("f4")
                          + ", orig "
                          + s.startPt.ToString("f4") + " to "
                          + s.endPt.ToString("f4")
                          + ", norm "
                          + s.normal.ToString("f4");
                Utils.Log(str);
            }
            else if (side != null)
            {
                string str = " ";
                str = str + " Side " + j + ": "
                          + side.startPt.ToString("f4") + " to "
                          + side.endPt.ToString("f4")
                          + ", norm "
                          + side.normal.ToString("f4");
                Utils.Log(str);
                for (int k = 0; k < side.sockets.Count; k++)
                {
                    str = "  ";
                    s = side.sockets[k];
                    if (s != null)
                    {
                        if (s.junction != null)
                        {
                            str = str + " Junction x" + s.junction.sockets.Count
                                      + " " + s.junction.centre + ",";
                        }
                        str = str + " Socket " + k + ": "
                                  + s.newStartPt.ToString("f4") + " to "
                                  + s.newEndPt.ToString("f4")
                                  + ", orig "
                                  + s.startPt.ToString("f4") + " to "
                                  + s.endPt.ToString("f4")
                                  + ", norm "
                                  + s.normal.ToString("f4");
                        Utils.Log(str);
                    }
                }
            }
        }
    }

    public static void LogSnaps(string title = "")
    {
        // Logs every object that has a snap shape, in ForEachObject order.
        Utils.Log("LogSnaps: " + title);
        ObjectInfo iterator = null;
        while ((iterator = CameraController.self.ForEachObject(iterator)) != null)
        {
            SnapShape shape = iterator.snapShape;
            if (shape != null)
            {
                shape.LogSnapShape();
            }
        }
    }
}
