/*
 * Shows one length label for an opening, running from its world start point to its world end point
 * and placed at the midpoint in screen space. Create builds the view directly from fresh metadata.
 * Refresh rebuilds the metadata into that same view, so it needs Create to have run first. Destroy
 * removes the view through the dimension group.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class OpeningMeasureable : WalkthroughMeasurable
	{
		private SketchStructure _sketcher;
		private RawOpening _rawOpening;

        Dimension2D dimension2D;

		public Opening opening {
			get {
				return _rawOpening.opening;
			}
		}

		public OpeningMeasureable(
			SketchStructure sketcher,
			RawOpening rawOpening 
		)
		{
			this._sketcher = sketcher;
			this._rawOpening = rawOpening;
		}

		public void Create()
		{
			this.dimension2D = Dimension2D.Create(GenerateData(), _sketcher.dimensionGroup);
		}

		public void Destroy()
		{
			if(dimension2D != null)
			{
				_sketcher.dimensionGroup.DestroyObject(dimension2D);
			}
		}

		public void Refresh()
		{
			dimension2D.Refresh(GenerateData());
		}

		private DimensionMetaData GenerateData()
		{
			var startPt = _rawOpening.opening.GetWorldStartPt();
			var endPt = _rawOpening.opening.GetWorldEndPt();
			var dir = endPt - startPt;
			float magnitude = dir.magnitude / 2f;
			dir.Normalize();
			Vector3 midPosition = (dir * magnitude) + startPt;
			midPosition = _sketcher.camera.unityCamera.WorldToScreenPoint(midPosition);
			// The label angle is measured from world right to the opening's normalized direction.
			float angle = Utils.Angle(Vector3.right, dir);
			return new DimensionMetaData(
				midPosition,
				startPt, endPt,
				angle,
				this,
				_sketcher.camera.unityCamera,
				DimensionState.NORMAL);
		}
	}
}
