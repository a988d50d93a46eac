/*
 * Keeps the in-place text field for editing a room label lined up with that label, running once
 * per Update call with the current structure. Update first looks for a label, taken only when
 * every selected object with a label belongs to the same room. It then copies typed text into the
 * label, moves the field to the label's on-screen centre, resizes its font and rectangle, and
 * handles Escape and Enter. The fields _labelRef and _bounds carry that label and its bounds
 * between these helper calls, and _bounds is cleared when Update returns. Font changes are applied
 * after a short delay through a coroutine started on the walkthrough controller.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D.Sketch

{
    public class UpdateSelectedRoomLabelEditInputField : IUpdateWalkthrough2D
    {
        W2DStructure _structure;

        /// <summary>
        /// The label being edited in this call; Update sets it and FinishRoomLabel clears it, and
        /// the helpers below read it.
        /// </summary>
        RoomLabelBase _labelRef;
        Bounds _bounds;
        /// <summary>
        /// Records the last font size applied by ChangeFontSizeDelay.
        /// </summary>
        int _prevFontSize;

        public void Update(W2DStructure structure)
        {
            _structure = structure;

            _labelRef = GetLabelIfSoleSelected();

            if (_labelRef != null)
            {
                _bounds = _labelRef.lastValidBounds;

                CopyEditRoomNameToRoomName();

                UpdatePosition();

                UpdateFontSize();

                UpdateSizeDelta();

                UpdateInputs();

                RefocusInputField();
            }
            else if (IsAnyRoomLabelSelected())
            {
                DeselectAllRoomLabels();
            }

            // Reset on every call so bounds are not kept past the call they were read in.
            _bounds = new Bounds();
        }

        void DeselectAllRoomLabels()
        {

        }

        /// <summary>
        /// While the label is in edit mode, its visible text follows whatever is typed in the field
        /// on each call.
        /// </summary>
        void CopyEditRoomNameToRoomName()
        {
            if (_labelRef.isEditing)
            {
                _labelRef.labelTMP.text = _labelRef.editLabelInputField.inputField.text;
            }
        }

        void UpdatePosition()
        {
            // The bounds centre is in label space, so it is taken to world space first and then to
            // a screen position for the UI field.
            var boundsPosInWorldSpace = _labelRef.LabelBoundsToWorldSpace(_bounds.center);
            var newPos = _structure.GetScreenClickPosition(boundsPosInWorldSpace);
            _labelRef.editLabelInputField.transform.position = newPos;
        }

        void UpdateFontSize()
        {
            // Font size scales with the label's z extent relative to the camera's orthographic
            // size, so zooming out shrinks the text. Example: extent 2, size 10, and 3 lines of
            // which 2 remain after trimming gives 0.2 × 3/2 / 3 = 0.1, so the font size becomes
            // 0.1 × the canvas scaler height.
            var ratio = _bounds.extents.z / _structure.camera.orthographicSize;

            var visibleLines = NumVisibleLines();
            var numLines = NumLines();

            if (visibleLines > 0)
                ratio *= ((float)numLines / visibleLines);

            ratio /= numLines;

            // Only a mismatch starts the delayed change, and the coroutine checks the size again
            // before writing it.
            if (_labelRef.editLabelInputField.inputField.textComponent.fontSize != (int)(ratio * UIHelper.canvasScalerHeight))
            {
                CameraController.self.w2dController.StartCoroutineFromMono(ChangeFontSizeDelay(ratio));
            }
        }

        IEnumerator ChangeFontSizeDelay(float ratio)
        {
            // After the wait the label may have been finished, so the coroutine stops if _labelRef
            // is null and compares the size again before applying it.
            yield return new WaitForSeconds(0.1f);

            if (_labelRef == null)
                yield break;

            if (_labelRef.editLabelInputField.inputField.textComponent.fontSize != (int)(ratio * UIHelper.canvasScalerHeight))
            {
                _labelRef.editLabelInputField.inputField.textComponent.fontSize = (int)(ratio * UIHelper.canvasScalerHeight);
                _prevFontSize = (int)(ratio * UIHelper.canvasScalerHeight);
            }
        }

        void UpdateSizeDelta()
        {
            var mEditLabelInputField = _labelRef.editLabelInputField;
            var rectTransform = mEditLabelInputField.transform as RectTransform;
            var textComponent = _labelRef.editLabelInputField.inputField.textComponent;

            var textValue = textComponent.text;

            var tg = new TextGenerator();
            // Unbounded settings with generateOutOfBounds let the generator report the full width
            // of the text without wrapping.
            var tgs = textComponent.GetGenerationSettings(new Vector2(float.MaxValue, float.MaxValue));
            tgs.generateOutOfBounds = true;

            // The width is the larger of twice the component's preferred width and three times the
            // generated width, plus 30.
            var textWidth = tg.GetPreferredWidth(textValue, tgs) * 3f;
            var validWidth = Mathf.Max(textComponent.preferredWidth * 2f, textWidth) + 30f;

            // Height allows 1.24 font sizes per line plus 13, never less than the preferred
            // height; font size 20 with 2 lines gives 62.6.
            var textHeight = (textComponent.fontSize * NumLines() * 1.24f) + 13;
            textHeight = Mathf.Max(textComponent.preferredHeight, textHeight);

            rectTransform.sizeDelta = new Vector2(validWidth, textHeight);
        }

        /// <summary>
        /// Sums each character's advance after asking the font to place the characters in its
        /// texture at the component's size and style.
        /// </summary>
        float CalculateTextWidth(Text textComponent, string textValue)
        {
            var fontSize = textComponent.fontSize;
            var fontStyle = textComponent.fontStyle;
            var font = textComponent.font;

            font.RequestCharactersInTexture(textValue, fontSize, fontStyle);

            CharacterInfo characterInfo = new CharacterInfo();
            float width = 0;
            var textLength = textValue.Length;

            for (int i = 0; i < textLength; i++)
            {
                font.GetCharacterInfo(textValue[i], out characterInfo, fontSize, fontStyle);
                width += characterInfo.advance;
            }

            return width;
        }

        bool IsAnyRoomLabelSelected()
        {
            var selectableObjects = _structure.selectedObjects;
            var numObjects = selectableObjects.Count;
            for (int i = 0; i < numObjects; i++)
            {
                var label = selectableObjects[i].entity.cached.labelReference;
                if (label != null)
                    return true;
            }

            return false;
        }

        RoomLabelBase GetLabelIfSoleSelected()
        {
            if (_structure.selectedObjects == null)
                return null;

            var numObjects = _structure.selectedObjects.Count;
            ArchRoom selectedRoom = null;
            RoomLabelBase editedLabel = null;
            // Selected objects without a label are skipped; labels from two different rooms give
            // null, and with one room the edited label of the last labelled object is kept.
            for (int i = 0; i < numObjects; i++)
            {
                var label = _structure.selectedObjects[i].entity.cached.labelReference;

                if (label != null)
                {
                    if (selectedRoom != null && label.room != selectedRoom)
                        return null;

                    selectedRoom = label.room;
                    editedLabel = label.roomLabel.editedLabel;

                }
            }

            // A label is returned only if it has an edit field to position.
            if (editedLabel != null && editedLabel.editLabelInputField != null)
                return editedLabel;

            else
                return null;
        }

        void UpdateInputs()
        {
            // Escape always ends editing, while Enter ends it only for single-line fields, so
            // Enter in a multi-line field does not end editing.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelEditRoomLabel();
            }

            if (Utils.WasEnterHit())
            {
                if (!IsMultiLine())
                {
                    FinishRoomLabel();
                }
            }
        }

        void RefocusInputField()
        {
            if (_labelRef != null && _structure.input.clickEnd)
            {
                var wasClickUpOverUI = _structure.input.wasClickUpOverUI;
            }
        }

        void FinishRoomLabel()
        {
            // Clears _labelRef and _bounds after deselecting.
            DeselectRoomLabel();

            _labelRef = null;
            _bounds = new Bounds();
        }

        void CancelEditRoomLabel()
        {
            FinishRoomLabel();
        }

        void DeselectRoomLabel()
        {
            var selectable = _labelRef.GetSelectable();
            // If the selectable is not in the selection, nothing happens; otherwise its flag is
            // cleared, it is removed, and the structure is marked dirty.
            if (_structure.selectedObjects.Contains(selectable))
            {
                if (selectable.IsSelected)
                {
                    selectable.IsSelected = false;
                }

                _structure.selectedObjects.Remove(selectable);
                _structure.isSelectedObjectDirty = true;
            }
        }

        bool IsMultiLine()
        {
            return (_labelRef.editLabelInputField.inputField.lineType != InputField.LineType.SingleLine);
        }

        /// <summary>
        /// Counts newline characters plus one, and a single-line field is one line. With
        /// visibleOnly the text is trimmed first, so "a\nb\n" counts 3 lines but 2 visible.
        /// </summary>
        int NumLines(bool visibleOnly = false)
        {
            if (!IsMultiLine())
                return 1;

            string textValue = _labelRef.editLabelInputField.inputField.text;
            if (visibleOnly)
            {
                textValue = textValue.Trim();
            }

            int crpos = 1;
            int lpos = -1;

            while ((lpos = textValue.IndexOf("\n", lpos + 1)) >= 0)
            {
                crpos++;
            }

            return crpos;
        }

        int NumVisibleLines()
        {
            return NumLines(true);
        }
    }
}
