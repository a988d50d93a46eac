/*
 * Provides the shared machinery for room labels: creating the TextMeshPro object under the room
 * entity, opening and closing the edit input field, measuring the label's bounds, and converting
 * points between world space and the label's bounds space. Edit state lives on the owning
 * RoomLabel (editedLabel, _editLabelInputField, preEditName), so the properties here read through
 * roomLabel and one label per room label is edited at a time. Subclasses override GetStoredText,
 * EditLabel and StopLabelEdit. Their overrides call EditLabel(label, value) to open the field and
 * StopLabelEdit(label) to tear it down.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Walkthrough2D
{
    /// Mainly 3 types of label:
    /// 1. Abstract global room labels; will hook on to building level labels (same but different) or the TOP attribute label (Dimension)
    /// 2. 3 types of label:
    /// - name label "Room 1"
    /// - dimension label is three grouped labels "4m x 2.5m"
    /// - type ☑ custom label "Sample Room" / "Outline Room" / "Occupancy"
    /// 3. Tag labels "X = -3.8"
    public class RoomLabelBase : BaseComponent
    {
        public static Color DEFAULT_COLOR = Color.black;
        /// <summary>
        /// Static initialisers run in declaration order, so this takes the black from DEFAULT_COLOR
        /// above.
        /// </summary>
        public static Color DEFAULT_DIMENSION_COLOR = DEFAULT_COLOR;
        public static Color COLOR_3D = Color.white;
        static Color COLOR_OUTLINE = Color.black;
        string gothicFont = "Fonts & Materials/Century_Gothic_Regular SDF";
        string arialNarrowFont = "Fonts & Materials/ARIALN SDF";
        /// <summary>
        /// Last bounds accepted by lastValidBounds, returned while the label is hidden or its
        /// measured size is negative.
        /// </summary>
        protected Bounds _lastValidBounds;

        private TMP_FontAsset targetFont
        {
            get
            {
                // The font is loaded on each access; the as cast yields null if the resource is
                // missing or is not a TMP font asset.
                return Resources.Load(arialNarrowFont) as TMP_FontAsset;
            }
        }
        public virtual RoomLabel roomLabel
        {
            get;
        }
        public GameObject labelGO
        {
            get;
            protected set;
        }
        public TextMeshPro labelTMP
        {
            get;
            protected set;
        }
        public Transform transform2D
        {
            get
            {
                return W2DUtils.GetTransform(roomLabel.entity);
            }
        }
        public bool is3D
        {
            get
            {
                return roomLabel._is3D;
            }
        }
        public ArchRoom room
        {
            get
            {
                return roomLabel._room;
            }
        }
        public APEXInputField editLabelInputField
        {
            get
            {
                return roomLabel._editLabelInputField;
            }
        }
        public bool isEditing
        {
            get
            {
                // True only for the label the owning room label records as edited, and only while
                // the input field exists; StopLabelEdit(label) clears both.
                return editLabelInputField != null && ReferenceEquals(this, roomLabel.editedLabel);
            }
        }
        public bool isVisible
        {
            get
            {
                // Requires alpha of 0.98 or more, non-empty text and the label object itself
                // active, so a faded or blank label counts as hidden.
                return labelTMP != null && labelTMP.color.a >= 0.98f && !string.IsNullOrEmpty(labelTMP.text) && labelTMP.gameObject.activeSelf;
            }
        }
        public Bounds lastValidBounds
        {
            get
            {
                if (!isVisible)
                    return _lastValidBounds;
                // Recomputed on every read while visible; a valid result replaces the cache, so
                // callers get the last good bounds whenever measurement fails.
                Bounds bounds = CalculateTMPBounds(labelTMP.textBounds, labelTMP.rectTransform as RectTransform);
                if (bounds.size.x < 0f || bounds.size.z < 0f)
                    return _lastValidBounds;
                return _lastValidBounds = bounds;
            }
        }

        public void AddMenuButtonListener(UnityAction action)
        {
            // The null check goes through menuButton so the button is looked up first; the
            // listener is then added to the cached field.
            if (menuButton != null)
                _menuButton.onClick.AddListener(action);
        }
        public void RemoveListeners()
        {
            if (menuButton != null)
                _menuButton.onClick.RemoveAllListeners();
        }
        public void CreateLabel(string name, bool isDimension)
        {
            // is3D chooses white, underlaid text or black text. Dimension labels get their colour
            // set again here, while other 3D labels are made bold.
            labelGO = is3D ? AddLabel3D() : AddLabel();
            labelGO.name = name;
            labelTMP = labelGO.GetComponent<TextMeshPro>();
            if (isDimension)
                labelTMP.color = is3D ? COLOR_3D : DEFAULT_DIMENSION_COLOR;
            else if (is3D)
            {
                labelTMP.fontStyle = FontStyles.Bold;
            }
        }
        GameObject AddLabel()
        {
            GameObject go = new GameObject("New_Label");
            go.transform.SetParent(transform2D);
            go.AddComponent<LayoutElement>();
            TextMeshPro textMesh = go.AddComponent<TextMeshPro>();
            textMesh.font = targetFont;
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.color = DEFAULT_COLOR;
            textMesh.enableWordWrapping = false;
            textMesh.isOrthographic = true;
            textMesh.overflowMode = TextOverflowModes.Overflow;
            // fontMaterial gives this label its own material instance, so the underlay keyword is
            // switched off for this label only.
            textMesh.fontMaterial.DisableKeyword("UNDERLAY_ON");
            go.GetComponent<RectTransform>().rotation = new Quaternion(0f, 0f, 0f, 0f);
            return go;
        }
        GameObject AddLabel3D()
        {
            GameObject go = new GameObject("New_Label");
            go.transform.SetParent(transform2D);
            go.AddComponent<LayoutElement>();
            TextMeshPro textMesh = go.AddComponent<TextMeshPro>();
            textMesh.font = targetFont;
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.color = COLOR_3D;
            textMesh.enableWordWrapping = false;
            textMesh.isOrthographic = true;
            textMesh.overflowMode = TextOverflowModes.Overflow;
            // 3D labels enable the underlay, and their local position is zeroed so they sit on the
            // entity's origin.
            textMesh.fontMaterial.EnableKeyword("UNDERLAY_ON");
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.rotation = new Quaternion(0f, 0f, 0f, 0f);
            rect.localPosition = Vector3.zero;
            return go;
        }
        Bounds CalculateTMPBounds(Bounds bounds, RectTransform rectXform)
        {
            Bounds modifiedBounds = bounds;
            Transform entityTransform = W2DUtils.GetTransform(roomLabel);
            // The centre is the entity's world position plus the label's local offset passed
            // through Utils.RotateX90. The size's y and z are then swapped so the text height lies
            // along z, the axis that lastValidBounds checks alongside x.
            modifiedBounds.center = (entityTransform.position + Utils.RotateX90(labelGO.transform.localPosition));
            Vector3 size = modifiedBounds.size;
            Utils.Swap(ref size.y, ref size.z);
            modifiedBounds.size = size;

            if (CameraController.self.showRoomLabelBounds)
                Utils.DebugDrawBounds(modifiedBounds, Color.blue);
            return modifiedBounds;
        }

        // ---- base ----
        public virtual string GetStoredText()
        {
            // The base returns null; subclasses return the text formatted from the room's stored
            // value.
            return null;
        }
        public virtual void EditLabel()
        {
        }
        public virtual void StopLabelEdit()
        {
        }

        // ---- room label stuff ----
        public void EditLabel(RoomLabelBase label, string value, bool multiLine = false)
        {
            RoomLabelBase editedLabel = roomLabel.editedLabel;
            // A label already being edited is stopped first through its own override, so its value
            // is committed before the shared field is replaced.
            if (editedLabel != null) editedLabel.StopLabelEdit();

            roomLabel.editedLabel = label;
            roomLabel._editLabelInputField = APEXInputField.CreateThemedInstance();

            // This must follow the field's creation and the editedLabel assignment: the buttons
            // are parented to the field, and GetTickButton returns null unless this label
            // isEditing.
            AddTickCrossButtons();
            editLabelInputField.gameObject.layer = LayerMask.NameToLayer("SketchDeselectExempted");
            RectTransform rtrans = editLabelInputField.transform as RectTransform;
            rtrans.SetParent(CameraController.self.newCanvas.transform);
            rtrans.localScale = Vector3.one;
            int index = MainSystem.shared.dimensionsPanel.transform.GetSiblingIndex() + 1;
            rtrans.SetSiblingIndex(index); //place below dimension panel so we can click while typing

            InputField fieldInput = editLabelInputField.inputField;
            // Input is capped at 30 characters.
            fieldInput.characterLimit = 30;
            if (multiLine)
                fieldInput.lineType = InputField.LineType.MultiLineNewline;

            Text textComp = fieldInput.textComponent;
            // preEditName keeps the starting text on the room label alongside the field.
            roomLabel.preEditName = fieldInput.text = value;
            textComp.horizontalOverflow = HorizontalWrapMode.Overflow;
            textComp.verticalOverflow = VerticalWrapMode.Overflow;
            textComp.alignment = TextAnchor.MiddleCenter;
            ApplyTextTheme.ApplyArialH1(textComp);
            ApplyButtonTheme.ApplyInputFieldColor(editLabelInputField.GetComponent<EInputField>());
            // Focuses the field so typing goes straight into it.
            editLabelInputField.ActivateInputField();
        }
        public void StopLabelEdit(RoomLabelBase label)
        {
            if (!label.isEditing)
                return;
            // Clears this instance's cached bounds so stale bounds are not returned after editing.
            _lastValidBounds = new Bounds();

            // Listeners are removed and the field deactivated before it is destroyed. Both shared
            // references are then cleared, so isEditing becomes false for every label of this room
            // label.
            editLabelInputField.inputField.onEndEdit.RemoveAllListeners();
            editLabelInputField.DeactivateInputField();
            Destroy(editLabelInputField.gameObject);
            roomLabel._editLabelInputField = null;
            roomLabel.editedLabel = null;
        }
        public Button GetEditButton(int index)
        {
            if (!isEditing)
                return null;
            // The tick-and-cross object added by AddTickCrossButtons is the field's last child,
            // and its children are menu (0), tick (1) and cross (2). The method returns null when
            // not editing.
            return editLabelInputField.transform.GetChild(editLabelInputField.transform.childCount - 1).GetChild(index).GetComponent<Button>();
        }
        public Button GetTickButton()
        {
            return GetEditButton(1);
        }
        public Button GetCrossButton()
        {
            return GetEditButton(2);
        }
        public void ShowMenuButton(bool isActive)
        {
            menuButton.gameObject.SetActive(isActive);
        }
        void AddTickCrossButtons()
        {
            var btnsGO = Instantiate(Resources.Load("UI/TickCrossButtons", typeof(GameObject))) as GameObject;
            btnsGO.transform.SetParent(editLabelInputField.transform);
            if (menuButton != null)
            {
                // While editing, the menu button is hidden and its icon gets the normal button
                // background colour.
                menuButton.transform.GetChild(0).GetComponent<Image>().color = UITheme.btn_bg_normal_color.color;
                ShowMenuButton(false);
            }
            // Tick and cross icons are tinted green and the error colour through their first
            // child's Image.
            var btnTick = GetTickButton().transform.GetChild(0);
            var btnCross = GetCrossButton().transform.GetChild(0);
            btnTick.GetComponent<Image>().color = new Color(0f, 0.7f, 0f);
            btnCross.GetComponent<Image>().color = UITheme.Colors.error_color.color;
        }
        public void StopAllLabelEdits()
        {
            RoomLabelBase labelBase = roomLabel.editedLabel;
            // Stops whichever label of this room label is being edited, through that label's own
            // override.
            if (labelBase != null && labelBase.isEditing)
            {
                labelBase.StopLabelEdit();
            }
        }
        Button _menuButton;
        public Button menuButton
        {
            get
            {
                // Unity's == treats a destroyed button as null, so the button is looked up again
                // after its input field is destroyed. While not editing, the lookup returns null
                // and is retried on the next read.
                if (_menuButton == null)
                    return _menuButton = GetEditButton(0);
                return _menuButton;
            }
        }

        // ---- utils ----
        public Vector3 WorldToLabelBoundsSpace(Vector3 pt)
        {
            Transform labelBasedTransform = W2DUtils.GetTransform(roomLabel);
            Vector3 center = labelBasedTransform.position;
            center.y = 0f; pt.y = 0f; //height doesn't matter for computation so exclude it
            pt -= center; //to fit inside zero-based bounds of bounding box (calculations are done after translating transforms back to origin)
            // The transform's local z angle is applied as a rotation about the world y axis, then
            // x and z are divided by the local scale. For example, with the centre at the origin,
            // no rotation and x scale 2, world (4, 0, 1) maps to (2, 0, 1).
            pt = Quaternion.Euler(0f, labelBasedTransform.localEulerAngles.z, 0f) * pt;
            pt.x /= labelBasedTransform.localScale.x;
            pt.z /= labelBasedTransform.localScale.z;
            pt += center;
            return pt;
        }
        public Vector3 LabelBoundsToWorldSpace(Vector3 pt)
        {
            Transform labelBasedTransform = W2DUtils.GetTransform(roomLabel);
            Vector3 center = labelBasedTransform.position;
            center.y = 0f; pt.y = 0f; //height doesn't matter for computation so exclude it
            pt -= center; //to fit inside zero-based bounds of bounding box (calculations are done after translating transforms back to origin)
            // This inverts WorldToLabelBoundsSpace by scaling before applying the opposite
            // rotation, reversing the order of steps, so in the same setup (2, 0, 1) maps back to
            // (4, 0, 1).
            pt.x *= labelBasedTransform.localScale.x;
            pt.z *= labelBasedTransform.localScale.z;
            pt = Quaternion.Euler(0f, -labelBasedTransform.localEulerAngles.z, 0f) * pt;
            pt += center;
            return pt;
        }
    }
}
