/*
 * Models one side of a snap shape as a region that keeps an ordered list of sockets along it.
 * Update and the IsConnected checks run through that list and skip null entries.
 * FindSocketToSnapTo projects another region onto this side. It then either returns the first
 * socket of a junction that overlaps the projection, or inserts a new full-side socket at the
 * position where the scan stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SnapSide : SnapRegion {
    public List<SnapSocket> sockets;

    public SnapSide (Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide) : base (_startPt, _endPt, _snapShape, _whichSide, 0) {
        sockets = new List<SnapSocket> ();
        Init (_startPt, _endPt, _snapShape, _whichSide);
    }

    public void Init (Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide) {
        Init (_startPt, _endPt, _snapShape, _whichSide, 0);
    }

    /// <summary>
    /// Sockets are moved only when the base region accepts the new points.
    /// </summary>
    public override bool Update (Vector3 _startPt, Vector3 _endPt) {
        if (!base.Update (_startPt, _endPt))
            return false;

        for (int i = 0; i < sockets.Count; i++) {
            if (sockets [i] != null)
                sockets [i].Update (_startPt, _endPt);
        }
        return true;
    }

    public override bool IsConnected () {
        for (int i = 0; i < sockets.Count; i++) {
            if (sockets [i] == null)
                continue;
            if (sockets [i].IsConnected ())
                return true;
        }

        return false;
    }

    public override bool IsConnected (SnapShape shape) {
        for (int i = 0; i < sockets.Count; i++) {
            if (sockets [i] == null)
                continue;
            if (sockets [i].IsConnected (shape))
                return true;
        }

        return false;
    }

    public SnapSocket NewSideSocket () {
        // The new socket spans the whole side and gets this side as its owner. It is not added to
        // sockets here.
        return new SnapSocket (localStartPt, localEndPt, snapShape, whichSide, options, this);
    }

    public SnapSocket FindSocketToSnapTo (SnapRegion region, bool createIfNotFound) {
        Vector3 start, end;
        Vector3 dir = direction;
        // The other region's end, followed along its normal, lands at our start, and its start
        // lands at our end. A failed intersection means no socket.
        bool worked = Utils.IsectRaysXZ (out start, region.endPt, region.normal, startPt, dir, 0.001f);
        if (!worked)
            return null;
        worked = Utils.IsectRaysXZ (out end, region.startPt, region.normal, startPt, dir, 0.001f);
        if (!worked)
            return null;
        float startDist = Vector3.Dot (start - startPt, dir);
        float endDist = Vector3.Dot (end - startPt, dir);
        int i;
        for (i = 0; i < sockets.Count; i++) {
            SnapSocket socket = sockets [i];
            if (socket == null)
                continue;
            SnapJunction junction = socket.junction;
            if (junction == null)
                continue;
            float minP = float.MaxValue;
            float maxP = float.MinValue;
            // Index 0 is not used for the extent. With one socket the range stays empty, so the
            // overlap test fails and the scan breaks here.
            for (int k = 1; k < junction.sockets.Count; k++) {
                SnapSocket s = junction.sockets [k];
                float dist = Vector3.Dot (s.newStartPt - startPt, dir);
                if (dist < minP)
                    minP = dist;
                if (dist > maxP)
                    maxP = dist;
                dist = Vector3.Dot (s.newEndPt - startPt, dir);
                if (dist < minP)
                    minP = dist;
                if (dist > maxP)
                    maxP = dist;
            }
            // With startDist 1 and endDist 2, an extent of 1.5–3 overlaps and returns. An extent
            // of 2.5–4 breaks instead, and the new socket is inserted at index i.
            if (startDist < maxP && endDist > minP)
                return junction.sockets [0]; // this socket overlaps ours
            if (endDist <= minP) // our socket is clear of this socket and all earlier sockets, so we should go here
                break;
        }
        if (createIfNotFound) {
            SnapSocket s = NewSideSocket ();
            sockets.Insert (i, s);
            return s;
        }
        return null;
    }
}
