/*
 * Runs an on-screen editor that replaces one 2D dimension label with a numeric input field and a
 * row of direction toggles, and applies the typed length to the measured geometry: a room line
 * widget, an opening, a curved wall or a wall side. The usual path is CreateAndShowEditView, then
 * SetDimension, then CreateEditView (which builds the prefab once and rebinds its listeners), then
 * Show. Turning a toggle on calls ApplyCallback, which passes the value to OnChangeDimension or to
 * ApplyValueChange and then calls Hide. SetButtonAngle stores an axis class in buttonDirecton,
 * which SwapIndex later reads to turn a screen-side toggle into the matching geometric end. Each
 * frame Update handles Enter (which shakes the panel) and polls the controller's leica device,
 * which can fill in a value, apply it and move on to the next wall side.
 */
using UnityEngine;
using UnityEngine.UI;
using Walkthrough2D;
using Walkthrough2D.Sketch;
using System;
using DG.Tweening;
using Selectable = Walkthrough2D.Selectable;

public class DimensionEditHandler : MonoBehaviour, IAllowKeycode
{
    /// <summary>
    /// Plain holder, not a component, for the prefab instance's transform, its input field and its
    /// toggles; AddListeners uses each toggle's array position as its ExpandDirection.
    /// </summary>
    public class EditView
    {
        internal Transform transform;
        internal APEXInputField apexInputField;
        internal APEXToggle[] toggleButtons;

        internal InputField inputField
        {
            get { return apexInputField.inputField; }
        }

        /// <summary>
        /// Loads "UI/DimensionEditView" from Resources, instantiates it, finds the input field
        /// child by name, styles it, attaches an edit-value protocol in the unit current at
        /// creation, and collects the toggles in hierarchy order. The view starts inactive under
        /// the camera's dimensions panel.
        /// </summary>
        internal static EditView Create()
        {
            var editView = new EditView();
            var editDimensionPrefab =
                Instantiate<GameObject>(Resources.Load<GameObject>("UI/DimensionEditView"));
            editView.transform = editDimensionPrefab.transform;
            editView.apexInputField =
                UIHelper.FindObject<APEXInputField>(editView.transform, "InputFieldEditDimension");
            editView.ApplyFieldTheme();
            editView.apexInputField.AddEditValueProtocol(MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit());
            editView.toggleButtons = editView.transform.GetComponentsInChildren<APEXToggle>();
            editView.transform.gameObject.SetActive(false);
            editView.transform.SetParent(CameraController.self.dimensionsPanel.transform);
            // SetParent keeps the world transform by default, so the local scale is set back to
            // one after the move.
            editView.transform.localScale = Vector3.one;
            return editView;
        }

        private void ApplyFieldTheme()
        {
            // Every Text under the input field gets normal style, the B2 type style and the theme
            // text colour.
            var textFields = inputField.GetComponentsInChildren<Text>();
            foreach (var textField in textFields)
            {
                textField.fontStyle = FontStyle.Normal;
                textField.ApplyB2();
                textField.color = UITheme.text_color.color;
            }
        }
    }
    private EditView _dimensionEditView;
    public EditView dimensionEditView
    {
        get { return _dimensionEditView; }
    }
    public float inputFieldSize = 20;

    private bool _isEditingDimension = false;

    /// <summary>
    /// True from the end of Show until Hide; Update uses it to gate Enter handling and device
    /// polling.
    /// </summary>
    public bool IsEditingDimension
    {
        get { return _isEditingDimension; }
        private set { }
    }

    /// <summary>
    /// Set by SetDimension only when the target differs from the previous one, and cleared at the
    /// end of every LateUpdate, so it stays true for the rest of that frame only.
    /// </summary>
    public bool hasNewDimensionObject { get; private set; }

    private Dimension2D _dimensionObject;
    public Dimension2D dimensionObject
    {
        get { return _dimensionObject; }
    }

    public DimensionMetaData dimensionData
    {
        get { return _dimensionData; }
    }

    /// <summary>
    /// Null whenever no dimension is set; most methods check this before they do anything.
    /// </summary>
    private DimensionMetaData _dimensionData
    {
        get
        {
            if (_dimensionObject == null)
                return null;
            return _dimensionObject.metaData;
        }
    }

    /// <summary>
    /// Exact text written into the field by Show. ApplyCallback compares against it to tell whether
    /// the user edited the value, and CheckButtonAngle compares against it to tell whether the new
    /// value is shorter.
    /// </summary>
    private string _prevLength = string.Empty;
    /// <summary>
    /// When assigned, the toggles hand direction and value to this delegate instead of
    /// ApplyValueChange.
    /// </summary>
    public Action<ExpandDirection, float> OnChangeDimension;

    /// <summary>
    /// Direction of the last toggle used; the device path reuses it to auto-apply and to pick the
    /// next side.
    /// </summary>
    ExpandDirection autoExpandDirection = ExpandDirection.RIGHT;
    float buttonAngle;

    /// <summary>
    /// Blocks a second shake tween from starting while one is still running.
    /// </summary>
    bool isDoneShaking = true;

    /// <summary>
    /// Needs a dimension to be set. The view is built only on the first call, and every call strips
    /// the old handlers before adding new ones, so repeated calls do not stack duplicate listeners.
    /// </summary>
    public void CreateEditView()
    {
        if (_dimensionData == null)
        {
            Debug.Log("Dimension data has not been established!");
            return;
        }
        if (_dimensionEditView == null)
        {
            _dimensionEditView = EditView.Create();
        }

        RemoveListener();
        BindUI();
        AddListeners();
    }

    public void CreateAndShowEditView(Dimension2D view)
    {
        // Hiding first restores the previous dimension label and clears its listeners before the
        // target changes.
        Hide();
        SetDimension(view);
        CreateEditView();
        HighlightWallOfDimension();
        Show();
    }

    /// <summary>
    /// Last target passed to SetDimension; passing the same object again leaves
    /// hasNewDimensionObject untouched.
    /// </summary>
    Dimension2D currentDimensionObject;
    public void SetDimension(Dimension2D dimensionObject)
    {
        _dimensionObject = dimensionObject;
        if (currentDimensionObject != _dimensionObject)
        {
            hasNewDimensionObject = true;
            currentDimensionObject = _dimensionObject;
        }
    }

    /// <summary>
    /// Acts only on wall-side dimensions that are not rise/run. It clears the selection if any
    /// selectable belongs to the dimension's wall. On the next frame it highlights that wall, or
    /// every wall of a merged dimension, and reopens the editor on the view that measures the same
    /// side.
    /// </summary>
    private void HighlightWallOfDimension()
    {
        if (_dimensionData != null)
        {
            WallsideMeasurable measurable = _dimensionData.measurable as WallsideMeasurable;
            if (measurable == null)
                return;

            if (measurable.isRiseOrRun)
                return;

            var sketcher = measurable.sketcher;
            WallSide side = measurable.wallSide;
            Wall wall = measurable.wall;

            foreach (Selectable selectable in sketcher.selectables)
            {
                WallReference wallRef = selectable.entity.GetComponent<WallReference>();
                if (wallRef != null && wallRef.wall == wall)
                {
                    sketcher.ClearSelectedObjects();
                }
            }

            // Kept in a local so the deferred lambda uses the dimension chosen now, even if
            // _dimensionObject changes before it runs.
            DimensionMetaData currentDimensionData = _dimensionData;

            // The lambda reads sketcher.walls and dimensionGroup.views as they are on the next
            // frame.
            Utils.CallMethodNextFrame(() =>
            {
                if (currentDimensionData.isMerged)
                {
                    foreach (DimensionMetaData dimData in currentDimensionData.mergedDimensionData)
                    {
                        measurable = dimData.measurable as WallsideMeasurable;
                        foreach (WallReference wallRef in sketcher.walls)
                        {
                            if (measurable.wall == wallRef.wall)
                                wallRef.GetSelectable().highlight.Show();
                        }
                    }
                    Debug.Log("Selected dimension is merged.");
                }
                else
                {

                    foreach (WallReference wallRef in sketcher.walls)
                    {
                        if (measurable.wall == wallRef.wall)
                            wallRef.GetSelectable().highlight.Show();
                    }
                    Debug.Log("Selected dimension is NOT merged.");
                }

                // Every matching view is set, rebound and shown in turn, so if several match, the
                // last one stays open.
                foreach (Dimension2D view in sketcher.dimensionGroup.views)
                {
                    measurable = view.metaData.measurable as WallsideMeasurable;
                    if (measurable != null && measurable.wallSide == side && !measurable.isRiseOrRun)
                    {
                        SetDimension(view);
                        CreateEditView();
                        Show();
                    }
                }
            });
        }
    }


    /// <summary>
    /// Dereferences both the dimension and the view without checks, so CreateEditView must have
    /// succeeded first. The label is hidden so the editor takes its place. The length is shown with
    /// three decimals, and that same string goes into _prevLength so an untouched value can be
    /// recognised later.
    /// </summary>
    public void Show()
    {
        SelectionMenuManager.Instance.ShowSelectionUI(false);
        ResetToggle();
        _dimensionObject.gameObject.SetActive(false);
        _dimensionEditView.transform.gameObject.SetActive(true);
        _dimensionEditView.transform.SetAsLastSibling();
        _dimensionEditView.apexInputField.SetToNumberPadCustom();
        string text = ScalarConversion.ShowAsDecimal(_dimensionData.length, 3);
        _dimensionEditView.inputField.text = text;
        _prevLength = text;
        _dimensionEditView.apexInputField.Select();
        SetButtonAngle(_dimensionData.angle);
        _isEditingDimension = true;
    }

    /// <summary>
    /// Set true when the device writes a value; Hide clears it.
    /// </summary>
    bool populatedFromDisto = false;

    public void Hide()
    {
        populatedFromDisto = false;
        if (_dimensionEditView == null) return;

        // With no dimension set, CreateEditView only logs and returns, so this branch just
        // deactivates the view and keeps its listeners.
        if (_dimensionObject == null)
        {
            CreateEditView();
            _dimensionEditView.transform.gameObject.SetActive(false);
            return;
        }

        SelectionMenuManager.Instance.ShowSelectionUI(true);
        RemoveListener();
        _dimensionObject.gameObject.SetActive(true);
        _dimensionEditView.apexInputField.DeactivateInputField();
        _dimensionEditView.transform.gameObject.SetActive(false);
        _prevLength = string.Empty;
        _isEditingDimension = false;
    }


    /// <summary>
    /// The axis class is taken from the unrotated angle before reverse adds 180°, so SwapIndex sees
    /// the same class whether the arrows point outward or inward. Example: angle 30 with reverse
    /// gives icons at 210° and buttonDirecton SLANT_RIGHT.
    /// </summary>
    private void SetButtonAngle(float angle, bool reverse = false)
    {
        buttonDirecton = GetButtonDirection(angle);
        if (reverse) angle += 180f;
        for (int i = 0; i < _dimensionEditView.toggleButtons.Length; i++)
        {
            Transform icon = UIHelper.FindObject<Transform>(_dimensionEditView.toggleButtons[i].transform, "Icon");
            Vector3 euler = icon.eulerAngles;
            euler.z = angle;
            icon.eulerAngles = euler;
        }
    }

    /// <summary>
    /// Called from every LateUpdate: the dimension's world position is projected through its own
    /// camera, so the editor follows panning and zooming.
    /// </summary>
    private void UpdatePosition()
    {
        if (_dimensionEditView != null && _dimensionObject != null)
        {
            if (_dimensionEditView.transform == null)
                CreateEditView();

            if (_dimensionData != null)
            {
                _dimensionEditView.transform.position = _dimensionObject.metaData.camera.WorldToScreenPoint(_dimensionObject.worldPosition);
            }
        }
    }
    /// <summary>
    /// Toggle i maps to (ExpandDirection)i. The loop copies the direction into a local so each
    /// closure keeps its own value rather than the last one.
    /// </summary>
    private void AddListeners()
    {
        for (int i = 0; i < _dimensionEditView.toggleButtons.Length; i++)
        {
            ExpandDirection direction = (ExpandDirection)i;
            _dimensionEditView.toggleButtons[i].onValueChanged.AddListener((bool flag) =>
            {
                ApplyCallback(direction, flag);
            });
        }
        _dimensionEditView.apexInputField.ReApplyVirtualKeyboardDelegates();
        _dimensionEditView.inputField.onValueChanged.AddListener(OnValueChanged);
        _dimensionEditView.inputField.onEndEdit.AddListener(OnEndEdit);
        // While editing, Enter does not apply anything; it only prompts the user to choose a
        // direction.
        onEnterPressed += Shake;
    }

    /// <summary>
    /// Removes every listener on the toggles, including any added elsewhere, and sets
    /// onEnterPressed to null, dropping all of its subscribers, not only Shake.
    /// </summary>
    void RemoveListener()
    {
        for (int i = 0; i < _dimensionEditView.toggleButtons.Length; i++)
        {
            _dimensionEditView.toggleButtons[i].onValueChanged.RemoveAllListeners();
        }
        _dimensionEditView.inputField.onValueChanged.RemoveListener(OnValueChanged);
        _dimensionEditView.inputField.onEndEdit.RemoveListener(OnEndEdit);
        onEnterPressed = null;
    }

    private void BindUI()
    {
        for (int i = 0; i < _dimensionEditView.toggleButtons.Length; i++)
        {
            ApplyButtonTheme.ApplyDefaultToggleColor(_dimensionEditView.toggleButtons[i]);
        }
        var border = UIHelper.FindObject<Image>(_dimensionEditView.transform, "Border");
        border.Bind_Get_SELECTION_BackgroundNormal();
    }

    private void OnEndEdit(string text)
    {
        // The protocol's finalValue orients the arrows; the received text is then written back
        // into the field.
        EditValueProtocol protocol = _dimensionEditView.apexInputField.protocol as EditValueProtocol;
        CheckButtonAngle(protocol.finalValue);
        _dimensionEditView.inputField.text = text;
    }

    private void OnValueChanged(string text)
    {
        CheckButtonAngle(text);
    }

    /// <summary>
    /// Only text that parses as a float is compared with _prevLength through Utils.ReadFloat.
    /// Example: previous "3.000" and typed "2.5" flip the arrows inward. Text that does not parse
    /// sets them back to outward.
    /// </summary>
    private void CheckButtonAngle(string value)
    {
        float textValue = 0f;
        if (float.TryParse(value, out textValue))
        {
            float valueValue = GetTextValue(value);
            float prevValue = GetTextValue(_prevLength);
            SetButtonAngle(_dimensionData.angle, valueValue < prevValue);
        }
        else
        {
            SetButtonAngle(_dimensionData.angle, false);
        }
    }

    /// <summary>
    /// Acts only when a toggle turns on. If the text still equals _prevLength, the stored length is
    /// used instead of the three-decimal string, so an untouched value is not moved by rounding.
    /// </summary>
    private void ApplyCallback(ExpandDirection direction, bool flag)
    {
        if (flag == true)
        {
            var value = _dimensionEditView.inputField.text.Equals(_prevLength) ? _dimensionData.length : GetTextValue(_dimensionEditView.inputField.text);
            if (OnChangeDimension != null)
            {
                OnChangeDimension(direction, value);
            }
            else
            {
                ApplyValueChange(direction, value);
            }
            autoExpandDirection = direction;
            Hide();
        }
    }

    private void ResetToggle()
    {
        for (int i = 0; i < _dimensionEditView.toggleButtons.Length; i++)
        {
            // Clears every toggle on each Show, so the user must choose a direction again for each
            // edit.
            _dimensionEditView.toggleButtons[i].isOn = false;
        }
    }

    /// <summary>
    /// Converts the value from the display unit to the base unit, then branches on the measurable
    /// type. The line-widget and opening branches return early.
    /// </summary>
    private void ApplyValueChange(ExpandDirection direction, float value)
    {
        if (_dimensionData == null)
            return;

        value = MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(value);

        LineWidgetMeasurable lineMeasurable = _dimensionData.measurable as LineWidgetMeasurable;
        if (lineMeasurable != null)
        {
            var sketcher = lineMeasurable.sketcher;
            var roomDim = lineMeasurable.roomDim;
            var roomRef = roomDim.roomReference;
            var room = roomDim.roomReference.archRoom;

            // Saves the positions of the room's dimension lines before the expansion, so they can
            // be restored if they still lie inside the room.
            Vector3 hPtLastKnownGoodPosition = roomRef.hLineLastKnownGoodPos;
            Vector3 vPtLastKnownGoodPosition = roomRef.vLineLastKnownGoodPos;

            lineMeasurable.lineWidget.ExpandRoom(value, direction);

            // On the next frame, room dimensions are refreshed and the room reference is looked up
            // again from the start wall's room. The saved points are tested against the captured
            // room before they are restored, and the room is then reselected.
            Utils.CallMethodNextFrame(() =>
            {
                RoomDimensions.Refresh(sketcher.roomDimensions);
                roomRef = roomDim.roomReference = sketcher.GetRoomReferenceOfRoom(lineMeasurable.lineWidget.startWallVec.room);
                sketcher.isDimensionsDirty = true;

                if (roomRef == null)
                {
                    Debug.Log("Something went wrong with room recreation.");
                    return;
                }

                if (room.IsPointInFlatMesh(hPtLastKnownGoodPosition) && room.IsPointInFlatMesh(vPtLastKnownGoodPosition))
                {
                    roomDim.roomReference.SetDimensionLineLastKnownGoodPosition(hPtLastKnownGoodPosition, vPtLastKnownGoodPosition);
                }

                sketcher.ClearSelectedObjects();
                sketcher.selectedObjects.Add(roomDim.roomReference.GetSelectable());
            });

            return;
        }

        OpeningMeasureable openingMeasurable = _dimensionData.measurable as OpeningMeasureable;

        // diff is the new length minus the chord width. Index 1 splits it across both ends.
        // Example: chord 0.9 and value 1.2 give diff 0.3, so endDist grows by 0.15 and startDist
        // drops by 0.15. Indexes 0 and 2 are first mapped through SwapIndex against the world
        // start→end segment.
        if (openingMeasurable != null)
        {
            Opening opening = openingMeasurable.opening;
            float diff = 0f;
            float chord = opening.ChordWidth();
            diff = value - chord;
            int sideIndex = (int)direction;
            if (sideIndex != 1)
            {
                sideIndex = SwapIndex(direction, opening.GetWorldStartPt(), opening.GetWorldEndPt());
            }

            // The resize sits between StartResizeOpening and EndResizeOpening, under the
            // ResizeOpening undo type.
            ResizeHandler.StartResizeOpening(opening, UndoType.ResizeOpening, false);
            float startPortion = opening.startDist;
            float endPortion = opening.endDist;
            switch (sideIndex)
            {
                case 0:
                    endPortion = opening.endDist + diff;
                    break;
                case 2:
                    startPortion = opening.startDist - diff;
                    break;
                case 1:
                    diff = diff / 2;
                    endPortion = opening.endDist + diff;
                    startPortion = opening.startDist - diff;
                    break;
                default:
                    break;
            }

            OpeningHandler.ResizeOpening(opening, startPortion, endPortion, opening.top, opening.bottom, Vector3.zero, 0, true);
            MainSystem.shared.InformOpeningRefresh(opening, false);
            openingMeasurable.Refresh();
            ResizeHandler.EndResizeOpening(opening);
            Debug.Log("Expanded the room.");
            return;
        }

        int index = (int)direction;

        CurveMeasurable curveMeasurable = _dimensionData.measurable as CurveMeasurable;

        if (curveMeasurable != null)
        {
            // The undo entry is recorded before the change. The arc height is stored positive for
            // side index 0 and negative for the other side.
            if (curveMeasurable.isArcHeight)
            {
                Wall wall = curveMeasurable.measurable.wall;
                UndoAction.Add(UndoType.WallArcHeight, wall.gameObject, 0, true, null);
                if (curveMeasurable.side.GetSideIndex() == 0)
                {
                    wall.sideArcHeight = value;
                }
                else
                {
                    wall.sideArcHeight = -value;
                }

                wall.FixNeighbouringSideLengths(false);
            }
            else
            {
                // The segment is given end→start here, the reverse of the opening branch, before
                // the index becomes a WhichEnd.
                index = SwapIndex(direction, curveMeasurable.side.end, curveMeasurable.side.start);
                curveMeasurable.side.SetLength(value, (WhichEnd)index, 4);
            }

            Utils.CallMethodNextFrame(() => {
                curveMeasurable.measurable.sketcher.ClearSelectedObjects();
            });
        }


        WallsideMeasurable measurable = _dimensionData.measurable as WallsideMeasurable;
        if (measurable == null)
            return;
        WallSide side = measurable.wallSide;
        Wall wall1 = side.wall;
        var structure = measurable.sketcher;

        Vector3 start = side.start;
        Vector3 end = side.end;


        if (measurable.isRiseOrRun)
        {
            if (measurable.riseOrRun == RiseOrRun.Rise)
            {
                side.GetRisePoints(out start, out end);
            }
            else
            {
                side.GetRunPoints(out start, out end);
            }
        }

        // Same end→start order as the curve branch; the rise/run points above do not take part in
        // this mapping.
        index = SwapIndex(direction, side.end, side.start);

        // Hides the wall-selection UI of any selectable that belongs to the wall being resized.
        foreach (Selectable selectable in structure.selectables)
        {
            WallReference wallRef = selectable.entity.GetComponent<WallReference>();
            if (wallRef != null && wallRef.wall == wall1)
            {
                (selectable.select as Walkthrough2D.Sketch.SelectWall).Hide();
            }
        }


        if (measurable.isRiseOrRun)
        {
            side.SetRiseOrRun(value, measurable.riseOrRun, (WhichEnd)index);
        }
        else
        {
            // Bit 4 is always set, plus 1 when the dimension is shown by its parent element and 2
            // otherwise, so the flags are 5 or 6.
            var distFlags = 4;
            if (measurable.isShownByParentElement)
                distFlags |= 1;
            else
                distFlags |= 2;
            side.SetLength(value, (WhichEnd)index, distFlags);

            Utils.CallMethodNextFrame(() => {
                structure.ClearSelectedObjects();
            });
        }
    }

    ButtonDirection buttonDirecton;
    /// <summary>
    /// Normalises end−start and swaps 0↔2 when the segment points the positive way for the current
    /// axis class; index 1 never changes. Example: HORIZONTAL with a segment (0,0,0)→(4,0,0) has
    /// dir.x = 1, so 0 becomes 2. A zero-length segment gives NaN components, every comparison
    /// fails, and no swap happens.
    /// </summary>
    private int SwapIndex(ExpandDirection expandDirection, Vector3 startPt, Vector3 endPt)
    {
        int index = (int)expandDirection;
        Vector3 av = endPt - startPt;
        float mag = av.magnitude;
        Vector3 dir = av / mag;
        if (buttonDirecton == ButtonDirection.VERTICAL)
        {
            if (index == 0 && dir.z > 0)
                SwapIndex(ref index);
            else if (index == 2 && dir.z > 0)
                SwapIndex(ref index);
        }
        else if (buttonDirecton == ButtonDirection.HORIZONTAL)
        {
            if (index == 0 && dir.x > 0)
                SwapIndex(ref index);
            else if (index == 2 && dir.x > 0)
                SwapIndex(ref index);
        }
        else if (buttonDirecton == ButtonDirection.SLANT_LEFT)
        {
            if (index == 0 && dir.x > 0 && dir.z < 0)
                SwapIndex(ref index);
            else if (index == 2 && dir.x > 0 && dir.z < 0)
                SwapIndex(ref index);
        }
        else if (buttonDirecton == ButtonDirection.SLANT_RIGHT)
        {
            if (index == 0 && dir.x > 0 && dir.z > 0)
                SwapIndex(ref index);
            else if (index == 2 && dir.x > 0 && dir.z > 0)
                SwapIndex(ref index);
        }
        return index;
    }

    enum ButtonDirection
    {
        VERTICAL, HORIZONTAL,
        SLANT_LEFT, SLANT_RIGHT
    }

    /// <summary>
    /// Rounds the angle after Utils.StandardAngle. 0 or 180 gives HORIZONTAL and 90 or 270 gives
    /// VERTICAL. 91–179 or above 270 gives SLANT_LEFT, and anything else, such as 45, gives
    /// SLANT_RIGHT.
    /// </summary>
    private ButtonDirection GetButtonDirection(float angle)
    {
        angle = Utils.StandardAngle(angle);
        int roundedAngle = Mathf.RoundToInt(angle);
        if (roundedAngle == 0 || roundedAngle == 180) return ButtonDirection.HORIZONTAL;
        if (roundedAngle == 90 || roundedAngle == 270) return ButtonDirection.VERTICAL;
        if ((roundedAngle > 90 && roundedAngle < 180) || roundedAngle > 270) return ButtonDirection.SLANT_LEFT;
        return ButtonDirection.SLANT_RIGHT;
    }

    /// <summary>
    /// Swaps 0 and 2 and leaves any other value as it is.
    /// </summary>
    private void SwapIndex(ref int index)
    {
        if (index == 0)
        {
            index = 2;
            return;
        }
        if (index == 2)
        {
            index = 0;
            return;
        }
    }

    /// <summary>
    /// Returns false when the measurable is not a WallMeasurable.
    /// </summary>
    private bool IsCurvedWall()
    {
        var measurable = _dimensionData.measurable as WallMeasurable;
        if(measurable == null)
        {
            return false;
        }
        return measurable.wall.IsCurved();
    }

    /// <summary>
    /// Invoked by Update on Enter while editing. AddListeners subscribes Shake, and RemoveListener
    /// sets it to null.
    /// </summary>
    public delegate void OnEnterPressed();
    public OnEnterPressed onEnterPressed;

    /// <summary>
    /// DOShakePosition runs for 0.8 s with strength 17, vibrato 11, randomness 50, snapping and
    /// fade-out, and DoneShaking resets the guard once it completes.
    /// </summary>
    void Shake()
    {
        RectTransform panel = UIHelper.FindObject<RectTransform>(_dimensionEditView.transform, "DimensionPanel");
        if (panel != null && isDoneShaking)
        {
            isDoneShaking = false;
            panel.DOShakePosition(0.8f, 17, 11, 50, true, true).OnComplete(DoneShaking);
            NotificationController.ShowNonPersistent("Please select a direction to resize", "warning", UITheme.Colors.error_color.color);
        }
    }

    void DoneShaking()
    {
        isDoneShaking = true;
    }

    /// <summary>
    /// Reads a float from the start of the text with Utils.ReadFloat.
    /// </summary>
    private float GetTextValue(string text)
    {
        var inputString = text;
        var idx = 0;
        return Utils.ReadFloat(inputString, ref idx);
    }

    private void Awake()
    {
        controller = CameraController.self;
    }

    private CameraController controller;
    private void Update()
    {
        // All three conditions are checked in this order, so onEnterPressed is invoked only while
        // a dimension is set and the editor is open.
        if (_dimensionData != null && Utils.WasEnterHit() && _isEditingDimension)
        {
            onEnterPressed();
        }
        if (_dimensionEditView != null && _isEditingDimension && controller.leica.IsConnected)
        {
            SetLeicaValueToEditView();
        }
    }

    /// <summary>
    /// Runs only when the device reports a new distance. The reading goes into the field rounded to
    /// three decimals. If it equals the reading stored at the previous change, or the inclination
    /// repeats after an inclination change, the value is applied in autoExpandDirection. The stored
    /// readings are refreshed at the end of each call.
    /// </summary>
    private void SetLeicaValueToEditView()
    {
        if (controller.leica.IsDistanceChanged())
        {
            var leica = controller.leica;
            Debug.LogError("SetLeicaValueToEditView");
            double distance = 0;
            // Get the distance changed from Disto
            distance = leica.GetDistance() ;
            leica.SetDistanceChanged(false) ;

            // Populate the View
            _dimensionEditView.inputField.text = System.Math.Round(distance, 3).ToString();
            _dimensionEditView.transform.SetAsLastSibling();
            _dimensionEditView.apexInputField.SetToNumberPadCustom();
            _dimensionEditView.apexInputField.Select();

            // If it's Dist, click Apply then send signal to go next
            if (leica.prevDistance == leica.GetDistance())
            {
                ApplyCallback(autoExpandDirection, true);
                // Deferred to the next frame, after ApplyCallback has hidden the editor and
                // applied the length.
                Utils.CallMethodNextFrame(() =>
                {
                    GoToNextSide(autoExpandDirection);
                });
                leica.SetInclinationChanged(false);
                leica.prevDistance = 0;
                leica.prevInclination = 0;
            }
            
            //  If it's Incline, click Apply then send signal to go next
            if(leica.prevInclination == leica.GetInclination() && leica.IsInclinationChanged())
            {
                ApplyCallback(autoExpandDirection, true);
                Utils.CallMethodNextFrame(() =>
                {
                    GoToNextSide(autoExpandDirection);
                });
                leica.SetInclinationChanged(false);
                leica.prevDistance = 0;
                leica.prevInclination = 0;
            }
            
            leica.prevDistance = leica.GetDistance();
            leica.prevInclination = leica.GetInclination();
            populatedFromDisto = true;
        }
    }
    
    /// <summary>
    /// Goes to the neighbouring wall vector in the room at the end given by expandDirection cast to
    /// WhichEnd, and opens the editor on the first dimension view for that side. dimensionData
    /// still refers to the dimension just edited, because Hide does not clear it.
    /// </summary>
    void GoToNextSide(ExpandDirection expandDirection)
    {
        var dimensionObject = dimensionData.measurable as WallsideMeasurable;
        if (dimensionObject == null)
            return;
        
        var structure = dimensionObject.sketcher;
        var currentWallVec = dimensionObject.wallSide.GetWallVec();
        var nextWallVec = currentWallVec.NextInRoom((WhichEnd)expandDirection, 0, false);
        
        foreach (var dimension2D in structure.dimensionGroup.views)
        {
            var measurable = dimension2D.metaData.measurable as WallsideMeasurable;
            if (measurable != null)
            {
                if (measurable.wallSide == nextWallVec.wallSide)
                {
                    CreateAndShowEditView(dimension2D);
                    populatedFromDisto = true;
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Runs after every Update, so the editor is placed using this frame's changes before the
    /// new-object flag is cleared.
    /// </summary>
    private void LateUpdate()
    {
        UpdatePosition();
        hasNewDimensionObject = false;
    }

    /// <summary>
    /// Drops every reference, so the next CreateEditView instantiates a fresh view.
    /// </summary>
    public void Clean()
    {
        if (_dimensionEditView != null)
        {
            _dimensionEditView.transform = null;
        }
        _dimensionEditView = null;
        _dimensionObject = null;
    }

    /// <summary>
    /// Key codes are allowed only while the input field is not focused; the view must already
    /// exist.
    /// </summary>
    public bool IsKeyCodeAllowed()
    {
        return !_dimensionEditView.inputField.isFocused;
    }
}
