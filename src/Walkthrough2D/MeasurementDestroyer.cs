/*
 * Keeps track of the Vectrosity lines attached to a GameObject and destroys them together with its
 * child objects. GetOrAdd keeps a single component per GameObject.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

namespace Walkthrough2D
{
	class MeasurementDestroyer : MonoBehaviour
	{
		internal List<VectorLine> childLines = new List<VectorLine> ();

		public void AddLine (VectorLine line)
		{
			childLines.Add (line);
		}

		public void DestroyChildren ()
		{
			foreach (var line in childLines) {
				// Lines are detached first, so the child loop below no longer finds them and does
				// not destroy them a second time.
				line.rectTransform.SetParent (null);
			}
			VectorLine.Destroy (childLines);
			childLines.Clear ();
			foreach (Transform child in transform) {
				Utils.DestroyMeshes (child.gameObject, false, false);
				Destroy (child.gameObject);
			}
		}

		public List<VectorLine> GetChildLines ()
		{
			return childLines;
		}

		public static MeasurementDestroyer GetOrAdd (GameObject go)
		{
			var existing = go.GetComponent<MeasurementDestroyer> ();
			return existing != null ? existing : go.AddComponent<MeasurementDestroyer> ();
		}
	}
}
