/*
 * Shows and edits a room's imperial dimension as a TextMeshPro label attached to a room label.
 * CreateImperialLabel builds the entity, links it to the room and fills the text from
 * room.imperialDimension. EditLabel opens the shared input field from the base class and hooks
 * TabCycle to the field's updates, so each Tab press appends unit characters. StopLabelEdit parses
 * the typed text, records an undo step before writing a changed value back to the room, and
 * releases the input field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D
{
    public class ImperialLabel : RoomLabelBase
    {
        /// <summary>
        /// Counts appended units from 0 up to units.Length + 2 (5); values 3 and 4 wrap back onto
        /// units[0] and units[1] for the second measurement.
        /// </summary>
        int _unitsPtr;
        public string[] units = new string[] { "'", "\"", "x" };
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

        public static ImperialLabel CreateImperialLabel(RoomLabel _roomLabel)
        {
            BaseEntity entity = BaseEntity.Create();
            ImperialLabel label = entity.AddComponent<ImperialLabel>();
            // Initialise must run before CreateLabel, because CreateLabel reads is3D and
            // transform2D through roomLabel, which returns the RoomLabel stored here; SetDimension
            // comes after CreateLabel since labelTMP only exists once the label is created.
            label.Initialise(_roomLabel);
            _roomLabel.room.labels.Add(label);
            entity.cached.labelReference = label;

            // create imperial and set it
            label.CreateLabel("Imperial_Dimension", true);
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
            return room.imperialDimension.GetStringEquivalent();
        }
        public override void EditLabel()
        {
            // The base EditLabel creates the input field, so the listener and validation calls
            // below depend on it having run first.
            EditLabel(this, labelTMP.text);
            editLabelInputField.AddOnUpdateListener(TabCycle);
            editLabelInputField.AllowNumbersOnly();
            editLabelInputField.SetToNumberPadCustom();
            OnScreenKeyboard osk = CameraController.self.onScreenKeyboard;
            GameObject key53 = osk.GetSpecialKeyGO("Key 53");
            if (key53 != null)
            {
                _checkBtn = key53.GetComponent<Button>();
                // Existing listeners on key 53 are cleared so a press runs only the handler added
                // here; its caption starts as the unit the first Tab will append.
                _checkBtn.onClick.RemoveAllListeners();
                _checkBtn.onClick.AddListener(() => { osk.WriteSpecialKey(10); }); //set Key_53 onclick to toggle unit which enters characters into the commandBar
                _checkBtnText.text = units[0];
            }
        }
        public override void StopLabelEdit()
        {
            if (!isEditing)
                return;
            // The label is reset to the stored text before comparing, so an unchanged or empty
            // edit leaves the display as it was.
            SetDimension();
            var storedText = GetStoredText();
            var valueStr = editLabelInputField.inputField.text;
            var value = ImperialDimension.Parse(editLabelInputField.inputField.text);
            var currentValue = ImperialDimension.Parse(storedText);
            // An empty field or a value that parses equal to the stored one changes nothing;
            // otherwise the undo entry is taken before the dimension is overwritten, so it
            // captures the old state.
            if (!string.IsNullOrEmpty(valueStr) && !currentValue.Equals(value))
            {
                UndoAction.Add(UndoType.ChangeRoomName, _roomEntity.room.gameObject, flags: 0, includeParent: true);
                _roomEntity.room.imperialDimension = value;
            }
            editLabelInputField.RemoveOnUpdateListener(TabCycle);
            if (_checkBtn != null)
                CameraController.self.onScreenKeyboard.SetDefaultKey53Listener();
            // Resetting the pointer makes the next edit start again from the foot mark.
            _unitsPtr = 0;
            roomLabel.StopLabelEdit(this);
        }
        void TabCycle()
        {
            // --- press tab key to cycle char units(feet, inch, fraction) ---
            if (Input.GetKeyDown(KeyCode.Tab) || InputSimulate.GetKeyDown(KeyCode.Tab))
                if (editLabelInputField.inputField.isFocused)      
                {
                    // Validation is cleared before the unit characters are appended, and
                    // numbers-only validation is applied again at the end of this branch.
                    editLabelInputField.ResetCharacterValidation();
                    // Trace from 0: Tab 1 appends the foot mark (ptr 1), Tab 2 the inch mark plus
                    // the x separator below (ptr 3), Tab 3 the foot mark (ptr 4) and Tab 4 the
                    // inch mark (ptr 5). Typing 12, 6, 10, 4 between Tabs yields 12' 6" x 10' 4",
                    // and at 5 further Tabs append nothing.
                    if (_unitsPtr == units.Length + 2)
                    {
                        _checkBtnText.text = "✔";
                        CameraController.self.onScreenKeyboard.SetDefaultKey53Listener();
                        return;
                    }
                    
                    editLabelInputField.inputField.text += units[_unitsPtr > 2 ? _unitsPtr - units.Length : _unitsPtr] + " ";
                    _unitsPtr++;

                    //add ' component between the inch and fraction chars
                    if (_unitsPtr == units.Length - 1) //2
                    {
                        editLabelInputField.inputField.text += units[_unitsPtr] + " ";
                        _unitsPtr++;
                    }
                        
                    // The caption previews the unit the next Tab will append, using the same
                    // wrap-around index, so after Tab 2 it shows the foot mark again.
                    _checkBtnText.text = units[_unitsPtr > 2 ? _unitsPtr - units.Length : _unitsPtr];
                    
                    // The caret is moved to the end so typing continues after the appended units.
                    editLabelInputField.inputField.caretPosition = editLabelInputField.inputField.text.Length;

                    if (_unitsPtr == units.Length + 2)
                    {
                        _checkBtnText.text = "✔";
                        CameraController.self.onScreenKeyboard.SetDefaultKey53Listener();
                    }
                    editLabelInputField.AllowNumbersOnly();
                }
        }

        public bool IsChanged()
        {
            // True when the displayed text differs from the text formatted from the stored
            // dimension.
            return !labelTMP.text.Equals(GetStoredText());
        }
        public bool IsSameRoom(RoomLabel _roomLabel)
        {
            return _roomLabel.room == _roomEntity.room;
        }
    }
}
