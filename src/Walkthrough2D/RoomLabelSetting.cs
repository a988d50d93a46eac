/*
 * Builds and drives a draggable settings panel for the floor plan preview, opened and closed by an
 * edit button and holding two tabs that rebuild their rows into one shared content panel. Create
 * must run first, since it stores the static instance that Initialize reads; Init then builds the
 * button, the panel, the tabs and the room colour helper. The Room Labels tab keeps a three-level
 * toggle tree: Show all, then storeys, then rooms. Each parent's state is recomputed from its
 * children while the parent's own callback is muted, so the change does not echo back down. The
 * Preview Setup tab writes slide toggle and dropdown choices into CameraController,
 * MainSystem.shared and the structure's image references.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using Walkthrough2D;

namespace Walkthrough2D
{
    /// <summary>
    /// <para>Draggable Floor Plan UI</para>
    /// </summary>
    public class RoomLabelSetting : MonoBehaviour
    {
        // singleton
        private static RoomLabelSetting _instance;

        /// <summary>
        /// Recomputed from canvas size, startSize and the two offsets whenever the panel is built
        /// or closed, so this starting value is overwritten before it is used.
        /// </summary>
        private Vector2 startPosition = Vector2.one;
        /// <summary>
        /// Panel width and height in canvas units. The width also places the panel: its x position
        /// is the canvas width minus this width minus leftOffset.
        /// </summary>
        private Vector2 startSize = new Vector2(400, 600);

        // Edit button
        private APEXButton editButton;

        /// <summary>
        /// Created once by Initialize and reused afterwards; Hide only empties and deactivates it.
        /// </summary>
        private DraggableUIView draggableView;

        /// <summary>
        /// The tab whose content is currently built. It starts as NONE, so the first ToggleTabMenu
        /// call never returns early, and Show uses it to rebuild the same tab.
        /// </summary>
        private POType currentType = POType.NONE;

        /// <summary>
        /// Null when the structure passed to Init or Show is not a PreviewStructure, since the as
        /// cast yields null; every content builder reads it.
        /// </summary>
        private Preview.PreviewStructure previewStructure;

        private POMenuHelper roomLabelMenu;
        private POMenuHelper previewSetupMenu;

        #region Template UI 
        /// <summary>
        /// One row of the Room Labels tab, wrapping a RoomLabelItem and, for room rows, the room
        /// and its scene label. Its two toggles show or hide the linked label objects, recolour the
        /// icons, write the room's flags and call an optional callback with the row's index. The
        /// callEvent flags let callers set isOn from code without that callback running.
        /// </summary>
        private class ToggleItem
        {
            public RoomLabelItem roomLabelItem;

            /// <summary>
            /// Scene label objects shown or hidden by the toggles. They are null on Show all,
            /// storey and units rows, where only the icons and callbacks respond.
            /// </summary>
            private GameObject itemRoom;
            private GameObject itemDimension;

            /// <summary>
            /// Each callback receives the new state and the row's index, and runs only while the
            /// matching callEvent flag is true.
            /// </summary>
            private UnityAction<bool, int> _onValueChangedRoom;
            private UnityAction<bool, int> _onValueChangedDimension;

            /// <summary>
            /// Cleared around isOn changes made from code, so a parent row can be synced without
            /// pushing its value back down to its children.
            /// </summary>
            private bool callRoomNameEvent = true;
            private bool callDimensionEvent = true;

            public ArchRoom room { get; private set; }
            public Walkthrough2D.RoomLabel roomLabel { get; private set; }

            /// <summary>
            /// For storey and room rows this is the storey index into storeyItemList; Show all and
            /// units rows keep the default of -1.
            /// </summary>
            private int index;

            private ItemType itemType;

            /// <summary>
            /// Builds the prefab row under _parent. Room, label and toggles are attached afterwards
            /// through SetRoom, SetRoomLabel and SetToggleItem, in that order, so SetToggleItem can
            /// read the room's stored flags.
            /// </summary>
            public static ToggleItem Create(string _name, Transform _parent, ItemType _itemType, int _index = -1)
            {
                var item = new ToggleItem();
                item.roomLabelItem = RoomLabelItem.Create(_name, _parent, _itemType);
                item.index = _index;
                item.itemType = _itemType;
                return item;
            }

            public void SetRoom(ArchRoom _room)
            {
                room = _room;
            }

            public void SetRoomLabel(Walkthrough2D.RoomLabel _roomLabel)
            {
                roomLabel = _roomLabel;
            }

            /// <summary>
            /// Wires one of the two toggles and applies its starting state. The starting value is
            /// the room's saved flag; without a room, a units row (ItemType.NONE) reads the global
            /// metric or imperial flag and every other row starts on. ToggleRoom or ToggleDimension
            /// is then called directly, so icons, label objects and the callback are applied even
            /// if assigning isOn raised no change event.
            /// </summary>
            public void SetToggleItem(GameObject go, ToggleType _toggleType, UnityAction<bool, int> _onValueChanged = null)
            {
                switch (_toggleType)
                {
                    case ToggleType.ROOM:
                        roomLabelItem.AddListener(roomLabelItem.toggleRoom, ToggleRoom);
                        itemRoom = go;
                        _onValueChangedRoom = _onValueChanged;

                        // On the units row the ROOM slot stands for metric and the DIMENSION slot
                        // for imperial, matching the ShowMetric and ShowImperial callbacks passed
                        // in by CreateRoomLabelContent.
                        var tempValueRoom = itemType == ItemType.NONE ? CameraController.self.showMetricMeasurement : true;

                        roomLabelItem.toggleRoom.isOn = (room != null) ? room.isToggleRoomName : tempValueRoom;
                        ToggleRoom(roomLabelItem.toggleRoom.isOn);
                        break;

                    case ToggleType.DIMENSION:
                        roomLabelItem.AddListener(roomLabelItem.toggleDimension, ToggleDimension);
                        itemDimension = go;
                        _onValueChangedDimension = _onValueChanged;

                        var tempValueDimension = itemType == ItemType.NONE ? CameraController.self.showImperialMeasurement : true;

                        roomLabelItem.toggleDimension.isOn = (room != null) ? room.isToggleDimension : tempValueDimension;
                        ToggleDimension(roomLabelItem.toggleDimension.isOn);
                        break;
                }
            }

            /// <summary>
            /// Pass false before assigning isOn from code and true afterwards. The listener added
            /// by SetToggleItem still runs, so the visuals update, but the callback does not.
            /// </summary>
            public void SetToggleRoomCallEvent(bool callEvent = true)
            {
                callRoomNameEvent = callEvent;
            }

            public void SetToggleDimensionCallEvent(bool callEvent = true)
            {
                callDimensionEvent = callEvent;
            }

            /// <summary>
            /// Applies a room-name toggle state. It shows or hides the name label and turns the
            /// label's parent layout group on or off with it, then tints the icon active or white
            /// and shows the icon's first child. Finally it calls the callback, stores the flag on
            /// the room and refreshes the scene label.
            /// </summary>
            public void ToggleRoom(bool isOn)
            {

                if (itemRoom != null)
                {
                    EnableLayouGroup(itemRoom, isOn);
                    itemRoom.SetActive(isOn);
                }

                roomLabelItem.iconRoom.color = isOn ? UITheme.active_color.color : Color.white;

                // The icon's first child is shown only while the toggle is on, so the icon in the
                // prefab must have at least one child.
                roomLabelItem.iconRoom.transform.GetChild(0).gameObject.SetActive(isOn);

                if (_onValueChangedRoom != null && callRoomNameEvent)
                {
                    _onValueChangedRoom(isOn, index);
                }

                if (room != null)
                {
                    room.isToggleRoomName = isOn;
                }

                if (roomLabel != null)
                {
                    roomLabel.Refresh();
                }
            }

            /// <summary>
            /// The dimension toggle drives two scene objects. The metric label is visible only when
            /// the toggle is on and metric display is on; its sibling Imperial_Dimension is visible
            /// only when the toggle is on and imperial display is on. Example: toggle on, metric
            /// off and imperial on hides the metric label and shows the imperial one. Unlike
            /// ToggleRoom, this always disables the parent layout group.
            /// </summary>
            public void ToggleDimension(bool isOn)
            {
                var numberFormat = CameraController.self.showImperialMeasurement;
                var labelFormat = CameraController.self.showMetricMeasurement;

                if (itemDimension != null)
                {
                    EnableLayouGroup(itemDimension, false);
                    itemDimension.SetActive(isOn && labelFormat);

                    // Requires an object named Imperial_Dimension under the same parent as the
                    // metric label.
                    var imperialGo = itemDimension.transform.parent.Find("Imperial_Dimension");
                    imperialGo.gameObject.SetActive(isOn && numberFormat);
                }

                roomLabelItem.iconDimension.color = isOn ? UITheme.active_color.color : Color.white;

                roomLabelItem.iconDimension.transform.GetChild(0).gameObject.SetActive(isOn);

                if (_onValueChangedDimension != null && callDimensionEvent)
                {
                    _onValueChangedDimension(isOn, index);
                }

                if (room != null)
                {
                    room.isToggleDimension = isOn;
                }

                if (roomLabel != null)
                {
                    roomLabel.Refresh();
                }
            }

            /// <summary>
            /// Switches the VerticalLayoutGroup on the object's parent, if the parent has one; a
            /// null object is ignored.
            /// </summary>
            private void EnableLayouGroup(GameObject go, bool enable)
            {
                if (go != null)
                {
                    var hlg = go.transform.parent.GetComponent<VerticalLayoutGroup>();
                    if (hlg != null)
                    {
                        hlg.enabled = enable;
                    }
                }
            }
        }
        /// <summary>
        /// Holds the UI parts of one ToggleDefault prefab row: the two toggles, their icon images
        /// found on the objects of the same names, the caption, and the LayoutElement that sets the
        /// row height.
        /// </summary>
        private class RoomLabelItem
        {
            public APEXToggle toggleRoom;
            public APEXToggle toggleDimension;
            public Image iconRoom;
            public Image iconDimension;
            public Text text;
            private LayoutElement le;

            /// <summary>
            /// Lookups use fixed child names, so the prefab must contain children named ToggleRoom,
            /// ToggleDimension and Text.
            /// </summary>
            public static RoomLabelItem Create(string _name, Transform _parent, ItemType _type)
            {
                GameObject go = CreateItem(_parent);
                RoomLabelItem item = new RoomLabelItem();
                item.toggleRoom = UIHelper.FindObject<APEXToggle>(go.transform, "ToggleRoom");
                item.toggleDimension = UIHelper.FindObject<APEXToggle>(go.transform, "ToggleDimension");
                item.text = UIHelper.FindObject<Text>(go.transform, "Text");
                item.iconRoom = UIHelper.FindObject<Image>(go.transform, "ToggleRoom");
                item.iconDimension = UIHelper.FindObject<Image>(go.transform, "ToggleDimension");
                item.text.text = _name;
                item.le = go.GetComponent<LayoutElement>();
                item.ApplyTheme(_type);
                return item;
            }

            /// <summary>
            /// Room rows use the B2 text style and a 45 unit minimum height. Show all, storey and
            /// any other type fall to B1 and 60.
            /// </summary>
            private void ApplyTheme(ItemType _type)
            {
                switch (_type)
                {
                    case ItemType.ALL:
                        ApplyTextTheme.ApplyB1(text);
                        le.minHeight = 60;
                        break;

                    case ItemType.STOREY:
                        ApplyTextTheme.ApplyB1(text);
                        le.minHeight = 60;
                        break;

                    case ItemType.ROOM:
                        ApplyTextTheme.ApplyB2(text);
                        le.minHeight = 45;
                        break;

                    default:
                        ApplyTextTheme.ApplyB1(text);
                        le.minHeight = 60;
                        break;
                }
            }

            /// <summary>
            /// Removes navigation and forces the normal state before subscribing; a null callback
            /// leaves the toggle with no listener from here.
            /// </summary>
            public void AddListener(APEXToggle toggle, UnityAction<bool> onValueChanged)
            {
                toggle.RemoveNavigationMode();
                toggle.ForceStateUpdate(APEXSelectState.Normal);

                if (onValueChanged != null)
                {
                    toggle.onValueChanged.AddListener(onValueChanged);
                }
            }
        }

        private enum ToggleType
        {
            ROOM,
            DIMENSION,
            NONE
        }

        /// <summary>
        /// Chooses the text style and row height in ApplyTheme. For NONE, it also decides where
        /// SetToggleItem reads its default state.
        /// </summary>
        private enum ItemType
        {
            ALL,
            ROOM,
            STOREY,
            NONE
        }


        #endregion

        /// <summary>
        /// Adds the component to the draggable UI canvas and records it as the singleton; Init
        /// should be called next.
        /// </summary>
        public static RoomLabelSetting Create()
        {
            _instance = CameraController.self.draggableUICanvas.AddComponent<RoomLabelSetting>();
            return _instance;
        }

        /// <summary>
        /// Order matters here. previewStructure is set first and the edit button is built before
        /// Initialize. show2DColourPopup is raised only afterwards, so a 2D colour applied while
        /// Initialize runs, if any, raises no notice.
        /// </summary>
        public void Init(W2DStructure _structure)
        {
            previewStructure = _structure as Preview.PreviewStructure;
            InitializeEditButton();
            Initialize();
            show2DColourPopup = true;
        }

        /// <summary>
        /// Shows the edit button and rebuilds the content of the last active tab against the new
        /// structure. The panel itself is not activated here; the edit button opens it.
        /// </summary>
        public void Show(W2DStructure _structure)
        {
            editButton.gameObject.SetActive(true);

            previewStructure = _structure as Preview.PreviewStructure;
            if (currentType == POType.ROOMLABEL)
            {
                CreateRoomLabelContent();
            }
            else if (currentType == POType.PREVIEWSETUP)
            {
                CreatePreviewSetupContent();
            }
        }

        /// <summary>
        /// Destroys every row in the content panel, which Unity removes at the end of the frame. It
        /// then hides the panel and the edit button, clears show2DColourPopup and hides the colour
        /// picker. currentType is kept, so a later Show rebuilds the same tab.
        /// </summary>
        public void Hide()
        {
            foreach (Transform child in draggableView.contentPanelRect)
            {
                Destroy(child.gameObject);
            }

            draggableView.draggableRect.gameObject.SetActive(false);
            editButton.gameObject.SetActive(false);
            show2DColourPopup = false;
            previewRoomColor.Hide();
        }

        /// <summary>
        /// Builds the panel only on the first call; later calls only hide it.
        /// </summary>
        private void Initialize()
        {
            if (draggableView == null)
            {
                // Example with a 1920 by 1080 canvas and a 60 unit toolbar: x = 1920 - (400 + 20)
                // = 1500 and y = 600 + 60 + 75 - 1080 = -345.
                startPosition = new Vector2(UIHelper.canvasScalerWidth - (startSize.x + leftOffset), startSize.y + Toolbar.self.toolBarHeight + bottomOffset - UIHelper.canvasScalerHeight);
                draggableView = DraggableUIView.Create("RoomlabelSettingPanel", DraggableUI.LayoutGroupType.VERTICAL);
                draggableView.boundChecker.Initialized();

                // Content rows stack vertically with 30 unit side padding and 10 unit top and
                // bottom padding; the tab strip lays out horizontally with 5 unit spacing.
                DraggableUI.SetUpVerticalLayoutGroup(draggableView, new RectOffset(30, 30, 10, 10), 0, TextAnchor.UpperLeft, true, true, true, true);
                DraggableUI.SetUpTabHorizontalLayout(draggableView, new RectOffset(0, 0, 0, 0), 5, TextAnchor.UpperLeft, true, true, true, true);
                DraggableUI.SetSizeAndPosition(draggableView, startPosition, startSize);
                DraggableUI.ShowFiller(draggableView, false);
                DraggableUI.ShowResizeButton(draggableView, false);

                // Both tabs share contentPanelRect and report to ToggleTabMenu with their POType.
                previewSetupMenu = POMenuHelper.Create(draggableView.contentPanelRect, draggableView.tabPanelRect, POType.PREVIEWSETUP, ToggleTabMenu, "Preview Setup");
                previewSetupMenu.apexToggle.SkipTransition(true);
                previewSetupMenu.ShowText(true);
                previewSetupMenu.SetIconPosition(new Vector2(20, 0), new Vector2(0, .5f), UIAnchor.MIDLEFT);

                roomLabelMenu = POMenuHelper.Create(draggableView.contentPanelRect, draggableView.tabPanelRect, POType.ROOMLABEL, ToggleTabMenu, "Room Labels");
                roomLabelMenu.apexToggle.SkipTransition(true);
                roomLabelMenu.ShowText(true);
                roomLabelMenu.SetIconPosition(new Vector2(20, 0), new Vector2(0, .5f), UIAnchor.MIDLEFT);

                // Goes through _instance, which is why Create must have run before Init.
                _instance.previewRoomColor = Preview.PreviewRoomColor.Create(_instance.transform);

                // Marks Preview Setup as the selected tab.
                POMenuHelper.SetToggle(previewSetupMenu.apexToggle, true);
            }

            // The panel starts hidden; the edit button opens it.
            draggableView.draggableRect.gameObject.SetActive(false);
        }
        /// <summary>
        /// Offsets added into the startPosition formula, together with the toolbar height and
        /// canvas size.
        /// </summary>
        private float leftOffset = 20;
        private float bottomOffset = 75;

        /// <summary>
        /// Loads the edit button prefab, parents it under the main canvas at a fixed anchored
        /// position and wires its click to ToggleRoomLabelSetting. Scale is reset to one because
        /// SetParent keeps world scale by default.
        /// </summary>
        private void InitializeEditButton()
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/EditButton");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            var rect = gameObject.GetComponent<RectTransform>();

            gameObject.transform.SetParent(CameraController.self.newCanvas.transform);
            gameObject.transform.localScale = Vector3.one;
            rect.anchoredPosition = new Vector2(-35, 115);

            editButton = gameObject.GetComponent<APEXButton>();
            editButton.onClick.AddListener(ToggleRoomLabelSetting);
            ApplyButtonTheme.ApplyButtonColor(editButton);

            var icon = gameObject.transform.Find("Icon").GetComponent<Image>();
            icon.sprite = UITheme.advancedsettings.sprite;
        }



        /// <summary>
        /// Opens or closes the panel. When closing, size and position are reset first, so a panel
        /// that was dragged reopens at its start spot; the colour picker is hidden either way.
        /// </summary>
        private void ToggleRoomLabelSetting()
        {
            var isActive = draggableView.draggableRect.gameObject.activeSelf;
            
            if (isActive)
            {
                startPosition = new Vector2(UIHelper.canvasScalerWidth - (startSize.x + leftOffset), startSize.y + Toolbar.self.toolBarHeight + bottomOffset - UIHelper.canvasScalerHeight);
                DraggableUI.SetSizeAndPosition(draggableView, startPosition, startSize);
            }

            draggableView.draggableRect.gameObject.SetActive(!isActive);

            previewRoomColor.Hide();
        }

        #region RoomLabel Setting
        /// <summary>
        /// Rebuilt by CreateRoomLabelContent with one entry per storey in storey order. An entry's
        /// position in the list therefore equals its index field and the index that the room
        /// callbacks receive.
        /// </summary>
        private List<StoreyItem> storeyItemList = new List<StoreyItem>();
        /// <summary>
        /// Top row whose toggles mirror whether every storey toggle is on.
        /// </summary>
        private ToggleItem showAllItem;

        /// <summary>
        /// A struct, so copies are independent. roomNameList and dimensionList, however, are lists
        /// shared by every copy, which is how rooms added after the entry is stored in
        /// storeyItemList still appear in it.
        /// </summary>
        private struct StoreyItem
        {
            public int index;
            public ToggleItem toggleItem;
            public APEXToggle roomToggle;
            public APEXToggle dimensionToggle;
            public List<APEXToggle> roomNameList;
            public List<APEXToggle> dimensionList;
        }
        #endregion

        /// <summary>
        /// Ignores a click on the tab already shown. Otherwise it builds the chosen tab's rows,
        /// records the tab and hides the colour picker.
        /// </summary>
        private void ToggleTabMenu(POType type)
        {
            if (currentType == type)
            {
                return;
            }

            if (type == POType.ROOMLABEL)
            {
                CreateRoomLabelContent();
            }
            else if (type == POType.PREVIEWSETUP)
            {
                CreatePreviewSetupContent();
            }

            currentType = type;

            previewRoomColor.Hide();
        }

        /// <summary>
        /// Builds the Room Labels tab from top to bottom: room colour rows, the units row, Show
        /// all, then each storey followed by its visible rooms. During the build, room toggles fire
        /// their callbacks while the storey's room lists are still filling, so each storey and Show
        /// all end up with provisional values. The closing steps overwrite these from the collected
        /// flags with callbacks muted.
        /// </summary>
        private void CreateRoomLabelContent()
        {
            var parent = draggableView.contentPanelRect.transform;

            CreateRoomColor(parent, true);

            CreateLabel("Room Label Setup", parent);
            CreateIcon(parent, UITheme.metric.sprite, UITheme.imperial.sprite);
            // The ROOM slot drives ShowMetric and the DIMENSION slot drives ShowImperial. With
            // null label objects, only the icons and callbacks react.
            var dimensionItem = ToggleItem.Create("Dimensions", parent, ItemType.NONE);
            dimensionItem.SetToggleItem(null, ToggleType.ROOM, ShowMetric);
            dimensionItem.SetToggleItem(null, ToggleType.DIMENSION, ShowImperial);

            CreateLabel("Room Labels", parent);
            CreateIcon(parent, UITheme.roomlabel.sprite, UITheme.dimensions.sprite);
            showAllItem = ToggleItem.Create("Show all", parent, ItemType.ALL);
            // Cleared before any storey is added, so list positions restart at zero and match
            // storey indices. showAllItem already exists at this point because room callbacks
            // reach it through the CheckAllStorey methods.
            storeyItemList.Clear();
            showAllItem.SetToggleItem(null, ToggleType.ROOM, ShowAllRoonName);
            showAllItem.SetToggleItem(null, ToggleType.DIMENSION, ShowAllDimension);

            // Each stays true only while every storey's collected flag is true; a structure with
            // no storeys leaves both on.
            bool getShowAllRoomTogggle = true;
            bool getShowAllDimensionTogggle = true;

            for (var i = 0; i < previewStructure.storeyCount; i++)
            {
                var structure = previewStructure.storeyStructures[i];
                var indexNumber = i;
                // The storey index i becomes this row's callback index.
                var _toggleItem = ToggleItem.Create(structure.target.GetComponent<Storey>().name, parent, ItemType.STOREY, i);
                _toggleItem.SetToggleItem(null, ToggleType.ROOM, ShowAllStoreyRoomName);
                _toggleItem.SetToggleItem(null, ToggleType.DIMENSION, ShowAllStoreyDimension);

                var _storeyItem = new StoreyItem()
                {
                    index = indexNumber,

                    toggleItem = _toggleItem,
                    roomToggle = _toggleItem.roomLabelItem.toggleRoom,
                    dimensionToggle = _toggleItem.roomLabelItem.toggleDimension,

                    roomNameList = new List<APEXToggle>(),
                    dimensionList = new List<APEXToggle>()
                };

                // Added before its rooms, so storeyItemList[indexNumber] is valid when room
                // callbacks fire inside the loop below.
                storeyItemList.Add(_storeyItem);

                // Each starts true and drops to false at the first visible room whose flag is off;
                // a storey with no visible rooms ends with both on. Example: rooms that are on,
                // off and on give false.
                bool getRoomNameTogggle = true;
                bool getDimensionTogggle = true;

                // The label lists differ between 2D and 3D view, so rows bind to the labels of the
                // current mode.
                var roomLabels = previewStructure.isOn2DViewMode ? structure.roomLabels : structure.roomLabels3D;


                for (var j = 0; j < roomLabels.Count; j++)
                {
                    var roomLabel = roomLabels[j];
                    var room = roomLabel.room;


                    // Rooms with hidden floors get no row and do not affect the storey's state.
                    if (room.IsFloorHidden())
                    {
                        continue;
                    }

                    var item = ToggleItem.Create(room.roomName, parent, ItemType.ROOM, indexNumber);
                    item.SetRoom(room);
                    item.SetRoomLabel(roomLabel);

                    var go_roomName = roomLabel.labelGO;
                    var go_dimension = roomLabel.metricLabel.labelGO;
                    // Dimension is wired before the room name. Both calls can run the storey
                    // callbacks and set startModeSwitch.
                    item.SetToggleItem(go_dimension, ToggleType.DIMENSION, OnValueChangeDimension);
                    item.SetToggleItem(go_roomName, ToggleType.ROOM, OnValueChangeRoomName);

                    if (getRoomNameTogggle == true && !room.isToggleRoomName)
                    {
                        getRoomNameTogggle = false;
                    }

                    if (getDimensionTogggle == true && !room.isToggleDimension)
                    {
                        getDimensionTogggle = false;
                    }

                    _storeyItem.roomNameList.Add(item.roomLabelItem.toggleRoom);
                    _storeyItem.dimensionList.Add(item.roomLabelItem.toggleDimension);
                }

                // Muted so that assigning the derived state updates the storey icons without
                // pushing it down onto every room toggle through the ShowAllStorey handlers.
                _toggleItem.SetToggleRoomCallEvent(false);
                _toggleItem.SetToggleDimensionCallEvent(false);

                _toggleItem.roomLabelItem.toggleRoom.isOn = getRoomNameTogggle;
                _toggleItem.roomLabelItem.toggleDimension.isOn = getDimensionTogggle;

                if (getShowAllRoomTogggle == true && getRoomNameTogggle == false)
                {
                    getShowAllRoomTogggle = false;
                }

                if(getShowAllDimensionTogggle == true && getDimensionTogggle == false)
                {
                    getShowAllDimensionTogggle = false;
                }

                _toggleItem.SetToggleRoomCallEvent(true);
                _toggleItem.SetToggleDimensionCallEvent(true);
            }


            // The same muting for the Show all row, whose handlers would otherwise rewrite every
            // storey.
            showAllItem.SetToggleRoomCallEvent(false);
            showAllItem.SetToggleDimensionCallEvent(false);
            showAllItem.roomLabelItem.toggleRoom.isOn = getShowAllRoomTogggle;
            showAllItem.roomLabelItem.toggleDimension.isOn = getShowAllDimensionTogggle;
            showAllItem.SetToggleRoomCallEvent(true);
            showAllItem.SetToggleDimensionCallEvent(true);
        }

        /// <summary>
        /// Builds the Preview Setup tab: the view, disclaimer and 2D colour sliders, the logo and
        /// watermark sliders, the aspect ratio dropdown and the room colour rows. Each slider's
        /// starting side comes from stored settings.
        /// </summary>
        private void CreatePreviewSetupContent()
        {
            var cameraController = CameraController.self;
            var variableGroup = CameraController.self.settings.variableGroup;

            var parent = draggableView.contentPanelRect.transform;
            CreateLabel("Floor Plan Setup", parent);
            // show2DColour must be assigned before show3D's direction is set below, because that
            // call runs ChangeViewMode, which shows or hides the 2D Colour row.
            var show3D = CreateToggleSlider("Show 3D", parent, ChangeViewMode);
            var disclaimer = CreateToggleSlider("Disclaimer", parent, OnShowDisclaimer);
            show2DColour = CreateToggleSlider("2D Colour", parent, OnShow2DColour);
           
            SetSliderToggleDirection(show3D.transform, !previewStructure.isOn2DViewMode);
            SetSliderToggleDirection(disclaimer.transform, cameraController.showDisclaimerText);
            // Passes false so OnShow2DColour does not run here; the check below decides whether to
            // apply it.
            SetSliderToggleDirection(show2DColour.transform, cameraController.show2DColour, false);

            // Applies the stored 2D colour once, in 2D view, while the popup flag is down, so no
            // notice is raised. The flag is then set, so later changes from the slider can warn.
            if (cameraController.show2DColour == true && show2DColourPopup == false && previewStructure.isOn2DViewMode == true)
            {
                OnShow2DColour(APEXSlideToggle.Direction.RIGHT);
                show2DColourPopup = true;
            }

            CreateLabel("Logos/Watermark", parent);
            var firstLogo = CreateToggleSlider("Logo 1", parent, OnShowFirstLogo);
            var secondLogo = CreateToggleSlider("Logo 2", parent, OnShowSecondLogo);
            var thirdLogo = CreateToggleSlider("Logo 3", parent, OnShowThirdLogo);
            var watermark = CreateToggleSlider("Watermark", parent, OnShowWatermark);

            SetSliderToggleDirection(firstLogo.transform, cameraController.showFirstLogo);
            SetSliderToggleDirection(secondLogo.transform, cameraController.showSecondLogo);
            SetSliderToggleDirection(thirdLogo.transform, cameraController.showThirdLogo);
            SetSliderToggleDirection(watermark.transform, cameraController.showWatermark);
            // The north point is always shown.
            ShowNorthPoint();

            // Option order follows the enumeration of AspectRatioData's children, so the stored
            // ASPECTRATIO integer is a position in that list.
            var aspectRation = CreateDropDown("Export Aspect Ratio", parent);
            currentAspectRatioIndex = variableGroup.GetDataNode<IntNode>("ASPECTRATIO").IntValue;
            List<string> keys = new List<string>();
            foreach (var child in AspectRatioHandler.AspectRatioData.ChildrenEnumberable())
            {
                keys.Add(child.key);
            }

            var dropDown = UIHelper.FindObject<APEXDropdown>(aspectRation.transform, "Dropdown");
            dropDown.ClearOptions();
            dropDown.AddOptions(keys);
            dropDown.value = currentAspectRatioIndex;

            if (currentAspectRatioIndex != dropDown.value)
            {
                AspectRatioHandler.AssignAspectRation(currentAspectRatioIndex);
                CameraController.self.aspectRationHandler.Show();
            }

            // Subscribed after the initial value is set. ApplyAspectRatio acts only when the id
            // differs from currentAspectRatioIndex.
            dropDown.onValueChanged += ApplyAspectRatio;
            
            CreateLabel("Room Colour", parent);
            CreateRoomColor(parent);
        }

        private void ShowNorthPoint()
        {
            OnShowLogo(ImageReference.NORTH_POINT_STRING, true);
        }

        /// <summary>
        /// Sets the watermark image to 0.5 transparency, stores the choice in MainSystem.shared,
        /// and shows or hides the image the same way as the logos.
        /// </summary>
        private void OnShowWatermark(APEXSlideToggle.Direction obj)
        {
            bool show = (obj == APEXSlideToggle.Direction.RIGHT);
            previewStructure.imgReference.TryGetValue(ImageReference.WATERMARK_STRING, out ImageReference img);
            img.SetTransparency(0.5f);

            MainSystem.shared.showWatermark = show;
            OnShowLogo(ImageReference.WATERMARK_STRING, show);
        }

        /// <summary>
        /// RIGHT means shown. The choice is stored in MainSystem.shared and applied through
        /// OnShowLogo, the same as the other two logos.
        /// </summary>
        private void OnShowThirdLogo(APEXSlideToggle.Direction obj)
        {
            bool show = (obj == APEXSlideToggle.Direction.RIGHT);
            MainSystem.shared.showThirdLogo = show;
            OnShowLogo(ImageReference.THIRD_LOGO_STRING, show);
        }

        private void OnShowSecondLogo(APEXSlideToggle.Direction obj)
        {
            bool show = (obj == APEXSlideToggle.Direction.RIGHT);
            MainSystem.shared.showSecondLogo = show;
            OnShowLogo(ImageReference.SECOND_LOGO_STRING, show);
        }

        private void OnShowFirstLogo(APEXSlideToggle.Direction obj)
        {
            bool show = (obj == APEXSlideToggle.Direction.RIGHT);
            MainSystem.shared.showFirstLogo = show;
            OnShowLogo(ImageReference.FIRST_LOGO_STRING, show);
        }

        /// <summary>
        /// Does nothing when the structure has no image under logoName. Otherwise the image is
        /// activated or hidden, with its widgets flagged as shown, and its placement is synced with
        /// MainSystem.shared.imageReference. A non-negative stored angle applies the stored ratio
        /// position, scale and angle to the image; a negative one stores the image's current values
        /// as the entry.
        /// </summary>
        private void OnShowLogo(string logoName, bool show)
        {
            if (!previewStructure.imgReference.TryGetValue(logoName, out ImageReference _imgRef))
            {
                return;
            }

            _imgRef.isWidgetsShown = true;
            _imgRef.SetActive(show);

            var transFormMeta = MainSystem.shared.imageReference[logoName];
            var transform = _imgRef.gameObject.transform;

            if (transFormMeta.angle >= 0)
            {
                _imgRef.SetRatioPosition(transFormMeta.ratioPosition);
                _imgRef.SetScale(transFormMeta.scale);
                _imgRef.SetAngle(transFormMeta.angle);
                _imgRef.UpdateTransform();
            }
            else
            {
                MainSystem.shared.imageReference[logoName] = new TransformMeta()
                {
                    ratioPosition = _imgRef.ratioPos,
                    angle = _imgRef.angle,
                    scale = _imgRef.scale,
                };
            }

        }

        /// <summary>
        /// Adds one colour row per room across all storeys; clicking a row opens previewRoomColor
        /// for that room. Rooms with hidden floors are always highlighted, and other rooms only
        /// when applyHighlight is true, as on the Room Labels tab.
        /// </summary>
        private void CreateRoomColor(Transform parent, bool applyHighlight = false)
        {

            for (var i = 0; i < previewStructure.storeyStructures.Count; i++)
            {
                W2DStructure structure = previewStructure.storeyStructures[i];

                for (var j = 0; j < structure.rooms.Count; j++)
                {
                    RoomReference room = structure.rooms[j];

                    if (room.archRoom.IsFloorHidden())
                    {
                        Preview.PreviewRoomColor.RoomColorItem.Create(room.archRoom.roomName, parent, room, previewRoomColor.Show, true);
                    }
                    else
                    {
                        Preview.PreviewRoomColor.RoomColorItem.Create(room.archRoom.roomName, parent, room, previewRoomColor.Show, applyHighlight);
                    }
                }
            }

        }

        /// <summary>
        /// Applies and saves a new ratio only when id differs from the current one, then shows the
        /// aspect ratio handler.
        /// </summary>
        private void ApplyAspectRatio(int id)
        {
            var _variableGroup = CameraController.self.settings.variableGroup;

            if (currentAspectRatioIndex != id)
            {
                AspectRatioHandler.AssignAspectRation(id);
                CameraController.self.settings.variableGroup.GetDataNode<IntNode>("ASPECTRATIO").IntValue = id;
                CameraController.self.aspectRationHandler.Show();
                currentAspectRatioIndex = id;
            }
        }

        private int currentAspectRatioIndex = 0;
        /// <summary>
        /// The 2D Colour slider row, which ChangeViewMode shows only in 2D view.
        /// </summary>
        private GameObject show2DColour;

        private void DisableLayouGroup(GameObject go, bool enable)
        {
            if (go != null)
            {
                Debug.LogError("disable");
                var layoutGroup = go.transform.parent.GetComponent<VerticalLayoutGroup>();
                if (layoutGroup != null && layoutGroup.enabled == true)
                {
                    layoutGroup.enabled = enable;
                }
            }
        }

        /// <summary>
        /// Handler for the metric toggle on the units row. For every visible room label of the
        /// current view mode, the metric label is shown only if metric is on and the room's
        /// dimension toggle is on. The name label's parent layout group is enabled to match whether
        /// the name label is active. The global flag is written last, so later ToggleDimension
        /// calls read the new value.
        /// </summary>
        private void ShowMetric(bool isOn, int index)
        {
            for (var i = 0; i < previewStructure.storeyCount; i++)
            {
                var structure = previewStructure.storeyStructures[i];

                var roomLabels = previewStructure.isOn2DViewMode ? structure.roomLabels : structure.roomLabels3D;

                for (var j = 0; j < roomLabels.Count; j++)
                {
                    var roomLabel = roomLabels[j];
                    var room = roomLabel.room;

                    if (room.IsFloorHidden())
                    {
                        continue;
                    }

                    // enable/disable layoutgroup when toggle on/off
                    var hlg = roomLabel.labelGO.transform.parent.GetComponent<VerticalLayoutGroup>();
                    if (hlg != null)
                    {
                        hlg.enabled = roomLabel.labelGO.activeSelf;
                    }

                    roomLabel.metricLabel.labelGO.SetActive(isOn && room.isToggleDimension);
                }
            }

            CameraController.self.showMetricMeasurement = isOn;
        }

        /// <summary>
        /// Mirror of ShowMetric for the imperial labels and showImperialMeasurement.
        /// </summary>
        private void ShowImperial(bool isOn, int index)
        {
            for (var i = 0; i < previewStructure.storeyCount; i++)
            {
                var structure = previewStructure.storeyStructures[i];

                var roomLabels = previewStructure.isOn2DViewMode ? structure.roomLabels : structure.roomLabels3D;

                for (var j = 0; j < roomLabels.Count; j++)
                {
                    var roomLabel = roomLabels[j];
                    var room = roomLabel.room;

                    if (room.IsFloorHidden())
                    {
                        continue;
                    }

                    // enable/disable layoutgroup when toggle on/off
                    var hlg = roomLabel.labelGO.transform.parent.GetComponent<VerticalLayoutGroup>();
                    if (hlg != null)
                    {
                        hlg.enabled = roomLabel.labelGO.activeSelf;
                    }

                    roomLabel.imperialLabel.labelGO.SetActive(isOn && room.isToggleDimension);
                }
            }

            CameraController.self.showImperialMeasurement = isOn;
        }

        /// <summary>
        /// Sets every storey's room toggle. With storey callbacks live, each change runs
        /// ShowAllStoreyRoomName, which sets that storey's rooms and re-syncs Show all.
        /// </summary>
        private void ShowAllRoonName(bool isOn, int index)
        {
            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                _storeyItem.roomToggle.isOn = isOn;
            }
        }

        /// <summary>
        /// The same cascade for the dimension toggles.
        /// </summary>
        private void ShowAllDimension(bool isOn, int index)
        {
            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                _storeyItem.dimensionToggle.isOn = isOn;
            }
        }

        /// <summary>
        /// Finds the storey whose index matches, sets all its room toggles, then recomputes Show
        /// all. Each room change also runs OnValueChangeRoomName, which re-syncs the storey toggle
        /// with its callback muted.
        /// </summary>
        private void ShowAllStoreyRoomName(bool isOn, int index)
        {
            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                if (_storeyItem.index == index)
                {
                    for (var j = 0; j < _storeyItem.roomNameList.Count; j++)
                    {
                        _storeyItem.roomNameList[j].isOn = isOn;
                    }
                break;
                }
            }

            CheckAllStoreyRoomName();

        }
        /// <summary>
        /// Dimension counterpart of ShowAllStoreyRoomName.
        /// </summary>
        private void ShowAllStoreyDimension(bool isOn, int index)
        {
            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                if (_storeyItem.index == index)
                {
                    for (var j = 0; j < _storeyItem.dimensionList.Count; j++)
                    {
                        _storeyItem.dimensionList[j].isOn = isOn;
                    }
                break;
                }
            }

            CheckAllStoreyDimension();
        }

        /// <summary>
        /// Show all is on only if every storey toggle is on. The first storey found off ends the
        /// scan, and an empty list gives on.
        /// </summary>
        private void CheckAllStoreyRoomName()
        {
            var getShowAllRoomTogggle = true;

            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                if (getShowAllRoomTogggle == true && !_storeyItem.roomToggle.isOn)
                {
                    getShowAllRoomTogggle = false;
                    break;
                }

            }

            SetShowAllItemRoomNamValue(getShowAllRoomTogggle);
        }

        private void CheckAllStoreyDimension()
        {
            var getShowAllDimensionTogggle = true;

            for (var i = 0; i < storeyItemList.Count; i++)
            {
                var _storeyItem = storeyItemList[i];
                if (getShowAllDimensionTogggle == true && !_storeyItem.dimensionToggle.isOn)
                {
                    getShowAllDimensionTogggle = false;
                    break;
                }

            }

            SetShowAllItemDimensionValue(getShowAllDimensionTogggle);
        }

        /// <summary>
        /// Re-derives the storey toggle after one room changes. Turning a room off turns the storey
        /// off; turning one on turns the storey on only when every room in that storey is on.
        /// Example: three rooms with one still off keep the storey off. The storey toggle is set
        /// with its callback muted so it does not overwrite the rooms, then Show all is recomputed
        /// and startModeSwitch is set.
        /// </summary>
        private void OnValueChangeRoomName(bool isOn, int index)
        {
            var _roomItem = storeyItemList[index];

            if (isOn)
            {
                for (var i = 0; i < _roomItem.roomNameList.Count; i++)
                {
                    APEXToggle toggle = _roomItem.roomNameList[i];
                    if (isOn && !toggle.isOn)
                    {
                        isOn = false;
                        break;
                    }
                }
            }

            _roomItem.toggleItem.SetToggleRoomCallEvent(false);
            _roomItem.roomToggle.isOn = isOn;
            _roomItem.toggleItem.SetToggleRoomCallEvent(true);

            CheckAllStoreyRoomName();

            if(previewStructure.startModeSwitch == false)
            {
                previewStructure.startModeSwitch = true;
            }
        }

        /// <summary>
        /// The same rule as OnValueChangeRoomName, applied to the dimension toggles.
        /// </summary>
        private void OnValueChangeDimension(bool isOn, int index)
        {
            var _roomItem = storeyItemList[index];

            if (isOn)
            {
                for (var i = 0; i < _roomItem.dimensionList.Count; i++)
                {
                    APEXToggle toggle = _roomItem.dimensionList[i];
                    if (isOn && !toggle.isOn)
                    {
                        isOn = false;
                        break;
                    }
                }
            }

            _roomItem.toggleItem.SetToggleDimensionCallEvent(false);
            _roomItem.dimensionToggle.isOn = isOn;
            _roomItem.toggleItem.SetToggleDimensionCallEvent(true);

            CheckAllStoreyDimension();

            if (previewStructure.startModeSwitch == false)
            {
                previewStructure.startModeSwitch = true;
            }
        }

        /// <summary>
        /// Updates the Show all toggle without running ShowAllRoonName, which would reassign every
        /// storey.
        /// </summary>
        private void SetShowAllItemRoomNamValue(bool isOn)
        {
            showAllItem.SetToggleRoomCallEvent(false);
            showAllItem.roomLabelItem.toggleRoom.isOn = isOn;
            showAllItem.SetToggleRoomCallEvent(true);
        }

        private void SetShowAllItemDimensionValue(bool isOn)
        {
            showAllItem.SetToggleDimensionCallEvent(false);
            showAllItem.roomLabelItem.toggleDimension.isOn = isOn;
            showAllItem.SetToggleDimensionCallEvent(true);
        }

        /// <summary>
        /// LEFT means 2D, and the scene is marked modified only when the mode actually changes. In
        /// 2D with 2D colour stored as on, colours are reapplied with the popup flag lowered, so no
        /// notice is shown.
        /// </summary>
        private void ChangeViewMode(APEXSlideToggle.Direction direction)
        {
            previewStructure.startModeSwitch = true;

            bool is2D = direction == APEXSlideToggle.Direction.LEFT;
            if (is2D != CameraController.self.is2DPreview)
                SceneModified.Set();
       
            previewStructure.isOn2DViewMode = is2D;
            CameraController.self.is2DPreview = is2D;

            show2DColour.SetActive(is2D);
            if (is2D == true && CameraController.self.show2DColour == true)
            {
                show2DColourPopup = false;
                OnShow2DColour(APEXSlideToggle.Direction.RIGHT);
            }
        }

        /// <summary>
        /// Gates the missing-flooring notice in OnShow2DColour. It is true after Init and after the
        /// first automatic apply in CreatePreviewSetupContent, and false after Hide and
        /// ChangeViewMode.
        /// </summary>
        private bool show2DColourPopup = false;

        /// <summary>
        /// RIGHT shows the disclaimer, and the choice is stored on CameraController.
        /// </summary>
        private void OnShowDisclaimer(APEXSlideToggle.Direction direction)
        {
            bool show = direction == APEXSlideToggle.Direction.RIGHT;
            CameraController.self.disclaimerController.Show(show);
            CameraController.self.showDisclaimerText = show;
        }

        /// <summary>
        /// Stores the choice, then swaps the 2D view material of each interior room with a visible
        /// floor: the room's own renderer material when on, the shared RoomReference material when
        /// off. Rooms with a null archRoom, non-interior rooms and hidden floors are skipped.
        /// Labels from the 2D label list are restyled either way.
        /// </summary>
        private void OnShow2DColour(APEXSlideToggle.Direction direction)
        {
            bool showPopUp = false;

            bool show = direction == APEXSlideToggle.Direction.RIGHT;
            CameraController.self.show2DColour = show;

            for (var i = 0; i < previewStructure.storeyStructures.Count; i++)
            {
                W2DStructure structure = previewStructure.storeyStructures[i];

                for (var j = 0; j < structure.rooms.Count; j++)
                {
                    RoomReference room = structure.rooms[j];
                    ArchRoom _archRoom = room.archRoom;

                    if (_archRoom == null)
                    {
                        continue;
                    }

                    // check if interior
                    if (!_archRoom.isInterior)
                    {
                        continue;
                    }

                    // check if floor is hidden
                    if (_archRoom.IsFloorHidden())
                    {
                        continue;
                    }

                    // Warns at most once per call, and only when turning on with show2DColourPopup
                    // set and a room whose floor still uses the default material.
                    if (show == true && showPopUp == false && show2DColourPopup == true)
                    {
                        if (_archRoom.GetMaterialRef(ArchRoom.MaterialIndex.Floor).material == BasicMaterial.GetDefault())
                        {
                            Utils.Notify("You have room(s) without flooring added. To add flooring, go to Walk or Aerial mode.", -1);
                            showPopUp = true;
                        }
                    }

                    var go = W2DUtils.GetGameObject(room);
                    var meshRenderer = go.GetComponent<MeshRenderer>();
                    room.view2D.visible.meshRenderer.sharedMaterial = show == true ? meshRenderer.sharedMaterial : RoomReference.sharedMaterial;
                }

                // change text format
                for (var j = 0; j < structure.roomLabels.Count; j++)
                {
                    var roomlabel = structure.roomLabels[j];
                    SetTextFormat(roomlabel.labelTMP, show);
                    SetTextFormat(roomlabel.imperialLabel.labelTMP, show, true);
                    SetTextFormat(roomlabel.metricLabel.labelTMP, show, true);
                }

            }
        }

        /// <summary>
        /// On: the 3D colour, a 0.2 outline, a 0.35 face dilate and the underlay keyword enabled.
        /// Off: the default name or dimension colour, zero outline and dilate, and underlay
        /// disabled. fontMaterial gives this text its own material instance, so other texts sharing
        /// the font keep their look.
        /// </summary>
        private void SetTextFormat(TextMeshPro tmp, bool show, bool dimension = false)
        {
            if (dimension)
            {
                tmp.color = show ? RoomLabelBase.COLOR_3D : RoomLabelBase.DEFAULT_DIMENSION_COLOR;
            }
            else
            {
                tmp.color = show ? RoomLabelBase.COLOR_3D : RoomLabelBase.DEFAULT_COLOR;
                
            }
            tmp.outlineWidth = show ? 0.2f : 0.0f;

            tmp.fontMaterial.SetFloat(ShaderUtilities.ID_FaceDilate, show ? 0.35f : 0.0f);

            if (show == true)
            {
                tmp.fontMaterial.EnableKeyword("UNDERLAY_ON");
            }
            else
            {
                tmp.fontMaterial.DisableKeyword("UNDERLAY_ON");
            }
        }

        /// <summary>
        /// RIGHT stands for on. invokeChangeDirectionDelegate decides whether the slider's handler
        /// runs for this initial set.
        /// </summary>
        private void SetSliderToggleDirection(Transform slider, bool isOn, bool invokeChangeDirectionDelegate = true)
        {
            var toggle = UIHelper.FindObject<APEXSlideToggle>(slider, "SlideToggle");
            var direction = (isOn == true) ? APEXSlideToggle.Direction.RIGHT : APEXSlideToggle.Direction.LEFT;
            APEXSlideToggle.SetDirection(toggle, direction, true, invokeChangeDirectionDelegate);
        }

        /// <summary>
        /// Each factory helper below loads a prefab from Resources, parents it and resets its local
        /// scale to one, because SetParent keeps world scale by default.
        /// </summary>
        protected static GameObject CreateItem(Transform parent)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/ToggleDefault");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            return gameObject;
        }

        /// <summary>
        /// The handler is subscribed here, so it is already attached when callers later set the
        /// starting side with SetSliderToggleDirection.
        /// </summary>
        protected static GameObject CreateToggleSlider(string name = "", Transform parent = null, System.Action<APEXSlideToggle.Direction> _onChangeDirection = null)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/ToggleSlider");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            var text = UIHelper.FindObject<UnityEngine.UI.Text>(gameObject.transform, "TextMain");
            ApplyTextTheme.ApplyB2(text);
            text.text = name;
            var slideToggle = UIHelper.FindObject<APEXSlideToggle>(gameObject.transform, "SlideToggle");
            APEXSlideToggle.SetOptionBgColor(slideToggle, UITheme.inactive_color.color, UITheme.active_color.color);

            if(_onChangeDirection != null)
            {
                slideToggle.onChangeDirection += _onChangeDirection;
            }

            return gameObject;
        }

        /// <summary>
        /// Sets the two sprites on the prefab's ToggleLeft and ToggleRight children before
        /// parenting.
        /// </summary>
        protected static GameObject CreateIcon(Transform parent, Sprite leftIcon, Sprite rightIcon)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/LabelIcon");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            var _iconLeft = gameObject.transform.Find("ToggleLeft").GetComponent<Image>();
            var _iconRight = gameObject.transform.Find("ToggleRight").GetComponent<Image>();

            _iconLeft.sprite = leftIcon;
            _iconRight.sprite = rightIcon;

            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;

            return gameObject;
        }

        /// <summary>
        /// The caption is made bold in the B1 style through SetTextToBold.
        /// </summary>
        protected static GameObject CreateLabel(string name, Transform parent = null)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/Label");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            SetTextToBold(gameObject.transform, name);

            return gameObject;
        }

        /// <summary>
        /// The same toggle setup as RoomLabelItem.AddListener, applied to a standalone eye toggle
        /// prefab.
        /// </summary>
        protected static GameObject CreateToggle(string name = "", Transform parent = null, UnityAction<bool> _onValueChanged = null)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/ToggleEye");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            var text = UIHelper.FindObject<UnityEngine.UI.Text>(gameObject.transform, "Text");
            ApplyTextTheme.ApplyB2(text);
            text.text = name;
            var toggle = UIHelper.FindObject<APEXToggle>(gameObject.transform, "Toggle");
            toggle.RemoveNavigationMode();
            toggle.ForceStateUpdate(APEXSelectState.Normal);

            if (_onValueChanged != null)
            {
                toggle.onValueChanged.AddListener(_onValueChanged);
            }

            return gameObject;
        }

        /// <summary>
        /// Theme colour blocks: cb for the dropdown body, cb2 for the caption text, cb3 for the
        /// option rows and itemColorBlock for the option text.
        /// </summary>
        protected static GameObject CreateDropDown(string name = "", Transform parent = null)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/APEXDropDown");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            SetTextToBold(gameObject.transform, name);

            var toggle = UIHelper.FindObject<APEXToggle>(gameObject.transform, "Item");
            toggle.SetAsDropDownItem(true);

            var dropDown = UIHelper.FindObject<APEXDropdown>(gameObject.transform, "Dropdown");


            ColorBlock cb = ColorBlock.defaultColorBlock;
            cb.normalColor = UITheme.toolbar_text_color.color;
            cb.highlightedColor = cb.selectedColor = cb.pressedColor = Color.white;
            cb.disabledColor = UITheme.toolbar_text_color.color;

            dropDown.colors = cb;

            ColorBlock cb2 = ColorBlock.defaultColorBlock;
            cb2.normalColor = UITheme.toolbar_bg_color.color;
            cb2.selectedColor = cb2.pressedColor = UITheme.toolbar_bg_color.color;
            cb2.highlightedColor = UITheme.toolbar_bg_color.color;
            cb2.disabledColor = UITheme.toolbar_text_color.color;

            dropDown.captionTextColors = cb2;

            dropDown.GetComponent<Image>().color = UITheme.toolbar_text_color.color;
            dropDown.captionText.color = UITheme.toolbar_bg_color.color;



            ColorBlock cb3 = ColorBlock.defaultColorBlock;
            cb3.normalColor = UITheme.sub_nav_bg.color;

            cb3.selectedColor = cb3.highlightedColor = UITheme.sub_nav_bg_focus.color;
            cb3.pressedColor = UITheme.sub_nav_bg_focus.color;
            cb3.disabledColor = UITheme.sub_nav_bg_disabled.color;

            ColorBlock itemColorBlock = ColorBlock.defaultColorBlock;
            itemColorBlock.normalColor = UITheme.toolbar_bg_color.color;
            itemColorBlock.pressedColor = UITheme.toolbar_bg_color.color;
            itemColorBlock.selectedColor = itemColorBlock.highlightedColor = UITheme.toolbar_text_color.color;
            itemColorBlock.disabledColor = UITheme.toolbar_text_color.color;

            APEXToggle.AttachTextContent(toggle, itemColorBlock, null);
            toggle.colors = cb3;

            return gameObject;
        }

        /// <summary>
        /// Expects a child named Text under parent.
        /// </summary>
        private static void SetTextToBold(Transform parent, string name)
        {
            var text = UIHelper.FindObject<UnityEngine.UI.Text>(parent.transform, "Text");
            ApplyTextTheme.ApplyB1(text);
            text.text = name;
            text.fontStyle = FontStyle.Bold;
        }

        /// <summary>
        /// The click lambda checks OnButtonClick for null, so a button created without a handler
        /// does nothing when clicked.
        /// </summary>
        public static GameObject CreateButton(string name, Transform parent = null, UnityAction OnButtonClick = null)
        {
            var resource = Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/ButtonDefault");
            var gameObject = GameObject.Instantiate<GameObject>(resource);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            var text = UIHelper.FindObject<UnityEngine.UI.Text>(gameObject.transform, "Text");
            ApplyTextTheme.ApplyB2(text);
            text.text = name;
            var button = UIHelper.FindObject<APEXButton>(gameObject.transform, "ButtonColor");
            button.onClick.AddListener(() => 
            { 
                if(OnButtonClick != null)
                {
                    OnButtonClick();
                }
            });

            return gameObject;
        }

        #region Preview Room Color
        /// <summary>
        /// Colour picker created in Initialize; it is hidden on tab switch, on panel toggle and in
        /// Hide.
        /// </summary>
        Preview.PreviewRoomColor previewRoomColor;
        #endregion
    }
}
