/*
 * Pools Dimension2D label views. Create reuses queued inactive views before instantiating the
 * prefab, and Destroy deactivates a view and queues it again.
 */
namespace Walkthrough2D.Sketch {	
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public sealed class DimensionViewPool : SimPool<Dimension2D> {
		private Transform _viewContainer;
		public Transform viewContainer {
			get { return _viewContainer = _viewContainer ?? CameraController.self.dimensionsPanel.transform; }
		}

		public Dimension2D[] RequestViews() {
			var DV2Ds = new List<Dimension2D>();
			// Enumerates every child of the container that has a Dimension2D, inactive pooled
			// views included.
			foreach (Transform child in viewContainer) {
				var dv = child.GetComponent<Dimension2D>();
				if (dv != null) {
					DV2Ds.Add( dv );
				}
			}
			return DV2Ds.ToArray();
		}

		public override Dimension2D Create() {
			Dimension2D newDimensionView = null;
			// Dequeues until it gets a non-null view or HasPooledItem turns false. Unity objects
			// destroyed elsewhere compare equal to null and are dropped this way.
			while (newDimensionView == null && HasPooledItem) {
				newDimensionView = inactiveItems.Dequeue();
			}

			if (newDimensionView != null) {
				newDimensionView.gameObject.SetActive( true );
			}
			else {
				var newDimensionGO = GameObject.Instantiate( CameraController.self.prefabDimensionLabel );
				newDimensionView = newDimensionGO.AddComponent<Dimension2D>();
			}

			if (newDimensionView == null) {
				Debug.LogError( "Something went wrong with the creation" );
				return null;
			}

			activeItems.Add( newDimensionView );
			return newDimensionView;
		}

		public override bool Destroy( Dimension2D target ) {
			// Only active views are pooled, so a second Destroy on the same view returns false and
			// never queues it twice.
			if (target.gameObject.activeSelf) {
				activeItems.Remove( target );
				inactiveItems.Enqueue( target );
				target.gameObject.SetActive( false );
 				return true;
			}
			return false;
		}
	}
}
