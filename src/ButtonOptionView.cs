using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonOptionView : MonoBehaviour
{
    /// <summary>
    /// Class representing an option.
    /// </summary>
    [System.Serializable]
    public class OptionData
    {
        public string label;
        public Sprite icon;
        public System.Action onClick;

        public OptionData() { }

        public OptionData(string label)
        {
            this.label = label;
        }

        public OptionData(Sprite icon)
        {
            this.icon = icon;
        }
    }

    /// <summary>
    /// Template GameObject holding the option item.
    /// Must have a child GameObject with a Button component.
    /// </summary>
    [SerializeField]
    private GameObject template;

    /// <summary>
    /// (Optional) Text reference to set displayed text for each item.
    /// </summary>
    [SerializeField]
    private Text itemLabel;

    /// <summary>
    /// (Optional) Image reference to set displayed icon for each item.
    /// </summary>
    [SerializeField]
    private Image itemIcon;

    /// <summary>
    /// Lists of options that will be used to generate children.
    /// </summary>
    private List<OptionData> options = new List<OptionData>();

    /// <summary>
    /// Contains the item prefabs.
    /// </summary>
    private List<ButtonItemInstance> items = new List<ButtonItemInstance>();

    /// <summary>
    /// Checks whether or not the template is valid.
    /// If its not valid then the template will be deactivated.
    /// </summary>
    private bool isValidTemplate;

    /// <summary>
    /// Generated items.
    /// </summary>
    public IEnumerable<ButtonItemInstance> createdItems => items;

    /// <summary>
    /// The template is activated first, because GetComponentInChildren skips inactive objects.
    /// </summary>
    private void SetupTemplate()
    {
        if (!template)
        {
            Debug.LogError("The ButtonOptionView template is not assigned. The template needs to be assigned and must have a child GameObject with a Button component serving as the item.", this);
            return;
        }

        isValidTemplate = true;
        template.SetActive(true);

        var buttonItem = template.GetComponentInChildren<APEXButton>();
        buttonItem.BindSelectableColor();
        buttonItem.RemoveNavigationMode();

        // Ensure the buttonItem has a RectTransform on its parent.
        // This is needed to properly size the item.
        if (!(buttonItem.transform.parent is RectTransform))
        {
            isValidTemplate = false;
            Debug.LogError("The ButtonOptionView template is not valid. The child GameObject with a Button component (the item) must have a RectTransform on its parent.", template);
        }
        // Ensure the text is on the item.
        else if (itemLabel != null && !itemLabel.transform.IsChildOf(buttonItem.transform))
        {
            isValidTemplate = false;
            Debug.LogError("The ButtonOptionView template is not valid. The Item Text must be on the item GameObject or children of it.", template);
        }
        // Ensure the icon is on the item.
        else if (itemIcon != null && !itemIcon.transform.IsChildOf(buttonItem.transform))
        {
            isValidTemplate = false;
            Debug.LogError("The ButtonOptionView template is not valid. The Item Image must be on the item GameObject or children of it.", template);
        }

        // If invalid template then deactivate it and then stop.
        if (!isValidTemplate)
        {
            template.SetActive(false);
            return;
        }

        // Added to the template, so each Instantiate copy carries its own ButtonItemInstance. Its
        // m_button points at the copy's button. The template is then hidden so it never shows
        // itself.
        ButtonItemInstance itemInstance = buttonItem.gameObject.AddComponent<ButtonItemInstance>();
        itemInstance.m_button = buttonItem;
        template.SetActive(false);

        // The template not sure of itself, lets assume that its valid for later usage.
        isValidTemplate = true;
    }

    /// <summary>
    /// Should be called before <see cref="Show"/> as this method would not add it to the list otherwise.
    /// </summary>
    public void AddOptions(IEnumerable<OptionData> options)
    {
        this.options.AddRange(options);
    }

    /// <summary>
    /// Show the options.
    /// </summary>
    public void Show()
    {
        // Setup runs lazily on the first Show. A template that failed is checked again on every
        // Show.
        if (!isValidTemplate)
        {
            SetupTemplate();
            if (!isValidTemplate) // If still invalid then stop.
                return;
        }

        Transform parent = transform;
        bool hasTextTarget = itemLabel != null;
        bool hasIconTarget = itemIcon != null;

        // Every call creates items for all stored options again. Call RemoveShownItems first, or
        // the items appear twice.
        foreach (var option in options)
        {
            var optionGameObject = GameObject.Instantiate(template);
            optionGameObject.SetActive(true);
            optionGameObject.transform.SetParent(parent);
            optionGameObject.transform.localScale = Vector3.one;

            var itemInstance = optionGameObject.GetComponentInChildren<ButtonItemInstance>();

            // A label is written only when the view has an itemLabel and the button exposes text
            // content. The icon check below follows the same rule.
            if (hasTextTarget && itemInstance.text)
            {
                itemInstance.text.text = option.label;
            }

            if (hasIconTarget && itemInstance.image is Image icon)
            {
                icon.sprite = option.icon;
            }

            // onClick is read at click time, so it can be assigned after Show.
            itemInstance.button.onClick.AddListener(() => { option.onClick(); } );

            items.Add(itemInstance);
        }
    }

    /// <summary>
    /// Only empties the option list. Items already shown stay until RemoveShownItems.
    /// </summary>
    public void ClearOptions()
    {
        options.Clear();
    }

    public void RemoveShownItems()
    {
        foreach (ButtonItemInstance item in items)
        {
            Transform root = item.transform;
            // Climbs from the nested button to the instantiated template root, the direct child of
            // this view, so the whole copy is destroyed.
            while (root.parent != null && root.parent != transform)
                root = root.parent;
            Destroy(root.gameObject);
        }
        items.Clear();
    }

    public class ButtonItemInstance : MonoBehaviour
    {
        [SerializeField]
        internal APEXButton m_button;

        internal OptionData optionData;

        /// <summary>
        /// Text reference to set displayed text for each item.
        /// </summary>
        public Text text => m_button.textContent;

        /// <summary>
        /// Image reference to set displayed icon for each item.
        /// </summary>
        public Graphic image => m_button.iconContent;

        /// <summary>
        /// Reference to the internal button.
        /// </summary>
        public APEXButton button => m_button;
    }
}
