using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A dropdown of the APEX controls. The caption shows the selected option; a click opens the list, made
/// from the template (a child holding an APEXToggle item), with one item per option. Picking an item
/// selects its option, closes the list and calls the option's onClick. onValueChanged is raised whenever
/// the selected index changes.
/// </summary>
public class APEXDropdown : Selectable, IPointerClickHandler
{
    public class OptionData
    {
        public string text;
        public UnityAction onClick;

        public OptionData() { }

        public OptionData(string text)
        {
            this.text = text;
        }
    }

    [SerializeField]
    private Text m_CaptionText;

    /// <summary>The list, inactive; it holds the APEXToggle item copied for each option.</summary>
    [SerializeField]
    private RectTransform m_Template;

    /// <summary>The text of the item in the template.</summary>
    [SerializeField]
    private Text m_ItemText;

    private readonly List<OptionData> m_Options = new List<OptionData>();
    private int m_Value;
    private GameObject m_List;

    /// <summary>
    /// Until captionTextColors is set, DoStateTransition leaves the caption's colour alone.
    /// </summary>
    private ColorBlock m_CaptionTextColors = ColorBlock.defaultColorBlock;
    private bool m_HasCaptionTextColors;

    public event Action<int> onValueChanged;

    public Text captionText
    {
        get { return m_CaptionText; }
    }

    public Text itemText
    {
        get { return m_ItemText; }
    }

    public List<OptionData> options
    {
        get { return m_Options; }
    }

    /// <summary>
    /// Colours of the caption text by state; once set, the caption follows the dropdown's state.
    /// </summary>
    public ColorBlock captionTextColors
    {
        get { return m_CaptionTextColors; }
        set
        {
            m_CaptionTextColors = value;
            m_HasCaptionTextColors = true;
        }
    }

    /// <summary>
    /// Index of the selected option, kept within the options.
    /// </summary>
    public int value
    {
        get { return m_Value; }
        set { SetValue(value, true); }
    }

    public void ClearOptions()
    {
        m_Options.Clear();
        // The value returns to 0 without raising onValueChanged.
        m_Value = 0;
        RefreshShownValue();
    }

    /// <summary>
    /// The selected index is kept, so the caption may now show an option that was added later.
    /// </summary>
    public void AddOptions(List<OptionData> newOptions)
    {
        m_Options.AddRange(newOptions);
        RefreshShownValue();
    }

    public void AddOptions(List<string> newOptions)
    {
        foreach (string text in newOptions)
        {
            m_Options.Add(new OptionData(text));
        }
        RefreshShownValue();
    }

    /// <summary>
    /// Shows the option with this text as the selected one, without raising onValueChanged.
    /// </summary>
    public void SetOptionData(string text)
    {
        // A text matching no option leaves the index unchanged, but the caption still shows that
        // text.
        int index = m_Options.FindIndex(o => o.text == text);
        if (index >= 0)
        {
            m_Value = index;
        }
        if (m_CaptionText != null)
        {
            m_CaptionText.text = text;
        }
    }

    /// <summary>
    /// Closes the open list, if any.
    /// </summary>
    public void DestroyDropDownList(bool immediate)
    {
        if (m_List == null)
        {
            return;
        }
        if (immediate)
        {
            DestroyImmediate(m_List);
        }
        else
        {
            Destroy(m_List);
        }
        m_List = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!IsActive() || !IsInteractable())
        {
            return;
        }

        // A click while the list is open closes it instead of opening another.
        if (m_List != null)
        {
            DestroyDropDownList(false);
        }
        else
        {
            Show();
        }
    }

    private void Show()
    {
        // With no template or no options the list never opens.
        if (m_Template == null || m_Options.Count == 0)
        {
            return;
        }

        m_List = Instantiate(m_Template.gameObject);
        m_List.name = "Dropdown List";
        // False keeps the template's local layout under the same parent.
        m_List.transform.SetParent(m_Template.parent, false);
        m_List.SetActive(true);

        APEXToggle item = m_List.GetComponentInChildren<APEXToggle>(true);
        if (item == null)
        {
            Debug.LogError("APEXDropdown: the template has no APEXToggle item");
            return;
        }

        for (int i = 0; i < m_Options.Count; i++)
        {
            // Copied so each listener keeps its own index rather than the loop's last one.
            int index = i;
            GameObject itemObject = Instantiate(item.gameObject);
            itemObject.transform.SetParent(item.transform.parent, false);
            itemObject.name = "Item " + i + ": " + m_Options[i].text;
            itemObject.SetActive(true);

            APEXToggle toggle = itemObject.GetComponent<APEXToggle>();
            Text label = toggle.textContent != null ? toggle.textContent : itemObject.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = m_Options[i].text;
            }
            // The listener is added after the initial state is set, so marking the current option
            // does not select it.
            toggle.SetValue(i == m_Value);
            toggle.onValueChanged.AddListener((bool on) => OnSelectItem(index));
        }
        // Only the copies stay visible; the item they were made from is hidden.
        item.gameObject.SetActive(false);
    }

    private void OnSelectItem(int index)
    {
        // The list is closed before the value changes and before onClick runs.
        DestroyDropDownList(false);
        if (index < 0 || index >= m_Options.Count)
        {
            return;
        }

        OptionData option = m_Options[index];
        // Set through the property, so onValueChanged fires only when the index really changes;
        // onClick runs either way.
        value = index;
        if (option.onClick != null)
        {
            option.onClick();
        }
    }

    private void SetValue(int newValue, bool notify)
    {
        // With 3 options, 7 becomes 2 and -1 becomes 0; with none the value is 0.
        int clamped = m_Options.Count == 0 ? 0 : Mathf.Clamp(newValue, 0, m_Options.Count - 1);
        bool changed = clamped != m_Value;
        m_Value = clamped;
        RefreshShownValue();

        if (changed && notify && onValueChanged != null)
        {
            onValueChanged(m_Value);
        }
    }

    private void RefreshShownValue()
    {
        if (m_CaptionText == null)
        {
            return;
        }
        m_CaptionText.text = (m_Value >= 0 && m_Value < m_Options.Count) ? m_Options[m_Value].text : "";
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        if (m_HasCaptionTextColors && m_CaptionText != null)
        {
            Color? color = SelectableHelper.GetColorFromState((APEXSelectState)state, m_CaptionTextColors);
            SelectableHelper.ApplyGraphicColor(color, m_CaptionText, m_CaptionTextColors.fadeDuration);
        }
    }
}
