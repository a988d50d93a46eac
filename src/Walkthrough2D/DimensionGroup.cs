/*
 * Holds one group's DimensionMetaData set together with the pool of Dimension2D views that display
 * them. The data is exposed as an array that is built lazily and cached until Add, Remove or Clear
 * invalidates it. Views are taken from and returned to a DimensionViewPool. The direct children of
 * each live view are tracked so that IsDimension can tell whether a GameObject belongs to an
 * active label.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using Walkthrough2D.Sketch;
using UI=UnityEngine.UI;

namespace Walkthrough2D
{
	public sealed class DimensionGroup
	{
		/// <summary>
		/// A HashSet, so adding the same instance twice has no effect.
		/// </summary>
		HashSet<DimensionMetaData> _dimensionSet = new HashSet<DimensionMetaData> ();
		DimensionMetaData[] _dimensionArray;

		/// <summary>
		/// Rebuilt on the first read after a change, in HashSet enumeration order. Until the next
		/// change, every caller receives the same array instance.
		/// </summary>
		public DimensionMetaData[] dimensions {
			get {
				if (_dimensionArray == null) {
					_dimensionArray = new DimensionMetaData[_dimensionSet.Count];
					_dimensionSet.CopyTo (_dimensionArray, 0);
				}
				return _dimensionArray;
			}
		}

		public DimensionMetaData GenerateData ()
		{
			var metaData = new DimensionMetaData ();
			Add (metaData);
			return metaData;
		}

		public void Remove (DimensionMetaData data)
		{
			_dimensionSet.Remove (data);
			RequestArrayRefresh ();
		}

		public void Add (DimensionMetaData data)
		{
			_dimensionSet.Add (data);
			RequestArrayRefresh ();
		}

		public void Clear ()
		{
			_dimensionSet.Clear ();
			RequestArrayRefresh ();
		}

		void RequestArrayRefresh ()
		{
			_dimensionArray = null;
		}

		#region Dimension View Pool
		DimensionViewPool pool = new DimensionViewPool ();

		public Dimension2D RequestObject ()
		{
			var new_2DDimension = pool.Create ();
			AddRemoveChildObject (new_2DDimension.transform, true);
			return new_2DDimension;
		}

		public void DestroyObject (Dimension2D view)
		{
			AddRemoveChildObject (view.transform, false);
			pool.Destroy (view);
		}

		HashSet<GameObject> activeDimensionObjects = new HashSet<GameObject> ();

		/// <summary>
		/// Tracks only the immediate children of the view, not the view itself or deeper
		/// descendants.
		/// </summary>
		void AddRemoveChildObject (Transform parent, bool add)
		{
			var childCount = parent.childCount;
			for (int i = 0; i < childCount; i++) {
				var childGo = parent.GetChild (i).gameObject;
				if (add) {
					activeDimensionObjects.Add (childGo);
				}
				else {
					activeDimensionObjects.Remove (childGo);
				}
			}
		}

		public bool IsDimension (GameObject go)
		{
			return activeDimensionObjects.Contains (go);
		}

		public Dimension2D[] views {
			get {
				return pool.RequestViews ();
			}
		}

		public Transform container {
			get {
				return pool.viewContainer;
			}
		}
		#endregion
	}
}
