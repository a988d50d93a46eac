using TMPro;
using UnityEngine;

namespace Walkthrough2D
{
	public class TMPVisibility : MonoBehaviour
	{
		public static TMPVisibility Instance => CameraController.self.textMeshHideController;

		/// <summary>
		/// Shared buffer reused by every call to avoid allocating. Each call overwrites it, so it
		/// holds only the latest source's corners.
		/// </summary>
		private static readonly Vector3[] corners = new Vector3[4];

		private TextMeshProUGUI[] _projectedTMPs;

		private TextMeshProUGUI[] projectedTMPs
		{
			get
			{
				// Looked up once and cached. Needs an active object named "ProjectedTMP" with at
				// least one TextMeshProUGUI child, and later changes to its children are not
				// picked up.
				if (_projectedTMPs == null)
				{
					var projectedTMPsParent = GameObject.Find("ProjectedTMP");
					_projectedTMPs = projectedTMPsParent.GetComponentsInChildren<TextMeshProUGUI>();
				}

				return _projectedTMPs;
			}
		}

		/// <summary>
		/// Computes the final font size by projecting 'sourceTMP' into screen space, at the given angle,
		/// and returning a font size relative to 'fontSizeMin' and 'fontSizeMax'.
		/// </summary>
		/// <returns>The text size ratio. Value '-1' denotes text did not fit world bounds (collapsed at 'fontSizeMin').</returns>
		/// <param name="fontSizeMin">Font size minimum.</param>
		/// <param name="fontSizeMax">Font size max.</param>
		/// <param name="sourceTMP">Source TMP.</param>
		/// <param name="viewingCamera">Viewing camera.</param>
		/// <param name="angle">Angle.</param>
		public float ComputeTextSizeRatio(float fontSizeMin, float fontSizeMax, TextMeshPro sourceTMP, Camera viewingCamera,
			float angle)
		{
			// Project the object bounds into screen space
			var rectTransform = sourceTMP.rectTransform;
			rectTransform.GetWorldCorners(corners);

			// Rotate the corners as desired
			var rot = Quaternion.Euler(0, angle, 0);
			// Quaternion multiplication rotates about the world origin, not about the text's own
			// centre.
			corners[0] = rot * corners[0];
			corners[1] = rot * corners[1];
			corners[2] = rot * corners[2];
			corners[3] = rot * corners[3];

			// The box is reduced to two world corners before projection, so the screen rectangle
			// comes from min and max only.
			FindMinMaxPosition(corners, out var min, out var max);

			max = viewingCamera.WorldToScreenPoint(max);
			min = viewingCamera.WorldToScreenPoint(min);

			var projectCenter = (min + max) * 0.5f;
			var projectSize = new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
			// Converts screen pixels into canvas units so sizeDelta matches the canvas scale.
			projectSize /= UIHelper.canvasScaleFactor;

			// Setup shadow text properties
			var projectedText = projectedTMPs[0];
			projectedText.text = sourceTMP.text;
			projectedText.enableWordWrapping = false;
			projectedText.enableAutoSizing = true;
			projectedText.fontSizeMin = fontSizeMin;
			projectedText.fontSizeMax = fontSizeMax;
			projectedText.overflowMode = TextOverflowModes.Overflow;

			// The next portion is to local match the text shadow to the target text
			var shadowRectTransform = projectedText.rectTransform;
			shadowRectTransform.anchorMax = rectTransform.anchorMax;
			shadowRectTransform.anchorMin = rectTransform.anchorMin;
			shadowRectTransform.pivot = rectTransform.pivot;
			shadowRectTransform.position = projectCenter;
			shadowRectTransform.sizeDelta = projectSize;

			// Both forces are needed in this order so that fontSize and isTextOverflowing reflect
			// the new rect within the same call.
			shadowRectTransform.ForceUpdateRectTransforms();
			projectedText.ForceMeshUpdate();

			if (!projectedText.isTextOverflowing)
			{
				// For example, min 10, max 30 and an auto-sized 20 give 0.5.
				return Mathf.InverseLerp(fontSizeMin, fontSizeMax, projectedText.fontSize);
			}

			return -1f;
		}

		private static void FindMinMaxPosition(Vector3[] points, out Vector3 min, out Vector3 max)
		{
			min = points[0];
			max = points[0];

			for (int i = 1; i < points.Length; i++)
			{
				min = Vector3.Min(points[i], min);
				max = Vector3.Max(points[i], max);
			}
		}
	}
}
