/*
 * Maps points, vectors and meshes between parametric space (x as distance along the wall, z across
 * its thickness, y as height), wall-local space and storey space, bending parametric coordinates
 * around arcCentre when the wall is curved. Several queries walk the wall's circular list of
 * WallSides, through ForEachWallSide, to build bounding boxes, usable end distances, outlines and
 * highlights. Height setters share SetHeight, which records undo, updates storey ceiling state and
 * flags interior rooms. SetThickness gets an anchor from GetBestAnchorSide, shifts alignment
 * offsets and remembered lock lengths, then spreads joint moves through
 * JointNode.SpreadToFixLocks, with an older joint-pushing path as fallback when that spread
 * reports failure.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

#pragma warning disable 0660,0661		//we don't need these

public partial class Wall : BaseObject, Walkthrough2D.Sketch.Directable {

	public Vector3 StoreySpaceToParametricUnitVec (Vector3 start, Vector3 vec) {
		// Both the point and the vector go into wall space first, so the vector's direction is
		// judged at the start point's position along a curved wall.
		return WallSpaceToParametricUnitVec (StoreyToWallSpace (start), StoreyToWallSpaceVec (vec));
	}

	public Vector3 ParametricToWallSpace (Vector3 paramPt) {
        // For a straight wall, parametric space and wall space are the same, so only curved walls
        // need the arc mapping below.
        if (!IsCurved()) {
			return paramPt;
		}

		// The centre is taken into wall space with y dropped, so its horizontal distance from the
		// wall origin is the arc radius on which parametric z = 0 lies.
		Vector3 c = InverseTransformPoint(arcCentre);
		c.y = 0;
		float wallCurveRadius = c.magnitude;
		// w is the angle in radians that covers arc length x, e.g. x = 2 on a radius of 4 gives
		// 0.5 rad.
		float w = paramPt.x / wallCurveRadius;

		float v;
		// On a clockwise curve z grows the radius; on an anticlockwise one z shrinks it and the
		// sweep angle is reversed, e.g. radius 4 and z = 0.2 give v = 4.2 or 3.8.
		if (IsCurvedClockwise()) {
			v = wallCurveRadius + paramPt.z;
		} else {
			v = wallCurveRadius - paramPt.z;
			w = -w;
		}

		Quaternion r = Quaternion.identity;
		r.eulerAngles = new Vector3(0, Utils.RadToDeg(w), 0);
		// -c points from the centre to the wall origin; scaling it by v / radius moves it out to
		// radius v, the rotation sweeps it by w around y, and adding c puts it back relative to
		// the wall origin.
		Vector3 ptw = c + r * (-c * (v/ wallCurveRadius));
		// Height is not bent by the arc and passes straight through.
		ptw.y = paramPt.y;
		return ptw;
	}

	public Vector3 ParametricToWallSpaceUnitVec (Vector3 start, Vector3 vec) {
        if (!IsCurved()) {
			return vec;
		}

		// Two points 0.01 either side of start are mapped and subtracted, a central-difference
		// tangent; for a unit vec they are 0.02 apart, and Normalize restores unit length
		// afterwards.
		float eps = 0.01f;
		Vector3 st1 = start - vec * eps;
		Vector3 st2 = start + vec * eps;
		vec = ParametricToWallSpace(st2) - ParametricToWallSpace(st1);
		vec.Normalize();
		return vec;
	}

	//We work with meshes in parametric space, then convert back to storey space at the end to transform them for Unity.
	public Vector3 ParametricToStoreySpace (Vector3 pt) {
		return WallToStoreySpace (ParametricToWallSpace (pt));
	}

	/// <summary>
	/// Each normal is mapped before its vertex is overwritten, because the unit-vector mapping
	/// needs the vertex's parametric position.
	/// </summary>
	public void ParametricToStoreySpace (Mesh m) {
		if (m == null) {
			return;
		}
		Vector3[] verts = m.vertices;
		Vector3[] norms = m.normals;
		// A normals array shorter than the vertex array cannot be indexed per vertex, so normals
		// are skipped and null is assigned back.
		if (norms.Length < verts.Length) {
			norms = null;
		}

		for (int i = 0; i < m.vertexCount; i++) {
			if (norms != null) {
				norms [i] = ParametricToStoreySpaceUnitVec (verts [i], norms [i]);
			}
			verts [i] = ParametricToStoreySpace (verts [i]);
		}
		m.vertices = verts;
		m.normals = norms;
	}

	/// <summary>
	/// Same mapping done in place on the PolyMesh lists; a non-null mNorms is indexed by vertex and
	/// needs at least as many entries as mVerts.
	/// </summary>
	public void ParametricToStoreySpace (PolyMesh m) {
		if (m == null) {
			return;
		}

		for (int i = 0; i < m.mVerts.Count; i++) {
			if (m.mNorms != null) {
				m.mNorms[i] = ParametricToStoreySpaceUnitVec (m.mVerts[i], m.mNorms[i]);
			}
			m.mVerts[i] = ParametricToStoreySpace (m.mVerts[i]);
		}
	}

	public Vector3 ParametricToStoreySpaceUnitVec (Vector3 start, Vector3 vec) {
		return WallToStoreySpaceVec(ParametricToWallSpaceUnitVec (start, vec));
	}

	/// <summary>
	/// Only non-cap, non-discarded side end points stretch the box; if every side is skipped, min
	/// and max keep the values Utils.InitMinMax gave them.
	/// </summary>
	public void GetParametricBBox (out Vector3 min, out Vector3 max) {
		WallSide s = null;
        Utils.InitMinMax(out min, out max);
        while ((s = ForEachWallSide(s)) != null) {
			//ignore caps, mainly to not throw out ID rect ends from width calculation
			if (s.isCap || s.discard) {
				continue;
			}

			Vector3 v = StoreySpaceToParametric (s.start);
			Utils.StretchBBox(ref min, ref max, v);
			v = StoreySpaceToParametric (s.end);
			Utils.StretchBBox(ref min, ref max, v);
		}
	}

	/// <summary>
	/// Sides running forwards in parametric x feed a..b and those running backwards feed c..d;
	/// safeStart is the later start and safeEnd the earlier end, giving the x span both faces
	/// cover. E.g. a side from 0.1 to 5 and one from 4.8 to 0 give safeStart 0.1 and safeEnd 4.8.
	/// With no usable side at all, safeStart stays float.MaxValue and safeEnd float.MinValue.
	/// </summary>
	public void GetSafeEndDistances (out float safeStart, out float safeEnd) {
		WallSide s = null;
		float a = float.MaxValue;
		float b = float.MinValue;
		float c = float.MaxValue;
		float d = float.MinValue;

        while ((s = ForEachWallSide(s)) != null) {
			if (s.isCap || s.discard) {
				continue;
			}

			Vector3 start = StoreySpaceToParametric (s.start);
			Vector3 end = StoreySpaceToParametric (s.end);
			if (start.x < end.x) {
                Utils.StretchMinMax(ref a, ref b, start.x);
                Utils.StretchMinMax(ref a, ref b, end.x);
			} else {
                Utils.StretchMinMax(ref c, ref d, start.x);
                Utils.StretchMinMax(ref c, ref d, end.x);
			}
		}

		safeStart = Mathf.Max (a, c);
		safeEnd = Mathf.Min (b, d);
	}

	//assumes horizontal walls and vecs
	public void SpreadOpeningsEvenly() {
		float safeStart;
		float safeEnd;
		GetSafeEndDistances (out safeStart, out safeEnd);

		//Work out how the free space is distributed among all the gaps between openings.
		float totalFreeSpace = safeEnd - safeStart;
		for (int i = 0; i < openings.Count; i++) {
			totalFreeSpace -= openings [i].ArcWidth ();
		}

		// Gaps are one more than the openings, one before, between and after each; when the
		// openings are wider than the span, the gap clamps to 0 and they pack from safeStart,
		// reaching past safeEnd.
		float spacePerGap = totalFreeSpace / (openings.Count + 1);
		if (spacePerGap < 0) { 
			spacePerGap = 0; 
		}

		float dist = safeStart + spacePerGap;
		for (int i = 0; i < openings.Count; i++) {
			float w = openings [i].ArcWidth ();
			openings [i].startDist = dist;
			dist += w;
			openings [i].endDist = dist;
			dist += spacePerGap;
		}
	}

	public Vector3 TransformPoint(Vector3 pt) {
        // The input y is put back after the transform, so the wall's own vertical placement or
        // tilt never changes a point's height; InverseTransformPoint does the same.
        var result = transform.TransformPoint(pt);
        result.y = pt.y;

        return result;
	}

	public Vector3 TransformVector(Vector3 pt) {
        return transform.TransformVector(pt);
	}

	//-------------------------------------------

	public Vector3 InverseTransformPoint(Vector3 pt) {
        var result = transform.InverseTransformPoint(pt);
        result.y = pt.y;

        return result;
	}

	public Vector3 InverseTransformVector(Vector3 pt) {
        return transform.InverseTransformVector(pt);
	}

	public Vector3 WallToStoreySpace(Vector3 pt) {
		return Utils.LocalTransformPt (transform, pt);
	}

	public Vector3 StoreyToWallSpace(Vector3 pt) {
		return Utils.InverseLocalTransformPt (transform, pt);
	}

	public Vector3 WallToStoreySpaceVec(Vector3 vec) {
		return Utils.LocalTransformVec (transform, vec);
	}

	public Vector3 StoreyToWallSpaceVec(Vector3 vec) {
		return Utils.InverseLocalTransformVec (transform, vec);
	}

    /// <summary>
    /// With isWidth false the height is the distance; otherwise it is parametric x, the distance
    /// along the wall, which on a curve is arc length.
    /// </summary>
    public float GetDistanceFromLocalPt(Vector3 pt, bool isWidth = true) {
        if (!isWidth) {
            return pt.y;
        }

        Vector3 p = WallSpaceToParametric(pt);
        return p.x;
    }

	public float GetDistanceFromWorldPt(Vector3 pt, bool isWidth = true) {
		pt = StoreyToWallSpace (pt);
		return GetDistanceFromLocalPt (pt, isWidth);
    }

	//offset is 0 if pt is on wall (floating point accuracy, so 0.00001f might be closer in practice)
	public float GetDistanceFromWall(Vector3 pt, bool checkEnds = true) {
		// Distance across is measured outside the band 0..thickness, e.g. thickness 0.2 and z 0.5
		// give 0.3, z -0.1 gives 0.1, and anything in between gives 0.
		pt = StoreySpaceToParametric (pt);
		float zdist;
		if (pt.z < 0) {
			zdist = -pt.z;
		}
		else if (pt.z > thickness) {
			zdist = pt.z - thickness;
		}
		else {
			zdist = 0;
		}

		// Past the safe ends, the larger of the along and across distances is returned rather than
		// their Euclidean combination, e.g. xdist 0.4 and zdist 0.3 give 0.4.
		if (checkEnds) {
			float safeStart, safeEnd;
			GetSafeEndDistances (out safeStart, out safeEnd);

			float xdist;
			if (pt.x < safeStart) {
				xdist = safeStart - pt.x;
			} else if (pt.x > safeEnd) {
				xdist = pt.x - safeEnd;
			} else {
				xdist = 0;
			}

			if (xdist > zdist) { return xdist; }
		}

		return zdist;
	}

    /// <summary>
    /// Sides form a ring through nextInWall: null starts at firstSide and coming back round to
    /// firstSide yields null, ending the walk; a wall with no firstSide yields null at once.
    /// </summary>
    public WallSide ForEachWallSide(WallSide side) {
        if (side == null) { return this.firstSide; }
        side = side.nextInWall;
        if (side == this.firstSide) { return null; }
        return side;
    }

    public void ForEachWallSide(Action<WallSide> onWallSide) {
        WallSide side = null;
        while ((side = ForEachWallSide(side)) != null) {
            onWallSide(side);
        }
    }

    /// <summary>
    /// The first side becomes a one-element ring pointing to itself, between its PreAdd and PostAdd
    /// calls; later sides are inserted through firstSide.InsertSideToWall.
    /// </summary>
    public void AppendWallSide(WallSide side) {
        if (this.firstSide == null) {
            side.PreAdd();
            this.firstSide = side;
            side.wall = this;
            side.nextInWall = side;
            side.PostAdd();
            return;
        }
        this.firstSide.InsertSideToWall(side);
    }

    public bool SetWallVecSides(string confirmTitle = null, bool inheritToWallVec = false) {
        bool result = true;
        WallSide side0;
        WallSide side1;

        GetSides(out side0, out side1);
        // A candidate whose side index does not match its slot is replaced with null, so
        // wallVecs[0] only receives an index-0 side and wallVecs[1] an index-1 side.
        if (side0 != null && side0.GetSideIndex() != 0) { side0 = null; }
        if (side1 != null && side1.GetSideIndex() != 1) { side1 = null; }

        // With a title nothing is assigned: mismatches are logged and make the result false.
        // Without one, both WallVecs are assigned and the result stays true.
        if (confirmTitle != null) {
            for (int i = 0; i < 2; i++) {
                WallSide side = (i == 0) ? side0 : side1;
                if (wallVecs[i].wallSide != side) {
                    result = false;
                    Utils.LogError(confirmTitle + ": WallVec[" + i + "] side wrong: wall " + this.name + ", expected " + (side ? side.name : "null") + ", got " + (wallVecs[i].wallSide ? wallVecs[i].wallSide.name : "null"));
                }
            }
        }
        else {
            wallVecs[0].SetWallSide(side0, inheritToWallVec);
            wallVecs[1].SetWallSide(side1, inheritToWallVec);
        }

        return result;
    }

    public static bool SetAllWallVecSides(string confirmTitle = null) {
        bool result = true;
        Wall w = null;
        // Every wall from CameraController.self is visited with inheritToWallVec true, and the
        // result is false if any wall reported a mismatch; in assign mode it is always true.
        while ((w = CameraController.self.ForEachWall(w)) != null) {
            if (!w.SetWallVecSides(confirmTitle, true)) {
                result = false;
            }
        }

        return result;
    }

    public static bool CheckAllWallVecSides(string confirmTitle) {
        // Check mode is the same walk with a title, so nothing is changed, only logged.
        return SetAllWallVecSides(confirmTitle);
    }

    public static void CheckForNullWallVecSides(string title = "") {
        if (title != "") { title += ": "; }
        Wall w = null;
        while ((w = CameraController.self.ForEachWall(w)) != null) {
            for (int i = 0; i < 2; i++) {
                if (w.wallVecs[i].wallSide == null) {
                    // The wall is named through firstSide, so a wall listed here is expected to
                    // have at least one side.
                    Utils.LogError(title + "WallVec[" + i + "] null: wall " + w.firstSide.Name());
                }
            }
        }
    }

    public static void CheckForBadJoints(string title = "") {
        return;
    }

    //-------------------------------------------

    public bool IsIsland() {
        return wallVecs[0].IsIsland();
    }

    public bool HasExteriorSide() {
        return wallVecs[0].HasExteriorSide();
    }

    public bool HasTrueExteriorSide() {
        return wallVecs[0].HasTrueExteriorSide();
    }

    //--------------------------------------------------------

    public float GetArea() {
        // The ground outline is taken without wall or ceiling heights, and the y component of its
        // directed area is the XZ area, whose sign follows the outline's winding.
        Vector3[] nodes = this.GetOutline(false,false).ToArray();
        return Utils.GetDirectedArea(nodes).y;
    }

    /// <summary>
    /// whichSide -1 follows every non-discarded side, caps included; 0 or 1 skips caps, trims cap
    /// ends, and replaces the other side's points with 64 samples from its WallVec curve using the
    /// curve's z.
    /// </summary>
    public List<Vector3> GetOutline(bool withWallHeight = false, bool withCeilingHeight = false, int whichSide = -1) {
        List<Vector3> result = new List<Vector3>();
        List<Vector3> points;
        WallSide s, next;

        bool trimCaps = (whichSide >= 0);

        s = null;
        while ((s = ForEachWallSide(s)) != null) {
            if (s.discard) {
                continue;
            }

            if (whichSide >= 0) {
                if (s.isCap) {
                    continue;
                } else if (s.GetSideIndex() != whichSide) {
                    WallVec wv = s.GetWallVec();
                    float startHeight = s.GetStartHeight(withWallHeight, withCeilingHeight);
                    float endHeight = s.GetEndHeight(withWallHeight, withCeilingHeight);
                    const int steps = 64;
                    const CurveFlags flags = CurveFlags.UseCurveZ;
                    wv.curve.GetOutline(result, IncludeEnds.Both, 0, 0, 0, 1, startHeight, endHeight, steps, (int)flags);
                } else {
                    points = s.GetOutline(trimCaps, withWallHeight, withCeilingHeight);
                    result.AddRange(points);
                }
            } else {
                points = s.GetOutline(trimCaps, withWallHeight, withCeilingHeight);
                result.AddRange(points);
            }
            

            next = s.nextInWall;

            // When one side is asked for, a cap after this side is skipped so the gap test
            // compares against the next real side.
            if (whichSide >= 0 && next.isCap) {
                next = next.nextInWall;
            }

            //Closed wall loop? 
            if (!Utils.AlmostEqual(s.end, next.start, eps)) {
                if (whichSide < 0) {
                    result.Add(s.GetPtWithHeight(s.end, WhichEnd.End, withWallHeight, withCeilingHeight));
                }

                WallJoint j = s.GetJoint(WhichEnd.End);
                // At a joint shared by more than two WallVecs, the joint point is added so the
                // outline passes through the junction.
                if (j != null && j.GetNumWallVecs() > 2) {
                    Vector3 pt = s.GetPtWithHeight(j.pt, WhichEnd.End, withWallHeight, withCeilingHeight);

                    //islands on stalks - need second point on wall side at this joint to fill in for cap extrusion.
                    if (whichSide >= 0) {
                        // When the opposite WallVec is offset from its alignment, a ray along its
                        // direction is intersected with a line through the joint; parallel is
                        // first that line's direction and then receives the hit point.
                        WallVec wv = s.GetWallVec().otherWay;
                        if (!Utils.AlmostZero(wv.alignmentOffset, eps)) {
                            Vector3 parallel;
                            if (wv.alignmentOffset > 0) {
                                parallel = (j.pt - next.start).normalized;
                            } else {
                                parallel = (j.pt - s.end).normalized;
                            }
                            parallel.y = 0;
                            if (Utils.IsectRaysXZ(out parallel, wv.offsetStartPt, wv.dir, j.pt, parallel, eps)) {
                                // The hit point takes the side's end height for wall or ceiling,
                                // or 0 for a ground outline.
                                if (withWallHeight) {
                                    parallel.y = s.GetHeight(WhichEnd.End);
                                } else if (withCeilingHeight) {
                                    parallel.y = s.GetHeight(WhichEnd.End, true);
                                } else {
                                    parallel.y = 0;
                                }

                                // After the swap, the joint point is added before the hit point
                                // for the requested side's own index, and after it otherwise.
                                if (whichSide == s.GetSideIndex()) {
                                    Utils.Swap(ref parallel, ref pt);
                                }

                                result.Add(parallel);
                            }
                        }
                    }

                    result.Add(pt);
                }

                // A ring of one real side closes on itself, so the start of the next WallSide in
                // the joint and a shared start joint point are added to close the shape.
                if (s == next) {
                    WallVec wv = s.GetWallVec();
                    if (wv != null && wv.nextInJoint != null) {
                        wv = wv.nextInJoint;
                        WallSide n = wv.wallSide;
                        if (n != null) {
                            result.Add(n.start);
                        }
                    }

                    j = next.GetJoint(WhichEnd.Start);
                    if (j != null && j.GetNumWallVecs() > 2) {
                        result.Add(next.GetPtWithHeight(j.pt, WhichEnd.Start, withWallHeight, withCeilingHeight));
                    }
                }
            }
        }
        // Degeneracies are cleaned in XZ within eps, and the list is reversed, so callers get
        // points opposite to the order the sides were walked.
        Utils.FixDegeneraciesXZ(ref result, eps);
        result.Reverse();
        return result;
    }

    public void UnhighlightSides() {
        WallSide s = null;
        while ((s = ForEachWallSide(s)) != null) {
            CameraController.sceneHighlighter.RemoveHighlight(s.gameObject);
        }
    }

    //--------------------------------------------------------

    public float GetPreferredThickness() {
        // The wall takes the larger preference of its two sides.
        return Mathf.Max(wallVecs[0].GetPreferredThickness(), wallVecs[1].GetPreferredThickness());
    }

    public float GetPreferredHeight() {
        return Mathf.Max(wallVecs[0].GetPreferredHeight(), wallVecs[1].GetPreferredHeight());
    }

    public float GetHeightAtDist(float dist) {
        // Height is interpolated by the fraction of side 0's arc length, e.g. dist 2 of 4 between
        // heights 2.4 and 3.0 gives 2.7.
        return Utils.Interp(startHeight, endHeight, dist / wallVecs[0].ArcLength());
    }

    //--------------------------------------------------------

    //Change current height - e.g. UI height changing by user, lock dragging (float up once finished)
    public void SetInternalHeight(float newHeight, bool isInteractive = false, bool updateUndo = false) {
        // Only the start call passes updateUndo, so the explicit flag records at most one undo
        // entry; the end call still records one while an undo action is open.
        SetStartHeight(newHeight, isInteractive, updateUndo);
        SetEndHeight(newHeight, isInteractive);
    }

    public void SetStartHeight(float newStartHeight, bool isInteractive = false, bool updateUndo = false) {
        // SetHeight works on a local copy that is written back only when a change is reported, so
        // a height within eps of the current one leaves startHeight untouched.
        float s = startHeight;
        if (SetHeight(ref s, newStartHeight, isInteractive, updateUndo)) {
            startHeight = s;
        }
    }

    public void SetEndHeight(float newEndHeight, bool isInteractive = false, bool updateUndo = false) {
        float e = endHeight;
        if (SetHeight(ref e, newEndHeight, isInteractive, updateUndo)) {
            endHeight = e;
        }
    }

    bool SetHeight(ref float oldHeight, float newHeight, bool isInteractive = false, bool updateUndo = false) {
        // Changes within eps return false so callers skip the write-back and none of the side
        // effects below run.
        if (Utils.AlmostEqual(newHeight, oldHeight, eps)) { return false; }

        if (isInteractive && storey != null) {
            float ch = storey.GetCeilingHeight();
            // The storey is told the ceiling changed only when the height was at or above the
            // ceiling or is going above it; object heights are requested on every interactive
            // change.
            if (oldHeight >= ch || newHeight > ch) {
                storey.OnCeilingHeightChanged();
            }
            storey.RequestUpdateObjectHeights();
        }

        // The undo entry is added before the new value is assigned.
        if (updateUndo || UndoAction.isOpen) {
            UndoAction.Add(UndoType.WallHeight, this.gameObject, 0, true);
        }

        // An interactive change marks the height as locked.
        if (isInteractive) { isHeightLocked = true; }
        oldHeight = newHeight;

        NeedNeighbouringWallSidesUpdate();

        //set height dependents dirty
        for (int i = 0; i < 2; i++) {
            ArchRoom room = wallVecs[i].room;
            if (room != null && room.isInterior) {
                room.SetBit(RoomFlags.FixCeilingObjectHeights);
            }
        }

        return true;
    }

    //-------------------------------------------
    public AnchorSide GetBestAnchorSide(float newThickness, WallJoint favourJoint) {
        // An unchanged thickness returns Middle without updating the joints.
        if (Utils.AlmostEqual(newThickness, _thickness, eps)) { return AnchorSide.Middle; }

        WallJoint.UpdateAll();

        AnchorSide side;
        AnchorSide result = AnchorSide.Middle;
        AnchorSide altResult = AnchorSide.Middle;

        WallJoint joint;
        int priority;
        int altPriority = 0;
        int startPriority = 0;
        string temp;

        // Each WallVec scores its start joint: 10 when exactly one of the alignment and
        // perpendicular distances is zero, 8 when both are and the other WallVec is adjacent in
        // the joint on exactly one side, 6 or 5 when the other wall has one interior and one
        // exterior face, and 0 (Middle) otherwise.
        for (int i = 0; i < 2; i++) {
            side = AnchorSide.Middle;
            priority = 0;

            float alignDist;
            float thisPerp;
            float otherPerp;


            WallVec part = wallVecs[i];
            joint = part.startJoint;

            WallVec other = part.GetAlignmentDistances(part.offsetStartPt, joint, out alignDist, out thisPerp, out otherPerp);
            

            bool otherPerpLocked = false;
            bool thisPerpLocked = false;

            if (other != null) {
				// An other WallVec ending at this joint is swapped for its reverse so both
				// directions point away from the joint.
				if (other.endJoint == joint) {
					other = other.otherWay;
				}
				otherPerpLocked = Utils.AlmostZero(alignDist, eps);
                thisPerpLocked = Utils.AlmostZero(thisPerp, eps);

                if (otherPerpLocked != thisPerpLocked) {
                    if (otherPerpLocked == (i == 0)) {
                        side = AnchorSide.Side0;
                    } else {
                        side = AnchorSide.Side1;
                    }
                    priority = 10;
                } else if (otherPerpLocked) {
                    if ((part.prevInJoint == other) != (part.nextInJoint == other)) {
                        if ((part.prevInJoint == other) == (i == 0)) {
                            side = AnchorSide.Side0;
                        } else {
                            side = AnchorSide.Side1;
                        }
                        priority = 8;
                    } else if (other.isInterior != other.otherWay.isInterior) {
                        if (part.isInterior != part.otherWay.isInterior && newThickness > other.wall.thickness) {
                            if (wallVecs[0].isInterior) {
                                side = AnchorSide.Side0;
                            } else {
                                side = AnchorSide.Side1;
                            }
                            priority = 6;
                        }
                        else if (other.isInterior == (i == 0)) {
                            side = AnchorSide.Side1;
                            priority = 5;
                        } else {
                            side = AnchorSide.Side0;
                            priority = 5;
                        }
                    }
                }
            }

            if (i == 0) {
                result = side;
                startPriority = priority;
            } else {
                altResult = side;
                altPriority = priority;
            }
        }

        // Favouring the start joint drops the end score to -1 unless the start has no preference
        // while the end has one.
        if (favourJoint == this.startJoint) {
            if ((startPriority > 0) || (altPriority == 0)) {
                altPriority = -1;
            }
        }

        // The end joint is favoured only if its score was not already dropped, and then the start
        // score is dropped by the same rule.
        if (altPriority >= 0 && favourJoint == this.endJoint) {
            if ((altPriority > 0) || (startPriority == 0)) {
                startPriority = -1;
            }
        }

        temp = "GetBestAnchorSide " + wallVecs[0].ShortName() + ": priorities " + startPriority + ", " + altPriority + ", ";

        side = result;
        result = AnchorSide.Middle;
        // The higher score wins; equal positive scores naming the same side also pick it; every
        // other tie falls through to the folded-wall checks.
        if (startPriority > altPriority) {
            result = side;
        } else if (altPriority > startPriority || (startPriority > 0 && side == altResult)) {
            result = altResult;
        }
        else {
            //No precedence in choice of side - if the space is folded up, see if a particular side is interior, otherwise keep it in the middle.
            Vector3 changeVec;

            Vector3 wallDir = GetNormalUncurved3D();

            // The wall counts as folded only when both joints can move safely with change vectors
            // almost parallel to the wall normal.
            bool parallel = startJoint.CanMoveSafely(wallVecs[0], out changeVec, true) && Utils.AlmostParallel(changeVec, wallDir, eps) && endJoint.CanMoveSafely(wallVecs[1], out changeVec, true) && Utils.AlmostParallel(changeVec, wallDir, eps);

            if (parallel) { 
                //Part 2a - mismatched interior flags is reliable (fixes invalid state)
                if (wallVecs[0].isInterior != wallVecs[1].isInterior) {
                    temp += "anchor interior, ";
                    if (wallVecs[0].isInterior) {
                        result = AnchorSide.Side0;
                    } else {
                        result = AnchorSide.Side1;
                    }
                } else {
                    //Part 2b - check for locks on either side of the folded stack.
                    bool lockSide0 = false;
                    bool lockSide1 = false;
                    WallVec part = wallVecs[0].prevInRoom;
                	// A side counts as locked when a neighbouring room WallVec that ends or starts
                	// a span there is locked; exactly one locked side becomes the anchor,
                	// otherwise the result stays Middle.
                	if ((part != null && part.NextInSpan(WhichEnd.End) == null && part.IsLocked()) || (wallVecs[0].nextInRoom != null && wallVecs[0].nextInRoom.PrevInSpan() == null && wallVecs[0].nextInRoom.IsLocked())) { lockSide0 = true; }
                    part = wallVecs[1].prevInRoom;
					if ((part != null && part.NextInSpan(WhichEnd.End) == null && part.IsLocked()) || (wallVecs[1].nextInRoom != null && wallVecs[1].nextInRoom.PrevInSpan() == null && wallVecs[1].nextInRoom.IsLocked())) { lockSide1 = true; }

                    if (lockSide0 != lockSide1) {
                        temp += "locks on one side, ";
                        if (lockSide0) {
                            result = AnchorSide.Side0;
                        } else {
                            result = AnchorSide.Side1;
                        }
                    }
                }
            }
        }
        return result;
    }

    public void SetThickness(float newThickness, AnchorSide anchor = AnchorSide.Auto, bool updateUndo = false, bool lockThickness = false, WallJoint favourJoint = null, bool fixNeighbouringLocks = true, float extraOffset = 0) {
        // Negative thicknesses and changes within eps are ignored.
        if (newThickness < 0 || Utils.AlmostEqual(newThickness, _thickness, eps)) { return; }

        if (updateUndo || UndoAction.isOpen) {
            UndoAction.Add(UndoType.WallThickness, this.gameObject, 0, true);
        }

        UnhighlightSides();
        float diff = newThickness - _thickness;
        AnchorSide unchosen = anchor;
        if (anchor == AnchorSide.Auto) {
            anchor = GetBestAnchorSide(newThickness, favourJoint);
        }

		if (CameraController.self.logUpdates && CameraController.self.isInLateUpdate) {
			Utils.LogUpdate("SetThickness " + wallVecs[0].ShortName() + ", anchor " + anchor + " (was " + unchosen + "), " + _thickness.ToString("f2") + " -> " + newThickness.ToString("f2"));
		}

        WallJoint joint;

        float side0 = 0;
        float side1 = 0;
        // The anchored side stays put and the other takes the whole change; Middle splits it, e.g.
        // 0.2 to 0.3 moves each side by 0.05.
        if (anchor == AnchorSide.Side1) {	//moveToSide0
            side0 = diff;
        } else if (anchor == AnchorSide.Side0) {	//moveToSide1
            side1 = diff;
        } else {		//AnchorSide.Middle
            side0 = diff / 2;
            side1 = side0;
        }

        //-----------------------------------------
        //Prepare for moving neighbouring locked walls in opposite directions

        //need to calculate these before changing thickness - bit silly that it's done in here.
        bool[] idx = new bool[4];
        float[] offset = new float[4];
        int[] side = new int[4];
        // Neighbour lock checks run before the thickness changes; the two side-1 results are
        // negated and their side flipped because they lie across the joint.
        idx[0] = wallVecs[0].ShouldNeighbourLockBeFixed(wallVecs[0].prevInRoom, side0, out offset[0], out side[0]);
        idx[1] = wallVecs[0].ShouldNeighbourLockBeFixed(wallVecs[0].nextInRoom, side0, out offset[1], out side[1]);
        idx[2] = wallVecs[1].ShouldNeighbourLockBeFixed(wallVecs[1].prevInRoom, side1, out offset[2], out side[2]);
        idx[3] = wallVecs[1].ShouldNeighbourLockBeFixed(wallVecs[1].nextInRoom, side1, out offset[3], out side[3]);
        //reverse neighbour offsets which are on the other side of the joint.
        offset[2] = -offset[2];
        side[2] = 1 - side[2];
        offset[3] = -offset[3];
        side[3] = 1 - side[3];

        //adjust locks by extra (e.g. tile wants to be wall offset + half tile width)
        offset[0] += extraOffset;
        offset[1] += extraOffset;
        offset[2] += extraOffset;
        offset[3] += extraOffset;

        //don't fix neighbours unless the walls are in x or z directions - floating point and mathematical errors in moving walls
        if (!fixNeighbouringLocks || !Utils.AlmostZero(wallVecs[0].dir.x, eps) && !Utils.AlmostZero(wallVecs[0].dir.z, eps)) {
            idx[0] = idx[1] = idx[2] = idx[3] = false;
        }


        //Before we resize the block, get lock length for first span
        //This is used to fix a problem with resizing a wall reducing the lock on the wall directly, seen in bug 4.
        float oldLength0 = -1;
        float oldLength1 = -1;
        WallVec wv0 = null;
        WallVec wv1 = null;
        WallVec wv2 = null;
        WallVec wv3 = null;
        float alignment0 = wallVecs[0].alignmentOffset;

        // At most one side's lock length is remembered, the first locked span not anchored, and it
        // is unlocked so the spread can move it; it is restored later only if the span ends are
        // unchanged.
        if (anchor != AnchorSide.Side0 && wallVecs[0].isSpan && wallVecs[0].IsLocked()) {
            oldLength0 = wallVecs[0].GetLockedLength();
            wv0 = wallVecs[0].StartOfSpan();
            wv1 = wallVecs[0].EndOfSpan();
            wallVecs[0].UnlockLength(false);
        } else if (anchor != AnchorSide.Side1 && wallVecs[1].isSpan && wallVecs[1].IsLocked()) {
            oldLength1 = wallVecs[1].GetLockedLength();
            wv2 = wallVecs[1].StartOfSpan();
            wv3 = wallVecs[1].EndOfSpan();
            wallVecs[1].UnlockLength(false);
        }

        // Curved walls keep the central arc for a Middle anchor; otherwise the anchored side
        // becomes the stable curve side and stays locked until late update.
        if (IsCurved()) {
            if (anchor == AnchorSide.Middle) {
                SetBit(WallFlags.KeepCentralArc);
			} else {
                if (anchor == AnchorSide.Side0) {
                    SetCurveStableSide(0);
					UpdateSideArcHeight();
					LockStableCurveSides(LockStableSide.UntilLateUpdate);
				} else {
                    SetCurveStableSide(1);
					UpdateSideArcHeight();
					LockStableCurveSides(LockStableSide.UntilLateUpdate);
				}	
			}
		}

        //--------
		thickness = newThickness;

        isThicknessLocked = lockThickness;

        WallVec wv;
        SpreadFlags spreadFlags = SpreadFlags.BreakSpanAtStart;
        Vector3[] deltaMoveAtEnd = { Vector3.zero, Vector3.zero };
        float[] requestedOffsetForOtherEnd = { 0, 0 };

        //Keep approximately the same shape after alignment: alignment updates etc don't adjust alignmentOffsets
        float[] origAlignmentOffset = new float[]{ wallVecs[0].alignmentOffset, wallVecs[1].alignmentOffset};

        UpdateAllFromWallVecs();

        Vector3 parallelOffset = Vector3.zero;
        if (anchor != AnchorSide.Middle && !IsCurved()) {
            //If wall ends are aligned in XZ, keep them aligned when changing thickness
            parallelOffset = diff / 2 * GetNormalUncurved3D();
            if (anchor == AnchorSide.Side0) {
                parallelOffset = -parallelOffset;
            }
        }
        if (!Utils.AlmostZero(extraOffset, eps)) {
            parallelOffset += extraOffset * GetNormalUncurved3D();
        }

	
        for (int i = 0; i < 2; i++) {
            wv = wallVecs[i];
            // Where the start joint has a parallel WallVec, the shift goes into alignmentOffset as
            // its component along Clock90(dir) and is flagged for the spread; otherwise it becomes
            // a plain move for that end.
            if (wv.startJoint.FindParallelWallVec(wv.dir, wv, false) != null) {
                float otherAlignment = Vector3.Dot(parallelOffset, Utils.Clock90(wv.dir));
                wv.alignmentOffset += otherAlignment;
                requestedOffsetForOtherEnd[i] = otherAlignment;
                if (i == 0) {
                    spreadFlags |= SpreadFlags.UseAlignmentAtFirstNode;
                } else {
                    spreadFlags |= SpreadFlags.UseAlignmentAtSecondNode;
                }
            } else {
                deltaMoveAtEnd[i] = parallelOffset;
            }
        }


        float spanOffset = 0;
        for (int i = 0; i < 2; i++) {
            wv = wallVecs[i];
            // The first locked WallVec that is not a span splits its length difference between
            // both ends along side 0's direction, e.g. locked 4.0 against 3.8 moves each end
            // outward by 0.1.
            if (wv.IsLocked() && !wv.isSpan) {
                spanOffset = wv.GetLockedLength() - wv.spanLength;
                break;
            }
        }
        if (spanOffset != 0) {
            wv = wallVecs[0];
            Vector3 fullOffset = spanOffset / 2 * wv.dir;

            deltaMoveAtEnd[0] -= fullOffset;
            deltaMoveAtEnd[1] += fullOffset;
        }

		// The spread reports whether its analysis held; if so, remembered lock lengths are
		// restored and any side still off its locked length gets its own spread before returning.
		bool isAnalysisValid = JointNode.SpreadToFixLocks("SetThickness " + newThickness + " " + anchor + ": " + wallVecs[0].ShortName(), startJoint, endJoint, deltaMoveAtEnd[0], deltaMoveAtEnd[1], spreadFlags, wallVecs[0], requestedOffsetForOtherEnd[0], requestedOffsetForOtherEnd[1]);

		ClearBit (WallFlags.KeepCentralArc);
		if (IsCurved()) {
                if (isAnalysisValid && anchor != AnchorSide.Middle) {
					FixNeighbouringSideLengths(true);
				}
				UpdateCurveStableSide (float.MaxValue);
		}

        if (isAnalysisValid) {
            if(oldLength0 >= 0 && wv0 == wallVecs[0].StartOfSpan() && wv1 == wallVecs[0].EndOfSpan()) {
                wv0.SetLockLength(oldLength0);
            }

            if (oldLength1 >= 0 && wv2 == wallVecs[1].StartOfSpan() && wv3 == wallVecs[1].EndOfSpan()) {
                wv2.SetLockLength(oldLength1);
            }

            if (!wallVecs[0].MatchesLockedLength()) {
                if (CameraController.self.jointNodeLoggingEnabled) {
                    Utils.Log("SetThickness: fix side 0: " + wallVecs[0].description);
                }
                JointNode.SpreadToFixLocks("SetThickness, fix side0", wallVecs[0], WhichEnd.Middle);
            }
            if (!wallVecs[1].MatchesLockedLength()) {
                if (CameraController.self.jointNodeLoggingEnabled) {
                    Utils.Log("SetThickness: fix side 1: " + wallVecs[1].description);
                }
                JointNode.SpreadToFixLocks("SetThickness, fix side1", wallVecs[1], WhichEnd.Middle);
            }

            return;
        }

        // When the spread fails and no fallback is enabled, the wall keeps its new thickness with
        // whatever moves the spread made.
        if (!CameraController.self.fallbackOldLocking) {
            return;
        }

        // The fallback restores the saved alignment offsets, shifts the whole wall for a side
        // anchor, then pushes neighbouring joints apart.
        for (int i = 0; i < 2; i++) {
            wallVecs[i].alignmentOffset = origAlignmentOffset[i];
        }

        if (anchor != AnchorSide.Middle) {
            MoveWall(midpoint + parallelOffset, midpoint);
        }
	
		//----------------------------------------
		
		int bestSide0 = -1;
		int bestSide1 = -1;
		// For each side, the candidate neighbour with the smallest absolute offset is chosen.
		for (int i = 0; i < 4; i++) {
			if (idx[i]) {
                if (side[i] == 0) {
                    if (bestSide0 < 0 || Mathf.Abs(offset[i]) < Mathf.Abs(offset[bestSide0])) {
                        bestSide0 = i;
                    }
                } else if (bestSide1 < 0 || Mathf.Abs(offset[i]) < Mathf.Abs(offset[bestSide1])) {
					bestSide1 = i;
				}
			}
		}

        if (bestSide0 >= 0 || bestSide1 >= 0) {
            Vector3 norm = GetNormalUncurved3D();
            Utils.LogUpdate("  SetThickness: push other walls apart, bestSide0 " + bestSide0 + ", bestSide1 " + bestSide1);
            Utils.LogUpdate("   sideOffsets: " + (bestSide0 >= 0 ? offset[bestSide0].ToString() : "?") + ", " + (bestSide1 >= 0 ? offset[bestSide1].ToString() : "?") + ", norm " + norm);

			for (int i = 0; i < storey.joints.Count; i++) {
				joint = storey.joints[i];
				float thisPerp = Vector3.Dot(joint.pt - offsetStartPt, norm);
				// Joints beyond half the new thickness plus eps on the normal side move by the
				// side-0 offset, those beyond it on the other side by the side-1 offset; joints
				// within the wall band stay put.
				if (thisPerp > newThickness / 2f + eps) {
					if (bestSide0 >= 0 && !Utils.AlmostZero(offset[bestSide0], eps)) {
                        joint.SetPt(joint.pt + offset[bestSide0] * norm);
                    }
                } else if (thisPerp < -newThickness / 2f - eps && bestSide1 >= 0 && !Utils.AlmostZero(offset[bestSide1], eps)) {
                    joint.SetPt(joint.pt + offset[bestSide1] * norm);
                }
            }
        }
    }

    //--------------------------------------------------------

    public static void LockStableCurveSides (LockStableSide until) {
        // The lock level is only ever raised, never lowered here, going by the enum's order.
        if (until > lockStableCurveSides) {
            lockStableCurveSides = until;
        }
	}

    public WallSide GetStableWallSide() {
        // stableSideIndex selects which WallVec's side the curve follows.
        return wallVecs[stableSideIndex].wallSide;
    }

    public void UpdateStableSidePoints() {
        WallSide ws = GetStableWallSide();
        if (ws != null) {
            ws.UpdateStableSidePoints();
        }
    }

    public bool UpdateSideArcHeight() {
        WallVec wv = wallVecs[stableSideIndex];     //go by side 0 unless locked to side 1
        WallSide ws = wv.wallSide;

        // Without a WallSide on the stable side, false is returned and _sideArcHeight keeps its
        // old value.
        if (ws == null) { return false; }

        if (!wv.IsCurved()) {
            _sideArcHeight = 0;
        } else {
            bool clockwise = wv.arcClockwise;

            // Arc height comes from the stable side's chord about arcCentre and is negated when
            // side 1 is stable, so its sign stays relative to side 0.
            _sideArcHeight = Utils.ChordToArcHeight(ws.start, ws.end, arcCentre, clockwise);
            if (stableSideIndex == 1) {
                _sideArcHeight = -_sideArcHeight;
            }
        }

        return true;
	}
}
