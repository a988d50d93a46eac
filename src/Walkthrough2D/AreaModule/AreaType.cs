/*
 * Defines an area type's name, measurement rules and fill and line appearance. The constructor
 * creates the material reference before calling SetFill, because SetFill writes into it.
 */
using UnityEngine;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
	public class AreaType
	{
		public string areaName;
		public MeasurementType measurementType;
		public string description;
		public int conflictIndex;
		public Color fillColor;
		public FillShading fillShading;

		public Color lineColor;
		public float linePixelThickness;

		public MaterialReference fillMaterialRef;

		public const float defaultFillAlpha = 0.85f;
		public const float defaultLineAlpha = 0.5f;

		public AreaType()
		{
			fillMaterialRef = new MaterialReference();
			SetFill(UITheme.scene_widgets.color, "None");
		}

		/// <summary>
		/// Whatever alpha the colour carries is replaced with 0.85. The shading is built from the
		/// fill name, and the material reference is set from its material id, the fill colour,
		/// black and the shading angle.
		/// </summary>
		public void SetFill(Color color, string fillName)
		{
			fillColor = color;
			fillColor.a = defaultFillAlpha;
			fillShading = new FillShading(fillName);
			fillMaterialRef.Set(fillShading.GetMaterialId(), fillColor, Color.black, fillShading.angle, null);
		}

		/// <summary>
		/// Alpha is always forced to 0.5.
		/// </summary>
		public void SetLineColor(Color color)
		{
			lineColor = color;
			lineColor.a = defaultLineAlpha;
		}
	}
}
