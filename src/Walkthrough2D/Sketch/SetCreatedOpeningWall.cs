/*
 * Attaches the newly created opening to the wall nearest the world point under the click's start
 * position, then builds the opening's create data.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
public class SetCreatedOpeningWall : IGenerateWalkthrough2D
{
	public void Generate(W2DStructure structure)
	{
		SketchStructure sketcher = structure as SketchStructure;
        OpeningHandler handler = CameraController.self.openingHandler;

		// Uses the position where the click started, not the current pointer.
		Vector3 position = sketcher.controller.GetWorldPositionFromScreenPosition(sketcher.input.clickStartScreenPosition);
		Wall wall = sketcher.controller.GetNearestWallFromWallReferenceList(position);
        // The opening's wall is set before the opening is added to that wall.
        handler.createdOpening.wall = wall;
        wall.AddOpening(handler.createdOpening);
        handler.GenerateCreateDataObject();
    }
}
}
