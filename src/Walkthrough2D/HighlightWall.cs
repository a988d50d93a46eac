/*
 * Highlights a wall by cloning its GameObject as a child named "Highlight", raising it 0.3 on
 * local Y, and letting HighlightFinalize recolour the clone's parts. Hide has HighlightFinalize
 * destroy that child.
 */
using UnityEngine;

namespace Walkthrough2D{

	public sealed class HighlightWall : IHighlight{
		GameObject highlightable;

		HighlightFinalize defaultHighlight;

		public bool isHighlighted {
			get;
			private set;
		}


		internal HighlightWall( GameObject target ) {
			highlightable = target;
			defaultHighlight = new HighlightFinalize(target);
		}

		public void Show() {
			isHighlighted = true;
			if( highlightable == null )
				return;

			GameObject highlight = GameObject.Instantiate( highlightable );
			// This exact name is required, because HighlightFinalize finds the overlay by it.
			highlight.name = "Highlight";

			Transform parent = highlightable.transform;
			highlight.transform.parent = parent;

			PositionHighlightAndOffsetHigher( highlight.transform );

			defaultHighlight.Show();
		}

		static void PositionHighlightAndOffsetHigher(Transform highlight) {
			Vector3 localPos = Vector3.zero;
			localPos.y = 0.3f;
			highlight.localPosition = localPos;
		}

		public void Hide() {
			isHighlighted = false;

			defaultHighlight.Hide();
		}
	}
}
