/*
 * Describes one dimension label: the endpoints of the measured segment, its screen position, a
 * readable angle, its state, the camera and the measurable. Initialize clears the cached length so
 * that it is recomputed from the new endpoints. MergeDimensionData joins two dimensions into one
 * that runs from the source start to the other end, placed at the length-weighted average
 * position, and keeps a flat list of the unmerged originals.
 */
using System;
using System.Collections.Generic;
using UI = UnityEngine.UI;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
	public sealed class DimensionMetaData
	{
		#region Initializers

		internal DimensionMetaData ()
		{
		}

		public DimensionMetaData (Vector3 _pos, Vector3 _startPt, Vector3 _endPt, float _angle, WalkthroughMeasurable _measurable, UnityEngine.Camera _camera, DimensionState _state)
		{
			Initialize (_pos, _startPt, _endPt, _angle, _measurable, _camera, _state);
		}

		public void Initialize (DimensionMetaData data)
		{
			Initialize (data.position, data.startPt, data.endPt, data.angle, data.measurable, data.camera, data.state);
		}

		public void Initialize (Vector3 position, Vector3 startPt, Vector3 endPt, float angle, WalkthroughMeasurable measurable,
		                        UnityEngine.Camera camera, DimensionState state)
		{
			// The list is replaced only when it is null or empty, so a non-empty merge list
			// survives re-initialization.
			if (mergedDimensionData == null || mergedDimensionData.Count == 0) {
				mergedDimensionData = new List<DimensionMetaData> ();
			}
			this.startPt = startPt;
			this.endPt = endPt;
			this.position = position;
			this.angle = ConvertToReadableAngle (angle);
			this.measurable = measurable;
			this.camera = camera;
			this.state = state;
			_length = null;
		}
		#endregion


		#region Vars
		public UnityEngine.Camera camera;
		public DimensionState state;
		Vector3 startPt;
		Vector3 endPt;
		public bool isMerged;
		float? _length;
		#endregion

		#region Calculated Vars
		public WalkthroughMeasurable measurable { get; private set; }
		public List<DimensionMetaData> mergedDimensionData;
		#endregion

		#region Accessors
		public Vector3 position {
			get;
			private set;
		}

		public Vector3 direction { get { return endPt - startPt; } }

		public float angle { get; private set; }

		public float length {
			get {
				// Caches the raw world distance; the unit conversion is applied again on every
				// read.
				_length = _length ?? (endPt - startPt).magnitude;
				return MonoSingleton<UnitConversionController>.Instance.GetConvertedValue ((float)_length);
			}
		}
		#endregion

		#region Methods
		public static DimensionMetaData MergeDimensionData (DimensionMetaData sourceDimension, DimensionMetaData otherDimension)
		{
			var source_length = sourceDimension.length;
			var other_length = otherDimension.length;
			// Example: source length 2 at x=0 and other length 6 at x=8 give (0·2 + 8·6)/8 = 6.
			var new_position = (sourceDimension.position * source_length
				+ otherDimension.position * other_length) / (source_length + other_length);
			var new_startPt = sourceDimension.startPt;
			var new_endPt = otherDimension.endPt;
			var new_angle = sourceDimension.angle;
			var new_measurable = sourceDimension.measurable;
			var newData = new DimensionMetaData (new_position, new_startPt, new_endPt, new_angle, new_measurable,
					                  sourceDimension.camera, sourceDimension.state);
			// Merged inputs contribute their own lists rather than themselves, so the list holds
			// only original dimensions.
			if (otherDimension.isMerged) {
				newData.mergedDimensionData.AddRange (otherDimension.mergedDimensionData);
			} else {
				newData.mergedDimensionData.Add (otherDimension);
			}
			if (sourceDimension.isMerged) {
				newData.mergedDimensionData.AddRange (sourceDimension.mergedDimensionData);
			} else {
				newData.mergedDimensionData.Add (sourceDimension);
			}
			return newData;
		}

		/// <summary>
		/// Takes the segment midpoint and projects it to the screen: start (0,0,0) and end (4,0,0)
		/// give (2,0,0) before projection.
		/// </summary>
		public void SetPosition (UnityEngine.Camera cam)
		{
			var direction = this.direction;
			float mag = direction.magnitude/2.0f;
			direction.Normalize ();
			position = (direction * mag) + startPt;
			position = cam.WorldToScreenPoint (position);
		}

		/// <summary>
		/// Adds 180 to angles whose magnitude is between 91 and 271 so the text is not upside down,
		/// for example 120 → 300.
		/// </summary>
		public static float ConvertToReadableAngle (float angle)
		{
			angle = Utils.StandardAngle (angle);
			if (Mathf.Abs(angle) <= 271 && Mathf.Abs(angle) >= 91) {
				angle += 180;
			}
			return angle;
		}
		#endregion
	}
}
