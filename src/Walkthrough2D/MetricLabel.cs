/*
 * Shows and edits a room's metric dimension as a TextMeshPro label on a room label, with a
 * two-step metre unit cycle. CreateMetricLabel builds the label and links it to the room.
 * EditLabel opens the base-class input field and hooks TabCycle to its updates. StopLabelEdit
 * parses the text, records an undo step and writes a changed value back to room.metricDimension
 * before releasing the field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D
{
    public class MetricLabel : RoomLabelBase
    {
        /// <summary>
        /// _unitCount is the number of measurements that take a metre unit; _unitsPtr counts how
        /// many have received one, from 0 to _unitCount.
        /// </summary>
        int _unitsPtr, _unitCount = 2;
        RoomLabel _roomEntity;
        Button _checkBtn;
        Text _checkBtnText
        {
            get
            {
                return _checkBtn ? _checkBtn.GetComponentInChildren<Text>() : null;
            }
        }
        public override RoomLabel roomLabel
        {
            get
            {
                return _roomEntity;
            }
        }

        public static MetricLabel CreateMetricLabel(RoomLabel _roomLabel)
        {
            BaseEntity entity = BaseEntity.Create();
            MetricLabel label = entity.AddComponent<MetricLabel>();
            // Initialise runs first because CreateLabel reaches is3D and transform2D through the
            // roomLabel stored here.
            label.Initialise(_roomLabel);
            _roomLabel.room.labels.Add(label);
            entity.cached.labelReference = label;

            // create metric and set it
            label.CreateLabel("Metric_Dimension", true);
            label.SetDimension();
            return label;
        }
        public void Initialise(RoomLabel _roomLabel)
        {
            _roomEntity = _roomLabel;
        }
        public void SetDimension()
        {
            if (labelTMP != null)
                labelTMP.text = GetStoredText();
        }

        public override string GetStoredText()
        {
            return room.metricDimension.GetStringEquivalent();
        }
        public override void EditLabel()
        {
            EditLabel(this, labelTMP.text);
            editLabelInputField.AddOnUpdateListener(TabCycle);
            editLabelInputField.AllowNumbersOnly();
            editLabelInputField.SetToNumberPadCustom();
            OnScreenKeyboard osk = CameraController.self.onScreenKeyboard;
            GameObject key53 = osk.GetSpecialKeyGO("Key 53");
            if (key53 != null)
            {
                _checkBtn = key53.GetComponent<Button>();
                _checkBtn.onClick.RemoveAllListeners();
                _checkBtn.onClick.AddListener(() => { osk.WriteSpecialKey(10); }); //set Key_53 onclick to toggle unit which enters characters into the commandBar
                // The caption stays m until both units are in, when TabCycle switches it to a
                // tick.
                _checkBtnText.text = "m";
            }
        }
        public override void StopLabelEdit()
        {
            if (!isEditing)
                return;
            var storedText = GetStoredText();
            var valueStr = editLabelInputField.inputField.text;
            var value = MetricDimension.Parse(valueStr);
            var currentValue = MetricDimension.Parse(storedText);
            // An empty field or a value equal to the stored one is ignored; otherwise the undo
            // entry is recorded before the room's dimension is replaced, so undo restores the old
            // value.
            if (!string.IsNullOrEmpty(valueStr) && !currentValue.Equals(value))
            {
                UndoAction.Add(UndoType.ChangeRoomName, _roomEntity.room.gameObject, flags: 0, includeParent: true);
                _roomEntity.room.metricDimension = value;
            }

            editLabelInputField.RemoveOnUpdateListener(TabCycle);
            // Key 53's default listener is restored and the button reference dropped, so the next
            // edit looks the key up again.
            CameraController.self.onScreenKeyboard.SetDefaultKey53Listener();
            _checkBtn = null;
            // Resetting the pointer lets the next edit run the unit cycle from the start.
            _unitsPtr = 0;
            roomLabel.StopLabelEdit(this);
        }
        void TabCycle()
        {
            // --- press tab key to cycle char units ---
            if (Input.GetKeyDown(KeyCode.Tab) || InputSimulate.GetKeyDown(KeyCode.Tab))
                if (editLabelInputField.inputField.isFocused)
                {
                    editLabelInputField.ResetCharacterValidation();
                    // Trace: typing 4 then Tab gives "4m x " (ptr 1); typing 2.5 then Tab gives
                    // "4m x 2.5m" (ptr 2) and shows the tick. Further Tabs return here without
                    // appending.
                    if (_unitsPtr == _unitCount)
                        return;

                    editLabelInputField.inputField.text += "m";
                    _unitsPtr++;

                    //add separator between the two dimensions
                    if (_unitsPtr == _unitCount - 1)
                        editLabelInputField.inputField.text += " x ";

                    // The caret is moved to the end so typing continues after the appended unit.
                    editLabelInputField.inputField.caretPosition = editLabelInputField.inputField.text.Length;

                    if (_unitsPtr == _unitCount)
                    {
                        _checkBtnText.text = "✔";
                        CameraController.self.onScreenKeyboard.SetDefaultKey53Listener();
                    }
                    editLabelInputField.AllowNumbersOnly();
                }
        }

        public bool IsChanged()
        {
            return !labelTMP.text.Equals(GetStoredText());
        }
        /// <summary>
        /// Delegates to the owning room label's RefreshRoomDimensions.
        /// </summary>
        public void Recreate()
        {
            _roomEntity.RefreshRoomDimensions();
        }
        public bool IsSameRoom(RoomLabel _roomLabel)
        {
            return _roomLabel.room == _roomEntity.room;
        }
    }
}
