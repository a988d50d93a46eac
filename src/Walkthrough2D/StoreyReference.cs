/*
 * Wraps a storey in an entity whose core is the 3D storey GameObject, with a visibility component
 * and a separately assignable 2D view. The Storey overload passes no 2D view, so position cannot
 * be read until storey2D is set. AddSelectable registers touch, highlight and move handlers so the
 * storey is picked as a single item.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class StoreyReference : BaseComponent {
		public Vector3 position { get { return storey2D.transform.position; } }
		public GameObject storey2D { get; set; }
		public Storey storey { get; private set; }

		public static StoreyReference Create(Storey storey) {
			var storeyReference = Create(storey.gameObject, null);
			storeyReference.storey = storey;
			return storeyReference;
		}
		public static StoreyReference Create(GameObject storey3DView, GameObject storey2DView) {
			BaseEntity entity = BaseEntity.Create();
			var storeyReference = entity.cached.storeyReference = entity.AddComponent<StoreyReference>();
			storeyReference.storey2D = storey2DView;
			entity.cached.visible = entity.AddComponent<VisibleComponent>();
			entity.core.SetCore(storey3DView);
			return storeyReference;
		}

		public void AddSelectable(List<Selectable> selectableList, Camera viewingCamera, Material material, W2DStructure structure) {
			// Uses the structure's storey 2D object, not this instance's storey2D.
			GameObject storey2D = structure.storey.storey2D;
			var highlightStorey = new HighlighStorey(storey2D, structure.doors, structure.windows, material);
			var touchStorey = new TouchStorey(storey2D, viewingCamera);
			var selectable = entity.AddSelectable(touchStorey, highlightStorey);
			entity.AddSelectable(new MoveStorey(this, storey2D.transform));
			selectable.AllowMultiselect(false);
			// The selectable is appended only once, even across repeated calls.
			if (!selectableList.Contains(selectable)) {
				selectableList.Add(selectable);
			}
		}
	}
}
