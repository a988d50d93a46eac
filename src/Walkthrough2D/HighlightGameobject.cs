/*
 * Builds a highlight overlay for any GameObject. Show copies every mesh and TextMeshPro label
 * under the target into a new child named "Highlight", raised slightly above it, and then lets
 * HighlightFinalize find that child by name and recolour or re-material its parts. Hide asks
 * HighlightFinalize to destroy the child again. A null target at construction leaves the transform
 * and finalizer unset, so Show then does nothing and Hide only clears the flag.
 */
using UnityEngine;

namespace Walkthrough2D{

	public sealed class HighlightGameobject : IHighlight {
		HighlightFinalize defaultHighlight;

		GameObject target;
		Transform targetTransform;
		GameObject highlightHolder;

		public bool isHighlighted {
			get;
			private set;
		}

		public GameObject holder { get { return highlightHolder; } }



		///////////////////////////////////////////////////////////////////////////////////
		// Constructor
		///////////////////////////////////////////////////////////////////////////////////
		internal HighlightGameobject(GameObject go, Material highlightMaterial = null ) {
			target = go;
			if( target == null )
				return;

			targetTransform = go.transform;
			defaultHighlight = new HighlightFinalize( target, highlightMaterial );
		}



		///////////////////////////////////////////////////////////////////////////////////
		// API
		///////////////////////////////////////////////////////////////////////////////////
		public void Show() {
			if( targetTransform == null )
				return;

			// Removes the overlay from an earlier Show, so repeated calls don't stack copies.
			if( highlightHolder != null )
				Object.DestroyImmediate( highlightHolder );

			isHighlighted = true;

			MeshFilter[] filters = targetTransform.GetComponentsInChildren<MeshFilter>();

			highlightHolder = new GameObject("Highlight");
			highlightHolder.transform.SetParentAndFollow(  targetTransform );
			// Lifts the overlay 0.1 on local Y so the copies draw above the originals.
			highlightHolder.transform.localPosition = Vector3.zero + new Vector3( 0f, 0.1f, 0f );

			foreach( MeshFilter filter in filters ) {
				// Each copy gets a bare MeshRenderer with no material; HighlightFinalize assigns
				// the highlight material to it later.
				GameObject holder = new GameObject();
				holder.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
				holder.AddComponent<MeshRenderer>();
				holder.transform.SetParentAndFollow( highlightHolder.transform );
			}

			TMPro.TextMeshPro[] labels = targetTransform.GetComponentsInChildren< TMPro.TextMeshPro>();
			foreach( TMPro.TextMeshPro label in labels ) {
				GameObject holder = GameObject.Instantiate( label.gameObject );
				holder.transform.SetParent( highlightHolder.transform);
				holder.transform.position = label.transform.position;
				holder.transform.rotation = label.transform.rotation;
				// Labels go one unit up in world space, above the mesh copies.
				holder.transform.Translate( Vector3.up*1f, Space.World);

			}

			defaultHighlight.Show();
		}

		public void Hide() {
			isHighlighted = false;

			if( defaultHighlight != null )
				defaultHighlight.Hide();
		}
	}

}
