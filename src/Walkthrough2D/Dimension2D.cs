/*
 * Shows a measured length as a pooled on-screen label whose position, style and padlock come from
 * a DimensionMetaData. Create takes a view from the DimensionGroup pool, finds its text children,
 * records its width, and calls Refresh, which places, rotates, offsets and styles the label. Each
 * frame, Update projects the stored worldPosition back to the screen and applies the wall offset
 * again. LateUpdate then hides the label when it is wider than the span it measures. The state
 * field chooses the colors, padlock and strikethrough through SetDimensionState.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using TMPro;
using System.Linq;

namespace Walkthrough2D
{
	public class Dimension2D : MonoBehaviour
	{
		#region Refresh
		public DimensionMetaData metaData;

		DimensionGroup dimensionGroup;
		public DimensionState state { get; private set; }

		/// <summary>
		/// OFFSET_FROM_WALL and LABEL_HEIGHT feed OffSetPosition; VISIBILTY_SCALE shrinks the label
		/// width before UpdateVisibility compares it with the measured span.
		/// </summary>
		static float OFFSET_FROM_WALL = 5;
		static float LABEL_HEIGHT = 35;
		static float VISIBILTY_SCALE = 0.85f;
		GameObject _dimension, _padlock;
		float width;

		public GameObject dimensionButton {
			get {
				// Looks up the child named "Dimension" on first access and reuses that cached
				// result afterwards.
				_dimension = _dimension ?? UIHelper.FindObject<RectTransform> (transform, "Dimension").gameObject;
				return _dimension;
			}
		}

		public GameObject padlockButton {
			get {
				_padlock = _padlock ?? UIHelper.FindObject<RectTransform> (transform, "Padlock").gameObject;
				return _padlock;
			}
		}

		TextMeshProUGUI unitText, errorText;

		Color _backgroundColor {
			get {
				return dimensionButton.GetComponent<UI.Image> ().color;
			}
			set {
				dimensionButton.GetComponent<UI.Image> ().color = value;
			}
		}

		Color _textColor {
			get {
				return unitText.color;
			}
			set {
				unitText.color = value;
			}
		}

		/// <summary>
		/// Order matters here: metaData and both text components must be set before Refresh,
		/// because SetDimensionState writes to unitText and errorText.
		/// </summary>
		public static Dimension2D Create (DimensionMetaData data, DimensionGroup dimensionGroup)
		{
			dimensionGroup.container.gameObject.SetActive (true);
			var dimension = dimensionGroup.RequestObject ();
			dimension.dimensionGroup = dimensionGroup;
			dimension.metaData = data;
			dimension.dimensionButton.AddComponent<FixedButton>();
			dimension.padlockButton.AddComponent<FixedButton>();
			dimension.transform.SetParent (dimensionGroup.container, false);
			dimension.unitText = dimension.GetTextComponent ("TMPro");
			dimension.errorText = dimension.GetTextComponent("TMPro_Error");
			// Width of the button's parent rect, used by UpdateVisibility as the space the label
			// needs.
			dimension.width = dimension.dimensionButton.transform.parent.GetComponent<RectTransform> ().rect.width;
			dimension.unitText.gameObject.SetActive (true);
			dimension.errorText.gameObject.SetActive (false);
			dimension.Refresh ();
			return dimension;
		}

		/// <summary>
		/// Refresh first sets the screen position, then offsets it and updates the state. It ends
		/// by storing worldPosition, which Update projects back to the screen every frame.
		/// </summary>
		void Refresh ()
		{
			transform.localScale = Vector3.one;
			transform.position = metaData.position;
			unitText.text = ScalarConversion.ShowAsUnit (metaData.length);
			SetRotation (metaData.angle);
			OffSetPosition ();
			UpdateDimensionState ();
			// metaData.position is in screen space (SetPosition projects it), so converting it to
			// world space lets the label follow the camera.
			worldPosition = metaData.camera.ScreenToWorldPoint (metaData.position);
		}

		public Dimension2D Refresh (DimensionMetaData data)
		{
			metaData = data;
			Refresh ();
			return this;
		}
		#endregion
		public void DestroySelf ()
		{
			dimensionGroup.DestroyObject (this);
		}

		public TextMeshProUGUI GetTextComponent (string textComponentName)
		{
			var content = gameObject.GetComponentsInChildren<Transform> (true).ToList ()
				.Find (x => x.name.Contains (textComponentName));
			return content.GetComponentInChildren<TextMeshProUGUI> ();
		}

		/// <summary>
		/// offsetAmount is 35/2 - 5 = 12.5, or 17.5 in FAILED_LOCK. The direction is turned to its
		/// perpendicular (z, 0, -x). For a direction (1,0,0) that is (0,0,-1), so local y drops by
		/// 12.5 and x stays the same.
		/// </summary>
		public void OffSetPosition ()
		{
			var localPos = transform.localPosition;
			var offsetAmount = LABEL_HEIGHT/2.0f;
            offsetAmount -= OFFSET_FROM_WALL;
			if (state == DimensionState.FAILED_LOCK) {
				offsetAmount += OFFSET_FROM_WALL;
			}

			//normalize our direction vector and rotate it 90 degrees
			// x -> z
			// z -> -x
			var direction = metaData.direction;
			direction.Normalize ();
			direction = new Vector3 (direction.z, 0f, (-direction.x));
			transform.localPosition = new Vector3 (direction.x != 0 ? localPos.x + (offsetAmount * direction.x) : localPos.x,
				direction.z != 0 ? localPos.y + (offsetAmount * direction.z) : localPos.y, 0f);
		}

		/// <summary>
		/// Only the z rotation gets the given angle; the other Euler arguments come from the
		/// current rotation quaternion.
		/// </summary>
		public void SetRotation (float angle)
		{
			var quaternion = base.gameObject.transform.rotation;
			base.gameObject.transform.rotation = Quaternion.Euler (quaternion.x, quaternion.y, angle); 
		}

		public Vector3 worldPosition;

		/// <summary>
		/// Starts from the state stored in metaData. A locked wall side that is not rise or run
		/// overrides it with LOCKED when the length matches and FAILED_LOCK when it does not.
		/// </summary>
		public void UpdateDimensionState ()
		{
			SetDimensionState (metaData.state);
			var wallSideMeasurable = metaData.measurable as WallsideMeasurable;
			if (wallSideMeasurable == null) {
				return;
			}
			var wallSide = wallSideMeasurable.wallSide;

			//locked
			if (wallSide.IsLocked () && !wallSideMeasurable.isRiseOrRun) {
				if (wallSide.MatchesLockedLength ()) {
					SetDimensionState (DimensionState.LOCKED);
				} else {
					SetDimensionState (DimensionState.FAILED_LOCK);
				}
			}
		}

		public void UnlockSideLength ()
		{
			var wallSideMeasurable = metaData.measurable as WallsideMeasurable;
			if (wallSideMeasurable == null) {
				return;
			}
			var wallSide = wallSideMeasurable.wallSide;
			// The undo action is opened before the unlock so that the unlock is part of it;
			// afterwards the sketcher's dimensions are flagged dirty.
			UndoAction.Open (UndoType.UnlockWall);
			wallSide.UnlockLength ();
			wallSideMeasurable.sketcher.isDimensionsDirty = true;
		}

		/// <summary>
		/// The state is stored even if both text components are missing. Every call clears the
		/// error text and strikethrough, so styling from an earlier FAILED_LOCK does not carry
		/// over. States not listed below only get that reset.
		/// </summary>
		public void SetDimensionState (DimensionState state)
		{
			this.state = state;

			if (unitText == null && errorText == null) {
				return;
			}

			errorText.gameObject.SetActive (false);
			unitText.fontStyle = TMPro.FontStyles.Normal;
            if (state == DimensionState.LOCKED) {
                _backgroundColor = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 0);
	            _textColor = Color.black;
	            SetPadlockVisibility (true);
			} else if (state == DimensionState.FAILED_LOCK) {
				var cam = CameraController.self;
				_backgroundColor = new Color (128f, 0, 0, 0);
				_textColor = UITheme.error_color.color;
				var wallSideMeasurable = metaData.measurable as WallsideMeasurable;
				if (wallSideMeasurable != null) {
					var wallSide = wallSideMeasurable.wallSide;
					var wallVec = wallSide.GetWallVec ();
					_textColor = UITheme.text_color.color;

					unitText.text = ScalarConversion.ShowAsDecimal (wallVec.GetLockedLength ());
					unitText.fontStyle = TMPro.FontStyles.Strikethrough;
					errorText.gameObject.SetActive (true);
					errorText.text = ScalarConversion.ShowAsUnit (metaData.length);
					errorText.color = UITheme.error_color.color;
				}
			} else if (state == DimensionState.NONE) {
				_backgroundColor = new Color (_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 0);
				var col = UITheme.text_color.color;
				col.a = 0.4f;
				_textColor = col;
				SetPadlockVisibility (false);
			} else if (state == DimensionState.SELECTED) {
				_backgroundColor = UIThemeBindExtension.Get_SELECTION_BackgroundNormal ();
				_textColor = Color.white;
				SetPadlockVisibility (false);
			}
		}

		/// <summary>
		/// Hides the label when width × canvas scale × 0.85 exceeds the on-screen span. For
		/// example, width 100 at scale 2 gives 170; a 1.5-unit wall at 100 pixels per unit spans
		/// 150, so the label is hidden. A null measurable, or one of another type, stays visible.
		/// </summary>
		void UpdateVisibility ()
		{
			var visible = true;
			var wallSideMeasurable = metaData.measurable as WallsideMeasurable;
			if (metaData.measurable != null) {
				if (wallSideMeasurable != null) {
					var actualSpan = wallSideMeasurable.wallSide.spanLength * ScalarConversion.WorldToPixel (metaData.camera);
					if (width * UIHelper.canvasScaleFactor * VISIBILTY_SCALE > actualSpan)
						visible = false;
				} else {
					var toolMeasurable = metaData.measurable as LineWidgetMeasurable;
					if (toolMeasurable != null && width * UIHelper.canvasScaleFactor * VISIBILTY_SCALE > toolMeasurable.lineWidget.GetLengthInScreenSpace(metaData.camera))
						visible = false;
				}
			}
			Show (visible);
		}

		/// <summary>
		/// The padlock is toggled only while LOCKED and the error text only while FAILED_LOCK. The
		/// button's image and APEXButton are disabled along with the text.
		/// </summary>
		public void Show (bool show)
		{
	        if (unitText == null)
	            return;

            unitText.gameObject.SetActive (show);
			if (state == DimensionState.LOCKED) {
				SetPadlockVisibility (show);
			}

			dimensionButton.GetComponent<UI.Image> ().enabled = show;
			dimensionButton.GetComponent<APEXButton> ().enabled = show;

			if ((errorText != null) && (state == DimensionState.FAILED_LOCK)) {
				errorText.gameObject.SetActive (show);
			}
		}

		/// <summary>
		/// The position is reset from worldPosition before offsetting, so the offset does not build
		/// up from frame to frame.
		/// </summary>
		void Update()
		{
			transform.position = metaData.camera.WorldToScreenPoint (worldPosition);
			OffSetPosition ();
		}

		/// <summary>
		/// Runs after every Update, so the visibility check sees this frame's camera and position.
		/// </summary>
		void LateUpdate ()
		{
			UpdateVisibility ();
		}

		public void SetPadlockVisibility (bool show)
		{
			padlockButton.SetActive (show);
		}
	}
}
