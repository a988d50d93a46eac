/*
 * Keeps a newly created opening following the pointer over the sketch. Each Update finds the world
 * point under the pointer, the nearest wall and the side facing that point, and hands them to the
 * opening handler's placement. GetSelectedDropParameter derives the same values from the first
 * selected object instead.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
	public class MoveCreatedOpeningObject : IUpdateWalkthrough2D
	{
		private SketchStructure _sketchStructure;
		private OpeningHandler _openingHandler;

		public void Update(W2DStructure structure)
		{
			_sketchStructure = structure as SketchStructure;
			_openingHandler = CameraController.self.openingHandler;

			Wall wall; WallSide wallside; Vector3 worldPos;
			GetOpeningDropParameter(_sketchStructure, out worldPos, out wall, out wallside);
			_openingHandler.FindGoodPlacementSketch(wall, wallside, worldPos);

			_sketchStructure = null;
			_openingHandler = null;
		}

		private void GetOpeningDropParameter(SketchStructure sketch, out Vector3 worldPos, out Wall wall, out WallSide wallside)
		{
			var input = sketch.input;
			// Uses the release position on the frame the click ends, otherwise the current pointer
			// position.
			var screenPos = input.clickEnd ? input.clickUpScreenPosition : input.clickCurrentScreenPosition;
			worldPos = sketch.controller.GetWorldPositionFromScreenPosition(screenPos);
			wall = sketch.controller.GetNearestWallFromWallReferenceList(worldPos);
			// Falls back to the wall's first side when GetSide finds none.
			wallside = wall.GetSide(worldPos, wall.arcCentre) ?? wall.firstSide;
			var width = _openingHandler.createData.GetDefaultWindowCenter(_openingHandler.createdOpening);
			worldPos.y = wall.transform.position.y + width;
		}

		/// <summary>
		/// Height is the wall base plus half its internal height, so a wall at y 0 with internal
		/// height 2.4 gives 1.2. Any exception is logged and yields false, with null wall and side
		/// and a zero position.
		/// </summary>
		public static bool GetSelectedDropParameter(SketchStructure sketch, out Vector3 worldPos, out Wall wall, out WallSide wallside)
		{
			try
			{
				var selectable = sketch.selectedObjects[0];
				worldPos = selectable.selectWorldPosition;
				wall = selectable.entity.cached.wallReference.wall;
				wallside = wall.GetSide(worldPos, wall.arcCentre) ?? wall.firstSide;
				worldPos.y = wall.transform.position.y + wall.internalHeight / 2f;
				return true;
			}
			catch (System.Exception e)
			{
				Utils.LogError(e.Message);
				wall = null;
				wallside = null;
				worldPos = Vector3.zero;
				return false;
			}
		}
	}
}
