/*
 * Builds a colour swatch button for each room and one shared palette tooltip, and applies the
 * chosen palette colour to a room. A room swatch click is expected to call Show with that room's
 * item. Show moves the palette next to the swatch and toggles it, and stores the item in
 * currentItem. A palette click then runs OnClickColor, which reads currentItem. OnClickColor
 * builds a new floor highlight in the 2D view, recolours the swatch, writes the colour and a lock
 * bit onto the room, and hides the palette. PreviewRoomColor.Create must run first, because it
 * builds colorPicker, which both methods use.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D.Preview {
	public class PreviewRoomColor : MonoBehaviour {
		public class RoomColorItem {
			public RoomReference room;
			public APEXButton roomButton;
			public Image image;
			public HighlightGameobject highlight;

			/// <summary>
			/// When applyHighlightOnly is true, no button or image is made and roomButton and image
			/// stay null. Such an item cannot go to Show, which reads roomButton, or to
			/// OnClickColor, which writes image.
			/// </summary>
			public static RoomColorItem Create( string name, Transform parent,
				RoomReference room, UnityAction<RoomColorItem> OnClickEvent = null, bool applyHighlightOnly = false ) {
				var item = new RoomColorItem();
				item.room = room;
				if (!applyHighlightOnly) {
					var rlsgo = RoomLabelSetting.CreateButton( name, parent, null );
					var button = rlsgo.transform.FindObject<APEXButton>( "ButtonColor" );
					var image = rlsgo.transform.FindObject<Image>( "IconColor" );
					item.roomButton = button;
					item.image = image;
					image.color = room.archRoom.roomColor;
					// The lambda captures this item, so each swatch reports its own room. A null
					// OnClickEvent leaves the button inert.
					button.onClick.AddListener( () => {
						if (OnClickEvent != null) {
							OnClickEvent( item );
						}
					} );
				}

				Vector3[] vertices = room.archRoom.floorObj.GetComponent<MeshFilter>().mesh.vertices;
				// A hidden floor or a floor mesh with no vertices is highlighted with
				// voidRoomColor instead of the room's own colour.
				if (room.archRoom.IsFloorHidden() || vertices.Length == 0) {
					item.highlight = new HighlightGameobject( room.view2D.GetGameObject(),
									W2DUtils.CreateUnlitMaterial( room.archRoom.voidRoomColor ) );
					item.highlight.Hide();
					item.highlight.Show();
					// Lifts the highlight holder 0.09 units along its local y axis.
					item.highlight.holder.transform.localPosition = new Vector3( 0f, 0.09f, 0f );
				}
				else {
					// White is treated as "no colour": no highlight is created for it.
					if (room.archRoom.roomColor != Color.white) {
						item.highlight = new HighlightGameobject( room.view2D.GetGameObject(),
										W2DUtils.CreateUnlitMaterial( room.archRoom.roomColor ) );
						item.highlight.Hide();
						item.highlight.Show();
						item.highlight.holder.transform.localPosition = new Vector3( 0f, 0.09f, 0f );
					}
					else { 
						if (item.highlight != null) {
							item.highlight.Hide();
						}
					}
				}

				return item;
			}
		}

		public UnityAction<Color> OnClickColorEvent;
		public ToolTipColorPicker colorPicker;
		/// <summary>
		/// Order gives the order of the palette buttons, and the count sizes the tooltip grid: 10
		/// colours give 3 rows. The first entry is white, which OnClickColor treats as clearing the
		/// highlight.
		/// </summary>
		public Color[] availableColor = new Color[] {
		   new Color(1, 1, 1),
		   new Color(0, 0, 0, 1f),
		   new Color(0.9843137f, 0.96862745f, 0.87058824f),
		   new Color(0.78039217f, 0.6862745f, 0.5529412f),
		   new Color(0.972549f, 0.9137255f, 0.68235296f),
		   new Color(0.8980392f, 0.7058824f, 0.5372549f),
		   new Color(0.69411767f, 0.8509804f, 0.88235295f),
		   new Color(0.7137255f, 0.8235294f, 0.62352943f),
		   new Color(0.76862746f, 0.76862746f, 0.76862746f),
		   new Color(0.7411765f, 0.78431374f, 0.72156864f),
	   };

		public static PreviewRoomColor Create( Transform parent ) {
			var rp = parent.gameObject.AddComponent<PreviewRoomColor>();
			// The tooltip is sized from the palette length before the buttons are added to it.
			rp.colorPicker = ToolTipColorPicker.Create( parent, rp.availableColor.Length );
			rp.CreateButtons();
			return rp;
		}
		private void CreateButtons() {
			// Each button receives the delegate value as it is at this moment, including
			// OnClickColor. Handlers added to OnClickColorEvent later are not seen by these
			// buttons.
			OnClickColorEvent += OnClickColor;
			Transform tooltip = colorPicker.rectToolTip.transform;
			for (int i = 0; i < availableColor.Length; i++) {
				ToolTipColorPicker.CreateColorButtons( tooltip, availableColor[ i ], OnClickColorEvent );
			}
		}

		public RoomColorItem currentItem;
		private RoomColorItem prevItem;
		/// <summary>
		/// Toggles the panel, so clicking the same swatch twice closes it. Trace: while open for
		/// room A, clicking B first deactivates the panel, then the prevItem check reactivates it,
		/// so it stays open at B.
		/// </summary>
		public void Show( RoomColorItem item ) {
			bool state = colorPicker.toolTipPanel.gameObject.activeSelf;
			colorPicker.toolTipPanel.gameObject.SetActive( !state );

			float padding = 15f;
			float xPadding = 25f;
			Vector2 sourcePos = item.roomButton.transform.position;
			// Offsets the palette 25 units left and 15 down from the swatch.
			Vector2 targetPos = new Vector2( sourcePos.x - xPadding, sourcePos.y - padding );
			colorPicker.rectToolTip.transform.position = targetPos;

			Vector2 anchoredPos = colorPicker.rectToolTip.anchoredPosition;
			// If the panel would sit lower than its own height, it is pushed up past it. With
			// height 210, y 100 becomes 100 + 210 + 30 = 340.
			if (anchoredPos.y < colorPicker.rectToolTip.sizeDelta.y) {
				anchoredPos.y += colorPicker.rectToolTip.sizeDelta.y + padding * 2f;
			}

			colorPicker.rectToolTip.anchoredPosition = anchoredPos;
			currentItem = item;

			if (prevItem != null
				&& prevItem != currentItem
				&& state) {
				colorPicker.toolTipPanel.gameObject.SetActive( true );
			}
			prevItem = currentItem;
		}

		public void Hide() {
			colorPicker.toolTipPanel.gameObject.SetActive( false);
		}

		/// <summary>
		/// Relies on currentItem set by Show. A new HighlightGameobject is built on each pick; for
		/// white it is only hidden, never shown.
		/// </summary>
		public void OnClickColor( Color color ) {
			currentItem.highlight = new HighlightGameobject( currentItem.room.view2D.GetGameObject(),
									W2DUtils.CreateUnlitMaterial( color ) );
			currentItem.highlight.Hide();
			if (color != Color.white) { 
				currentItem.highlight.Show();
				currentItem.highlight.holder.transform.localPosition = Vector3.zero + new Vector3( 0f, 0.09f, 0f );
			}

			currentItem.image.color = color;
			ArchRoom room = currentItem.room.archRoom;
			room.roomColor = color;
			room.SetLockBit( ArchRoom.LockMask.PreviewColor );
			Hide();
		}
	}

	/// <summary>
	/// Wraps a palette prefab. rectToolTip is the grid panel whose size and position are set;
	/// toolTipPanel is the root that gets activated and deactivated.
	/// </summary>
	public class ToolTipColorPicker {
		public RectTransform rectToolTip;
		public Transform toolTipPanel;

		private const float DEFAULT_WIDTH = 275f;
		private const float DEFAULT_HEIGHT = 210f;
		private const int DEFAULT_PADDING = 15;
		private const float DEFAULT_SPACING = 15;
		private const float DEFAULT_BUTTONSIZE = 50f;
		
		public static ToolTipColorPicker Create( Transform parent, int itemSize = 0 ) {
			bool useDefaultSize = itemSize == 0;
			float height = DEFAULT_HEIGHT;
			if (!useDefaultSize) {
				int width = 4;
				// Rows are itemSize divided by 4 columns, rounded up. For 10 items, 2 + 1 = 3
				// rows, giving height 3*50 + 30 + 2*15 = 210. The default width 275 fits 4 cells:
				// 4*50 + 3*15 + 30.
				int floorResult = itemSize / width;
				int modResult = itemSize % width == 0 ? 0 : 1;
				int totalHeightItem = floorResult + modResult;
				height = totalHeightItem * DEFAULT_BUTTONSIZE + ( DEFAULT_PADDING * 2f ) + ( ( totalHeightItem - 1) * DEFAULT_SPACING);		
			}
			return Create( parent, new Vector2( DEFAULT_WIDTH, height ), DEFAULT_PADDING,
				DEFAULT_SPACING, DEFAULT_BUTTONSIZE );
		}

		public static ToolTipColorPicker Create( Transform parent, Vector2 gridSize, 
			int padding, float spacing, float cellSize ) {
			GameObject body = GameObject.Instantiate( Resources.Load<GameObject>( "UI_v2/DraggableUI/RoomLabelSetting/ToolTipColorPicker" ) );
			body.transform.SetParent( parent );
			body.transform.localScale = Vector3.one;
			// As the last sibling it renders above the other UI under the parent.
			body.transform.SetAsLastSibling();

			RectTransform panel = body.transform.FindObject<RectTransform>( "ToolTipPanel" );
			var gridSetting = panel.GetComponent<GridLayoutGroup>();

			panel.sizeDelta = gridSize;
			gridSetting.padding = new RectOffset( padding, padding, padding, padding );
			gridSetting.cellSize = Vector2.one * cellSize;
			gridSetting.spacing = Vector2.one * spacing;

			var tooltip = new ToolTipColorPicker();
			tooltip.rectToolTip = panel;
			tooltip.toolTipPanel = body.transform;
			// Starts hidden; Show activates it.
			body.SetActive( false );

			return tooltip;
		}

		public static void CreateColorButtons( Transform parent, Color color, UnityAction<Color> OnClickColor = null ) {
			var newButton = GameObject.Instantiate( Resources.Load <GameObject>( "UI_v2/DraggableUI/RoomLabelSetting/DefaultColorButton" ) );
			newButton.transform.SetParent( parent );
			newButton.transform.localScale = Vector3.one;

			newButton.GetComponent<Image>().color = color;
			// Each button's lambda captures its own colour and passes it to the callback.
			newButton.GetComponent<APEXButton>().onClick.AddListener( () => {
				if (OnClickColor != null) {
					OnClickColor.Invoke( color );
				}
			} );
		}
	}
}
