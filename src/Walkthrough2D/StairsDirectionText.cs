/*
 * Places a flat text label just beyond one end of a stairway, sized to the stair's width and
 * turned to match its direction. SetRenderingData only stores the values and raises a flag.
 * Refresh creates the holder and text object on first use, then applies stored data once for each
 * SetRenderingData call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D
{
	public class StairsDirectionText : ViewRefresher
	{
		const float LENGTH = 0.35f;

		public GameObject createdView { get; private set; }

		GameObject textHolder;
		RectTransform textTransform;
		TextMeshPro textMeshPro;
		bool hasNewRenderData;

		Transform parent;
		Color color;
		string text;
		float width;
		Vector3 startPt, nextPt;
		Vector3 delta;

		public Vector2 textBoundSize { get; private set; }

		public StairsDirectionText()
		{
			hasNewRenderData = false;
		}

		public void SetRenderingData(GameObject parent, Vector3 startPt, Vector3 nextPt, float width, Vector3 delta, string text, Color color)
		{
			this.parent = parent.transform;
			this.color = color;
			this.text = text;
			this.width = width;
			this.delta = delta;
			this.startPt = startPt;
			this.nextPt = nextPt;
			hasNewRenderData = true;
		}

		public void Refresh()
		{
			InitializeHolders();
			ApplyUpdate();
		}

		void InitializeHolders()
		{
			// The holder and renderer are created only while the fields are still null, so later
			// refreshes reuse them.
			textHolder = textHolder ?? GenerateHolder(parent);
			textTransform = textTransform ?? GenerateTextRenderer(text, color);
		}

		private void ApplyUpdate()
		{
			if (!hasNewRenderData) return;
			hasNewRenderData = false;
			textMeshPro.text = text;
			// This must be set before SetTransform, which copies it into sizeDelta.
			textBoundSize = new Vector2(width, LENGTH);
			SetTransform(startPt, nextPt);
			SetRotation(delta);
		}
		private GameObject GenerateHolder(Transform textParent)
		{
			var holder = createdView = new GameObject("TextHolder");
			W2DUtils.SetParentAndFollow(holder.transform, textParent);
			// Turning 90 degrees about X lays the text's XY plane onto the horizontal XZ plane.
			holder.transform.Rotate(90f, 0f, 0f);
			return holder;
		}
		private RectTransform GenerateTextRenderer(string text, Color color)
		{
			var holder = new GameObject("DirectionText");
			textMeshPro = holder.AddComponent<TextMeshPro>();
			textMeshPro.fontSizeMin = 2;
			textMeshPro.fontSizeMax = 4;
			textMeshPro.enableAutoSizing = true;
			textMeshPro.alignment = TextAlignmentOptions.Center;
			textMeshPro.color = color;
			textMeshPro.enableWordWrapping = true;
			return textMeshPro.rectTransform;
		}

		void SetTransform(Vector3 start, Vector3 nextPt)
		{
			if (Utils.AlmostEqual(start, nextPt, 0.001f)) return;
			var dir = (start - nextPt).normalized;
			textTransform.SetParent(textHolder.transform);
			textTransform.localRotation = Quaternion.identity;
			// dir points from nextPt back to start, so the label sits 0.35 units beyond the start
			// end; for example, start (0,0,0) and next (0,0,1) put it at (0,0,-0.35).
			textTransform.position = start + dir * LENGTH;
			textTransform.sizeDelta = textBoundSize;
		}

		void SetRotation(Vector3 delta)
		{
			if (Utils.AlmostZero(delta.x, 0.001f) && Utils.AlmostZero(delta.z, 0.001f)) return;
			var rot = Mathf.Atan2(delta.z, delta.x) * Mathf.Rad2Deg;
			if (rot < 0) rot += 360;
			// Angles above 179 degrees get another 180. For example, delta (0,0,-1) gives -90,
			// then 270, then 450, which is the same turn as 90.
			if (rot > 179f) rot += 180f;
			textTransform.transform.Rotate(new Vector3(0, 0, rot));
		}
	}
}
