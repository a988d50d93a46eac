/*
 * A Toggle subclass that, on each selection-state change, also recolors a separate icon graphic
 * and text from their own color blocks and reports the state to listeners. The base Toggle tints
 * the background; DoStateTransition then picks icon and text colors through SelectableHelper,
 * except that an on toggle keeps its pressed look when it returns to Normal. Awake maps value
 * changes to Pressed or Normal, so turning the toggle on or off repaints the content.
 * CreateInstance builds a themed instance from a prefab; SetValue changes the value without
 * notifying value listeners.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static ApplyButtonTheme;

public class APEXToggle : Toggle {

    public ColorBlock iconColorBlk = ColorBlock.defaultColorBlock;
    public ColorBlock textColorBlk = ColorBlock.defaultColorBlock;
    public Graphic iconContent;
    public Text textContent;

    /// <summary>
    /// When true, the background tint is held back together with the icon and text while the toggle
    /// is on and Normal.
    /// </summary>
    bool canSkipTransition = false;
    [HideInInspector]
    public bool isDropDownItem = false;

    /// <summary>
    /// Raised at the end of each transition that isn't cut short.
    /// </summary>
    event Action<APEXSelectState> onChangeStateEvent;

    public override void OnPointerExit(PointerEventData eventData) {
        //override
        base.OnPointerExit(eventData);
    }

    /// <summary>
    /// Loads the prefab from Resources, parents it without keeping world position, joins the
    /// parent's ToggleGroup if one is there, then applies toolbar font size, theme colors and
    /// menu-divider setup before the optional text and icon.
    /// </summary>
    public static APEXToggle CreateInstance(Transform parent, string text = null, Sprite icon = null) {
        var toggle = GameObject.Instantiate(Resources.Load<GameObject>("UI/APEX Toggle")).GetComponent<APEXToggle>();
        if (parent != null) {
            toggle.transform.SetParent(parent, false);
            toggle.group = parent.GetComponent<ToggleGroup>();
        }
        if (toggle.textContent != null) {
            toggle.textContent.fontSize = Toolbar.fontSize;
        }
        toggle.ApplyDefaultToggleColor();
        toggle.RemoveNavigationMode();
        MenuHelper.AssignMenuItemDivider(toggle.gameObject);


        if (text != null) { toggle.textContent.text = text; }
        if (icon != null) {
            Image img = toggle.iconContent as Image;
            if (img != null) {
                img.sprite = icon;
            }
        }

        return toggle;
    }

    protected override void Awake() {
        base.Awake();
        // Turning on forces the Pressed look and turning off forces Normal, whatever the pointer
        // state is.
        onValueChanged.AddListener((bool onState) => {
            if (onState) { ForceStateUpdate(APEXSelectState.Pressed); } else { ForceStateUpdate(APEXSelectState.Normal); }
        });
    }

    /// <summary>
    /// A plain numeric cast, so both enums must list their states with the same values in the same
    /// order.
    /// </summary>
    static APEXSelectState SelectionStateToAPEXState(Selectable.SelectionState state) {
        return (APEXSelectState)(int)state;
    }

    /// <summary>
    /// Helper function to force refresh the content state to match the Toggle/Button's state
    /// </summary>
    public void ForceStateUpdate(APEXSelectState state) {
        int intState = (int)state;
        DoStateTransition((Selectable.SelectionState)intState, false);
    }

    public void SkipTransition(bool skip = false) {
        canSkipTransition = skip;
    }

    public void SetAsDropDownItem(bool enable = false) {
        isDropDownItem = enable;
    }

    /// <summary>
    /// Nothing is repainted while the object is inactive in the hierarchy.
    /// </summary>
    protected override void DoStateTransition(Selectable.SelectionState state, bool instant) {
        if (!gameObject.activeInHierarchy) { return; }

        // Order matters: without skipping, the background tint runs before the early return below;
        // with skipping, it runs only after the check, so an on toggle in Normal keeps its whole
        // pressed look.
        if (!canSkipTransition) { base.DoStateTransition(state, instant); }
        // Example: a pointer leaving an on toggle asks for Normal, and this return keeps the icon
        // and text in their pressed colors.
        if (isOn && state == Selectable.SelectionState.Normal && !isDropDownItem) { return; } //only apply transition when selected for the icons

        if (canSkipTransition) { base.DoStateTransition(state, instant); }

        APEXSelectState apexState = SelectionStateToAPEXState(state);
        Color? iconColor = SelectableHelper.GetColorFromState(apexState, iconColorBlk);
        Color? textColor = SelectableHelper.GetColorFromState(apexState, textColorBlk);
        SelectableHelper.ApplyGraphicColor(iconColor, iconContent, iconColorBlk.fadeDuration);
        // Text uses the icon block's fade duration as well.
        SelectableHelper.ApplyGraphicColor(textColor, textContent, iconColorBlk.fadeDuration);

        if (onChangeStateEvent != null) { onChangeStateEvent(SelectionStateToAPEXState(state)); }
    }

    /// <summary>
    /// A null block or icon leaves the existing value in place.
    /// </summary>
    public static void AttachIconContent(APEXToggle toggle, ColorBlock? colorblock, Graphic icon = null) {
        toggle.iconColorBlk = colorblock != null ? colorblock.Value : toggle.iconColorBlk;
        toggle.iconContent = icon != null ? icon : toggle.iconContent;
    }

    public static void AttachTextContent(APEXToggle toggle, ColorBlock? colorblock, Text text = null) {
        toggle.textColorBlk = colorblock != null ? colorblock.Value : toggle.textColorBlk;
        toggle.textContent = text != null ? text : toggle.textContent;
    }

    public void AddListener(Action<APEXSelectState> state) {
        onChangeStateEvent += state;
    }

    /// <summary>
    /// Removes every state listener, including those from ListenButtonStateForOutline.
    /// </summary>
    public void ClearListener() {
        onChangeStateEvent = null;
    }

    public static void ListenButtonStateForOutline(APEXToggle toggle, ColorBlock colorBlock, NicerOutline outline) {
        toggle.AddListener((APEXSelectState state) => {
            var color = SelectableHelper.GetColorFromState(state, colorBlock);
            if(color != null) {
                outline.effectColor = Color.white;
                outline.effectColor = color.Value;
            }
        });
    }

    /// <summary>
    /// One empty event shared by all instances, swapped in only for the length of SetValue.
    /// </summary>
    static ToggleEvent emptyToggleEvent = new ToggleEvent();

    /// <summary>
    /// With the empty event in place, setting isOn runs no value listeners, including the Awake
    /// one, so ForceStateUpdate isn't called from here.
    /// </summary>
    public void SetValue(bool flag) {
        ToggleEvent handle = onValueChanged;
        onValueChanged = emptyToggleEvent;
        isOn = flag;
        onValueChanged = handle;
    }

    /// <summary>
    /// The callback runs only when the toggle turns on, never when it turns off.
    /// </summary>
    public void AddListener(Action onToggle) {
        onValueChanged.AddListener((on) => {
            if (on) { onToggle(); }
        });
    }

    /// <summary>
    /// Cleared while a shake runs, so repeated calls don't stack shakes.
    /// </summary>
    bool isDoneShaking = true;
    public void Shake() {
        // Shakes a child found by this exact name; if none is found, nothing happens.
        RectTransform btn = UIHelper.FindObject<RectTransform>(transform, "ToggleButton(Clone)");
        if (btn != null && isDoneShaking) {
            isDoneShaking = false;
            btn.DOShakePosition(.8f, 14f, 11, 50f, true, true).OnComplete(DoneShaking);
        }
    }

    void DoneShaking() {
        isDoneShaking = true;
    }
}
