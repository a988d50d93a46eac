using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Walkthrough2D.Sketch;

public partial class Wall : BaseObject, Directable
{
    public static bool needEndWallUndo = false;

	private static List<Wall> toUpdateSidesFromWallVecs = new List<Wall>();
	private static List<Wall> toUpdateOpeningOrder = new List<Wall>();
	private static List<Wall> toUpdateMeshes = new List<Wall>();
	private static List<Wall> toUpdateCutMeshes = new List<Wall>();
	private static List<Wall> toUpdateObjects = new List<Wall>();
	public enum RenderMethod{
		UseCurrent, AllUp, FrontDown, AllDown
	}
	private static RenderMethod renderMethod = RenderMethod.AllUp;
	private static float cutHeight = 0.4f;
	// cutHeight must be >= 2*0.2f added either end
    private static List<Wall> movedWalls = null;
    private static List<float> movedWallStartDots = null;
    private static List<ObjectInfo> snappedObjs = null;

    private static bool allNeedCutGeometry = true;
	private static bool allNeedCutDisplayUpdate = false;

	private static List<Wall> changedHeightList = new List<Wall>();

	private static bool needCurveUpdateBusy = false;
	public static bool needUpdateCurvesFromWallVecs = false;

	private static LockStableSide _lockStableCurveSides = LockStableSide.Off;

    /// <summary>
    /// Fits a new opening around point pt and shrinks it away from overlapping openings and the
    /// wall bounds. It returns false when the result is too small or still overlaps; newOpening is
    /// changed even then.
    /// </summary>
    public bool ShrinkOpeningToBestFit(ref Opening newOpening, Vector2 pt, WallSide side)
	{
		// Clearance kept between the opening edge and its neighbours or the wall ends. Doors use
		// 0.2 and windows 0.4, e.g. width 1.0 at pt.x 3 on a door gives startDist 2.3 and endDist
		// 3.7.
		float wallToOpeningOffset = newOpening.isDoor ? 0.2f : 0.4f;
		
		var sideIndex = side.GetSideIndex();
		var openingWidth = newOpening.ArcWidth();
		var openingHeight = newOpening.Height();

		//set the correct closed off bounds
		newOpening.startDist = pt.x - openingWidth / 2 - wallToOpeningOffset;
		newOpening.endDist = pt.x + openingWidth / 2 + wallToOpeningOffset;

		//set the correct height bounds
		if (newOpening.bottom > 0)
		{
			wallToOpeningOffset = 0.25f;
			//set the correct closed off bounds
			newOpening.startDist = pt.x - openingWidth / 2 - wallToOpeningOffset;
			newOpening.endDist = pt.x + openingWidth / 2 + wallToOpeningOffset;

			//set the correct height bounds
			newOpening.top = pt.y + openingHeight / 2;
			newOpening.bottom = pt.y - openingHeight / 2;
		}

		var startDone = false;

		for (int i = 0; i < openings.Count; i++)
		{
			//if it is not itself
			if (openings[i].startDist != newOpening.startDist || openings[i].endDist != newOpening.endDist)
			{
				Rect otherOp = openings[i].GetOpeningParametricRect(sideIndex, true);

				bool xFix = false;
				bool yFix = false;

				if (startDone && openings[i].IsDistanceInOpening(newOpening.startDist, sideIndex))
				{
					return false;
				}
				
				if (openings[i].IsDistanceInOpening(newOpening.startDist, sideIndex) || openings[i].IsDistanceInOpening(newOpening.endDist, sideIndex))
				{
					xFix = true;
				}

				if (openings[i].isHeightInOpening(newOpening.bottom, sideIndex) || openings[i].isHeightInOpening(newOpening.top, sideIndex))
				{
					yFix = true;
				}

				// this ordering should be quite arbitrary, though for now, fix x before y
				
				if (xFix)
				{
					//if it is greater
					if (pt.x > otherOp.xMax)
					{
						// Both edges are set symmetrically about pt.x, so the half-width becomes
						// dif minus the clearance. E.g. pt.x 5, xMax 4 and clearance 0.2 give 4.2
						// to 5.8.
						float dif = pt.x - otherOp.xMax;
						//left side of new op shifts
						newOpening.startDist = pt.x - (dif - wallToOpeningOffset);
						//right side stays the same
						newOpening.endDist = pt.x + (dif - wallToOpeningOffset);
					}
					//if it is smaller
					if (pt.x < otherOp.xMin)
					{
						float dif = otherOp.xMin - pt.x;
						//right side of new op shifts
						//left side stays the same
						newOpening.startDist = pt.x - (dif - wallToOpeningOffset);
						newOpening.endDist = pt.x + (dif - wallToOpeningOffset);
					}
				}
				
				if (yFix)
				{
					//top and bottom from OTHER op

					//if the point y needs to go up (this is for windows)
					if (pt.y < otherOp.yMin)
					{
						float dif = otherOp.yMin - pt.y;

						//if it is a door, move the top down
						if (newOpening.isDoor)
						{
							newOpening.top = otherOp.yMin - wallToOpeningOffset;
						}
						//if it is a window move both top and bottom up
						else
						{
							//ensure that the width stays the same
							newOpening.bottom = pt.y - (dif - wallToOpeningOffset);
							newOpening.top = pt.y + (dif - wallToOpeningOffset);
						}
					}

					//if the pt wants to go down (only for windows)
					if (pt.y > otherOp.yMax && !newOpening.isDoor)
					{
						float dif = pt.y - otherOp.yMax;
						newOpening.top = pt.y + (dif - wallToOpeningOffset);
						newOpening.bottom = pt.y - (dif - wallToOpeningOffset);
					}
				}
			}
		}

		// Edges that reach past the wall ends are pulled in by the clearance. The ends are first
		// passed through the camera controller's start/end swap.
		side.GetDistancesAlongWall( out float wallStart, out float wallEnd );
		CameraController.self.WallStartEndSwap( ref wallStart, ref wallEnd );
		
		//shift all protruding ones in
		if( newOpening.startDist <= wallStart )
			newOpening.startDist = wallStart + wallToOpeningOffset;
		
		if( newOpening.endDist >= wallEnd )
			newOpening.endDist = wallEnd - wallToOpeningOffset;

		//check that the new opening is within the ceiling on height
		if( newOpening.top > side.wall.minInternalHeight + side.wall.storey.GetElevation())
		{
			newOpening.top = side.wall.minInternalHeight + side.wall.storey.GetElevation() - wallToOpeningOffset;
		}

		// A negative bottom is lifted to twice the clearance rather than to zero.
		if (newOpening.bottom < 0)
		{
			newOpening.bottom = wallToOpeningOffset * 2;
		}

		// The shrinking steps can leave the opening under the minimum size; that counts as no fit.
		if (newOpening.ArcWidth() < Opening.MINIMUM_WIDTH || newOpening.GetArchHeight(side.GetIndexWithinWall()) < Opening.MINIMUM_HEIGHT)
			return false;

		return !IsInAnyOpening(newOpening, sideIndex);
	}

	/// <summary>
	/// Compares by reference, so op is skipped even when another opening has the same bounds. A hit
	/// needs one of op's end distances and one of its edge heights to lie inside the same other
	/// opening.
	/// </summary>
	private bool IsInAnyOpening(Opening op, int sideIndex = -1)
	{
		for(int i = 0; i < openings.Count; i++)
		{
			//if it is not itself
			if((object)openings[i] != (object)op)
			{
				if(openings[i].IsDistanceInOpening(op.startDist, sideIndex) || openings[i].IsDistanceInOpening(op.endDist, sideIndex))
				{
					if(openings[i].isHeightInOpening(op.bottom, sideIndex) || openings[i].isHeightInOpening(op.top, sideIndex))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/////////////////////////////////////////////////////////////////////////////////
	// Debug functions
	/////////////////////////////////////////////////////////////////////////////////

	// debug function to display only one side of the wall
	public void DrawHalfWall(int whichSide)
	{
        bool inward = true;
		// Debug outline of a single side's top polygons.
		List<List<Vector3>> polys = CreateWallTopPolygons(0.0f, true, false, false, inward, whichSide );
		for(int i = 0; i < polys.Count; i++)
		{
			Utils.DebugDrawPoly(polys[i].ToArray(), new Color(0.17f, 0.57f, 1), 0, transform );
		}
	}
	
	public void DrawArrow(float duration = 0)
	{
		float scale = 0.2f;
		const float lengthProportion = 0.8f;
		
		// Joints that are not set up with a first side present means the wall is still being
		// drawn, so only that side is shown.
		if( AreJointsSetUp() )
		{
			// main axis for top-view matching, magenta
			Utils.DebugDrawArrow( offsetStartPt, offsetEndPt, scale, lengthProportion, Color.magenta, duration, storey.transform );
			if (IsCurved())
			{
				// curve arc, pink
				Utils.DebugDrawArrow( wallVecs[0].offsetStartPt, wallVecs[0].offsetEndPt, scale, lengthProportion, new Color(1f, 0.5f, 1), duration, storey.transform, wallVecs[0].curve.arcHeight );
                if (CameraController.self.GetSelectedWall() == this)
                {
					// draw blue cube at point
					Utils.DebugDrawCube(arcCentre, Color.blue, duration, null, 0.1f);
					Utils.DebugDrawCircle(arcCentre, wallVecs[0].radius, Color.blue, duration);
					for (int i = 0; i < 2; i++)
                    {
						// draw grey circle at each wall joint
                        if (wallVecs[i].wallSide != null)
                        {
							Utils.DebugDrawCircle(arcCentre, wallVecs[i].wallSide.radius, Color.grey, duration);
						}
					}
				}
			}

			if (IsCurved() || CameraController.self.GetSelectedWall() == this)
			{
				// stable side, red or green
				Utils.DebugDrawCube( wallVecs[0].stableSidePt, Color.green, duration, storey.transform, 0.05f );
				Utils.DebugDrawCube( wallVecs[0].stableSideEndPt, Color.red, duration, storey.transform, 0.05f );

				if( CameraController.self.showJointPts && CameraController.self.GetSelectedWall() == this )
				{
					Vector3 jointPos = wallVecs[ 0 ].stableSidePt;
					string label = "S " + Utils.To2D( jointPos ).ToString( "f3" );

					Utils.DebugDrawText( jointPos, label, null, duration, storey.transform );
					
					jointPos = wallVecs[ 0 ].stableSideEndPt;
					label = "E " + Utils.To2D( jointPos ).ToString( "f3" );
					Utils.DebugDrawText( jointPos, label, null, duration, storey.transform );
				}
			}

			if( CameraController.self.showJointHeights )
			{
				Utils.DebugDrawText( ( offsetStartPt +offsetEndPt ) /2, ( reachesCeiling ? "Reaches ceiling" : "Doesn't reach ceiling" ) + ( autoReachCeiling ? " (auto)" : "" ), null, duration, storey.transform );
			}
		}
		// this wall is in drawing mode
		else if( firstSide != null )
		{
			Utils.DebugDrawArrow( firstSide.start, firstSide.end, scale, lengthProportion, Color.red, duration, storey.transform );
		}
	}

	/// <summary>
	/// Toggles hidden state but does not apply it. It returns {height, thickness} for the caller to
	/// set. Hiding returns zeros and remembers the current values; showing returns the remembered
	/// ones.
	/// </summary>
	public float[] HideShowWall()
	{
		float[] tempHeight = new float[2];

		//if the height is greater than 0
		if (internalHeight > 0)
		{
			//set the variables for this wall
			beforeHideInternalHeight = internalHeight;
			beforeHideThickness = thickness;

			tempHeight[0] = 0;
			tempHeight[1] = 0;

			isWallShown = false;
		}
		else
		{
			tempHeight[0] = beforeHideInternalHeight;
			tempHeight[1] = beforeHideThickness;

			isWallShown = true;
		}

		return tempHeight;
	}

	public static void ShowAllWalls()
	{
		Wall curWall = null;

		while ((curWall = CameraController.self.ForEachWall(curWall)) != null)
		{
			// A wall counts as hidden if flagged so or if its height is not positive.
			if (!curWall.isWallShown || !(curWall.internalHeight > 0))
            { 
				// Walls never hidden have no remembered size, so defaults of 2.4 height and 0.1
				// thickness are used.
				if (curWall.beforeHideInternalHeight <= eps)
					curWall.beforeHideInternalHeight = 2.4f;
				if (curWall.beforeHideThickness <= eps)
					curWall.beforeHideThickness = 0.1f;

				// Applied non-interactively and without undo entries.
				curWall.SetInternalHeight(curWall.beforeHideInternalHeight, false);
				curWall.SetThickness(curWall.beforeHideThickness, AnchorSide.Auto, false);

				curWall.isWallShown = true;
			}
		}
	}

	private void LateUpdate()
	{
		UpdateHeightRepresentations();
	}

	/// <summary>
	/// Count is the number of real indices; Default is -1 and is not an index.
	/// </summary>
	public enum MaterialIndex{
		WallTop = 0,//Others are set automatically from this one
		CeilingStrip = 1,
		FloorStrip = 2,
		Count = 3,
		Default = -1,
	}
}
