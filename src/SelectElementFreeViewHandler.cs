/*
 * A ScriptableObject-configured select view that builds a grid of AccordionUI view instances from
 * four serialized arrays of item refs. GenerateMainContent makes one cell per item across all
 * arrays. Each ref then creates its variable data and view in the cell at its index. The view is
 * stored in a map keyed by shown name. Every view's change is forwarded through one multicast
 * delegate with this handler as sender, and outside callbacks join through AddListener. The
 * handler also rotates the wall thickness icons to follow the wall's on-screen direction and
 * records that orientation in a static flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using AccordionUI;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "SelectElementViewHandler", menuName = "Select Elements/Free Test", order = 100)]
public class SelectElementFreeViewHandler : SelectElementViewHandler {

	/// <summary>
	/// index picks the grid cell. showName becomes the map key, so it must be unique across all
	/// four arrays, because Dictionary.Add throws on a duplicate.
	/// </summary>
	public abstract class BaseItemRef {
		public string showName;
		public string viewerKey;
		public int index;

		/// <summary>
		/// The base data gets empty generic data and view nodes, which subclasses replace or
		/// extend.
		/// </summary>
		public virtual VariableViewData CreateDrawableVariableData() {
			VariableViewData varData = new VariableViewData();
			varData.SetShownName(showName);
			varData.SetVariableViewer(viewerKey);
			varData.dataValueNode = DataNode.Create("DATA_VALUE_NODE");
			varData.viewNode = DataNode.Create("VIEW_NODE");

			return varData;
		}
	}

	[Serializable] public class ToggleItemRef : BaseItemRef {
		public override VariableViewData CreateDrawableVariableData() {
			var varData = base.CreateDrawableVariableData();
			// The generic data node is swapped for a bool node that starts false.
			varData.dataValueNode = BoolNode.CreateBoolNode("ToggleData", false);
			return varData;
		}
	}

	[Serializable] public class SliderItemRef : BaseItemRef {
		public VAR_TYPE type;
		public float min = 1;
		public float max = 5;

		/// <summary>
		/// This does not call the base. It builds its own variable with an empty key, then replaces
		/// the view node with slider data holding min and max, which default to 1 and 5.
		/// </summary>
		public override VariableViewData CreateDrawableVariableData() {
			var varData = GenerateDrawableVariable("", viewerKey, type);
			varData.viewNode = SliderViewTemplate.CreateViewData(min, max);

			return varData;
		}

		private VariableViewData GenerateDrawableVariable(string varKey, string drawer, VAR_TYPE varType) {
			VariableViewData drawableVariable = new VariableViewData();
			drawableVariable.varData.type  = varType;
			drawableVariable.SetShownName(showName).SetVariableViewer(drawer);

			// FLOAT and INT variables start at -1. Any other type leaves dataValueNode null.
			DataNode data = null;
			if(varType == VAR_TYPE.FLOAT) { data = FloatNode.CreateFloatNode(varKey, -1f); }
			else if(varType == VAR_TYPE.INT) { data = IntNode.CreateIntNode(varKey, -1); }

			drawableVariable.dataValueNode = data;

			return drawableVariable;
		}
	}

	[Serializable] public class RadioButtonsItemRef : BaseItemRef {
		public string[] gridItemIcons;
		public string unit;
		public TouchScreenKeyboardType type;
		public InputField.ContentType contentType = InputField.ContentType.Alphanumeric;

		public override VariableViewData CreateDrawableVariableData() {
			var drawableVariable = base.CreateDrawableVariableData();
			InputFieldTemplate.SetViewWithUnit(drawableVariable.viewNode, unit);
			InputFieldTemplate.SetTouchKeyboardType(drawableVariable.viewNode, type);
			InputFieldTemplate.SetInputFieldContentType(drawableVariable.viewNode, contentType);
			// Icon names are stored as a child of the view node under "grid_item_icons".
			drawableVariable.viewNode.AddChild(DataNode<string[]>.CreateDataNode("grid_item_icons", gridItemIcons));

			return drawableVariable;
		}
	}

	[Serializable] public class InputFieldItemRef : BaseItemRef {
		public string unit;
		public TouchScreenKeyboardType type;
		public InputField.ContentType contentType = InputField.ContentType.Alphanumeric;

		public override VariableViewData CreateDrawableVariableData() {
			var drawableVariable = base.CreateDrawableVariableData();
			InputFieldTemplate.SetViewWithUnit(drawableVariable.viewNode, unit);
			InputFieldTemplate.SetTouchKeyboardType(drawableVariable.viewNode, type);
			InputFieldTemplate.SetInputFieldContentType(drawableVariable.viewNode, contentType);
			return drawableVariable;
		}
	}

	/// <summary>
	/// Keyed by shown name. GenerateMainContent fills it and CleanContents empties it.
	/// </summary>
	public Dictionary<string, ViewInstance> viewInstanceMap {
		get { return _viewInstanceMap; }
	}

	[SerializeField] public InputFieldItemRef[] inputFieldItemRef;
	[SerializeField] public RadioButtonsItemRef[] radioButtonsItemRefArray;
	[SerializeField] public ToggleItemRef[] toggleItems;
	[SerializeField] public SliderItemRef[] sliderItems;

	private Dictionary<string, ViewInstance> _viewInstanceMap = new Dictionary<string, ViewInstance>();

	public delegate void ViewInstanceChanged(SelectElementFreeViewHandler viewHandler, Component uiElement, VariableViewData drawableVariable);
	/// <summary>
	/// One multicast delegate serves every view instance in this handler.
	/// </summary>
	private ViewInstanceChanged _onViewInstanceValueChanged;

	/// <summary>
	/// Cells are created first, one per item in all arrays, so each ref's index must be below that
	/// total. Example: 2 input fields, 1 radio group, no toggles and 3 sliders give 6 cells,
	/// indices 0 to 5. Items are placed in the order input fields, radio groups, toggles, sliders,
	/// after the map is cleared.
	/// </summary>
	protected override RectTransform GenerateMainContent() {
		var grid = GenerateGrid(mcCellSize, mcCellSpacing, mcPadding);
		deployedContents[0] = grid;

		var totalItems = GetTotalItemLength();
		grid.AddContents(totalItems);

		_viewInstanceMap.Clear();

		BaseItemRef[] items = inputFieldItemRef;
		AddItemsInGridAndViewInstancesArray(items, grid);

		items = radioButtonsItemRefArray;
		AddItemsInGridAndViewInstancesArray(items, grid);

		items = toggleItems;
		AddItemsInGridAndViewInstancesArray(items, grid);

		items = sliderItems;
		AddItemsInGridAndViewInstancesArray(items, grid);

		return grid.transform as RectTransform;
	}

	private void AddItemsInGridAndViewInstancesArray(BaseItemRef[] itemRefs, SelectElementGrid grid, Action<ViewInstance> onCreateDel = null) {
		if(itemRefs == null) { return; }

		int len = itemRefs.Length;
		BaseItemRef itemRef;
		for(int i = 0; i < len; i++) {
			itemRef = itemRefs[i];
			// The grid indexer returns null for an out-of-range index, so .content would then
			// throw.
			RectTransform gridItem = grid[itemRef.index].content;
			ViewInstance viewInstance = AccordionViewInstanceManager.Instance.CreateViewInstance(gridItem, itemRef.CreateDrawableVariableData());
			onCreateDel?.Invoke(viewInstance);

			RectTransform viewRect = viewInstance.view.transform as RectTransform;
			// The view is stretched to fill its cell, with zero offsets on both corners.
			UIHelper.ChangeAnchor(viewRect, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
			UIHelper.SetRectOffsetMax(viewRect, Vector2.zero);
			UIHelper.SetRectOffsetMin(viewRect, Vector2.zero);

			// The delegate is read when the event fires, so listeners added after creation still
			// receive changes.
			viewInstance.AddListener((Component uiElement, VariableViewData drawableVariable) => {
				if(_onViewInstanceValueChanged != null) {
					_onViewInstanceValueChanged(this, uiElement, drawableVariable);
				}
			});

			// Add throws ArgumentException if two items share a shown name.
			_viewInstanceMap.Add(viewInstance.drawableVariable.shownName, viewInstance);
		}
	}

	/// <summary>
	/// The total covers all four arrays. toggleItems and sliderItems may be null, in which case
	/// they count as zero.
	/// </summary>
	private int GetTotalItemLength() {
		int totalItems = 0;

		BaseItemRef[] itemRefs = radioButtonsItemRefArray;
		totalItems += itemRefs.Length;

		itemRefs = inputFieldItemRef;
		totalItems += itemRefs.Length;

		if(toggleItems != null) {
			totalItems += toggleItems.Length;
		}

		if(sliderItems != null) {
			totalItems += sliderItems.Length;
		}

		return totalItems;
	}

	public void AddListener(ViewInstanceChanged del) {
		_onViewInstanceValueChanged += del;
	}

	public void RemoveListener(ViewInstanceChanged del) {
		_onViewInstanceValueChanged -= del;
	}

	public override void RemoveAllListeners() {
		base.RemoveAllListeners();
		// This drops every subscriber, including OnWallResizeValueChanged.
		_onViewInstanceValueChanged = null;
	}

	public override void CleanContents() {
		base.CleanContents();
		foreach(var viewInstance in _viewInstanceMap.Values) {
			// The keycode interface is removed before the view is destroyed.
			if(viewInstance is IAllowKeycode) { (viewInstance as IAllowKeycode).RemoveKeycodeInterface(); }
			Destroy(viewInstance.view);
		}
		_viewInstanceMap.Clear();
	}

	#region Wall Thickness Resize Helpers
	/// <summary>
	/// Static, so it is shared by all handlers and reflects the last call to
	/// UpdateWallThicknessIcons.
	/// </summary>
	public static bool isWallUIOnNormalAnchor { get; private set; }

	public void UpdateWallThicknessIcons(Wall wall) {
		if(wall == null) { return; }

		RadioButtonsViewInstance thicknessViewInstance = viewInstanceMap["Wall Thickness"] as RadioButtonsViewInstance;
		var camera = CameraController.self.GetCamera();

		var p0 = camera.WorldToScreenPoint(wall.startPt);
		var p1 = camera.WorldToScreenPoint(wall.endPt);

		// The angle is taken from the wall's screen-space direction, and the cast to Vector2 drops
		// the depth. An angle below 180 is shifted by 180 and clears the flag: 90 becomes 270 with
		// the flag false, while 200 stays with the flag true.
		var angle = Utils.Angle(Vector2.right, (Vector2)(p1 - p0));
		isWallUIOnNormalAnchor = true;
		if(angle < 180f) {
			angle += 180;
			isWallUIOnNormalAnchor = false;
		}

		var rotation = Quaternion.Euler(0, 0, angle);

		foreach(var t in thicknessViewInstance.toggles) {
			var icon = UIHelper.FindObject<RectTransform>(t.transform, "Icon");
			if(icon != null) { icon.rotation = rotation; }
		}
	}
	#endregion
}
