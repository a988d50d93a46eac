/*
 * Highlights a sprite-based 2D object by cloning the sprite's GameObject as a child named
 * "Highlight", raised slightly above the original. Shown and hidden state is delegated to a
 * HighlightFinalize built with SVGObjectController.highlight. Show replaces any earlier clone.
 * Hide only calls the finalizer and leaves the clone in place.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Walkthrough2D {
	public sealed class HighlightObject2D : IHighlight {
		SpriteRenderer renderer;
		Transform targetTransform;

		HighlightFinalize defaultHighlight;
		public bool isHighlighted { get { return defaultHighlight.isHighlighted; } }

		GameObject highlightHolder;

		public HighlightObject2D(SpriteRenderer spriteRenderer) {
			targetTransform = spriteRenderer.transform;
			renderer = spriteRenderer;
			defaultHighlight = new HighlightFinalize(spriteRenderer.gameObject, SVGObjectController.highlight);
		}

		public void Hide() {
			defaultHighlight.Hide();
		}

		public void Show() {
			if (highlightHolder != null) {
				// Removing the previous clone keeps at most one "Highlight" copy per object across
				// repeated Show calls.
				Object.DestroyImmediate(highlightHolder);
			}
			highlightHolder = Object.Instantiate(renderer.gameObject);
			highlightHolder.gameObject.name = "Highlight";
			var holderTransform = highlightHolder.transform;
			holderTransform.SetParentAndFollow(targetTransform);

			// Moves the clone 0.1 units along its own Y axis so it sits above the source sprite,
			// then resets its local rotation.
			holderTransform.Translate(new Vector3(0, 0.1f, 0));
			holderTransform.localRotation = Quaternion.identity;
			defaultHighlight.Show();
		}
	}
}
