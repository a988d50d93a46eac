/*
 * Extensions that make a wall's 2D view selectable and measurable. AddSelectableOnWallReference
 * adds touch through the 3D wall and the 2D view's collider, a highlight on the 2D wall and a
 * "Wall" menu entry, then binds the wall's scene element. It returns null when the wall has no 2D
 * view, and AddSelectableWallOnStructure relies on that to skip registration. AddMeasureView
 * reuses an existing MeasureView and replaces its measurable.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public static class WallReferenceExtension {
		public static Selectable AddSelectableOnWallReference(this WallReference wall,
			Camera camera) {
			if (wall.wall2D == null) {
				return null;
			}
			var wallSelectable = wall.entity.AddSelectable(
				new TouchWall(wall.entity.core.gameObject.GetComponent<Wall>(), camera,
					wall.wall2D.GetGameObject().GetComponent<Collider>()),
				new HighlightWall(wall.createdWall));
			wall.entity.AddSelectable(new ObjectAccordionInfo("Wall", SelectionGroupType.SKETCHWALL));
			wallSelectable.SetElement(SceneTrackers.GetWall(wall.wall));
			return wallSelectable;
		}

		public static void AddSelectableWallOnStructure(this WallReference wallref, W2DStructure sketcher) {
			// Touch is tested with the structure camera's Unity camera.
			var selectable = wallref.AddSelectableOnWallReference(sketcher.camera.unityCamera);
			if (selectable != null) {
				sketcher.selectables.Add(selectable);
			}
		}


		public static void AddMeasureView(this WallReference wallref, W2DStructure structure) {
			var measureView = wallref.entity.GetComponent<MeasureView>() ??
												wallref.entity.AddComponent<MeasureView>();
			// Any earlier measurable is replaced by a new one bound to this structure.
			measureView.measurable = new WallMeasurable(wallref, structure);
		}
	}
}
