// Stand-in for Unity UI (UnityEngine.UI): Dropdown. Holds its options and the chosen value (raising
// onValueChanged when it changes), shows the chosen option in captionText/captionImage; a click opens a list
// made from the template (one Toggle item per option) and choosing an item sets the value.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only pointer clicks are handled in this stub, while Unity's Dropdown also opens the list on
    /// submit and closes it on cancel.
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }

            public OptionData() { }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] Text m_ItemText;
        [SerializeField] Image m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        GameObject m_Dropdown;
        readonly List<Toggle> m_Items = new List<Toggle>();

        public RectTransform template { get { return m_Template; } set { m_Template = value; RefreshShownValue(); } }
        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public Text itemText { get { return m_ItemText; } set { m_ItemText = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get { return m_Options.options; }
            set { m_Options.options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template) m_Template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            base.OnDisable();
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (m_CaptionText)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
            if (m_CaptionImage)
            {
                m_CaptionImage.sprite = data != null ? data.image : null;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) this.options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        // The path of a descendant below `root`, to find the same object in a copy.
        static string RelativePath(Transform root, Transform t)
        {
            if (t == null) return null;
            string path = "";
            for (Transform x = t; x != root; x = x.parent)
            {
                if (x == null) return null;
                path = path.Length == 0 ? x.GetSiblingIndex().ToString() : x.GetSiblingIndex() + "/" + path;
            }
            return path;
        }

        static Transform FollowPath(Transform root, string path)
        {
            if (path == null) return null;
            Transform t = root;
            if (path.Length == 0) return t;
            foreach (string part in path.Split('/'))
            {
                int index = int.Parse(part);
                if (t == null || index >= t.childCount) return null;
                t = t.GetChild(index);
            }
            return t;
        }

        public void Show()
        {
            // No blocker is placed behind the list in this stub, so a click elsewhere does not
            // close it, and the list is neither resized to its items nor kept within the canvas,
            // unlike Unity's Dropdown, which does all of these.
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null) return;

            Toggle templateToggle = m_Template.GetComponentInChildren<Toggle>(true);
            if (templateToggle == null)
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.", m_Template);
                return;
            }
            string togglePath = RelativePath(m_Template, templateToggle.transform);
            string itemTextPath = m_ItemText != null ? RelativePath(templateToggle.transform, m_ItemText.transform) : null;
            string itemImagePath = m_ItemImage != null ? RelativePath(templateToggle.transform, m_ItemImage.transform) : null;

            m_Dropdown = (GameObject)Instantiate(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.transform.SetParent(m_Template.parent, false);
            m_Dropdown.SetActive(true);

            Transform itemTemplate = FollowPath(m_Dropdown.transform, togglePath);
            itemTemplate.gameObject.SetActive(false);
            m_Items.Clear();

            for (int i = 0; i < options.Count; ++i)
            {
                OptionData data = options[i];
                GameObject itemGo = (GameObject)Instantiate(itemTemplate.gameObject);
                itemGo.transform.SetParent(itemTemplate.parent, false);
                itemGo.SetActive(true);
                itemGo.name = "Item " + i + (data.text != null ? ": " + data.text : "");

                Toggle toggle = itemGo.GetComponent<Toggle>();
                toggle.isOn = value == i;
                Transform textTransform = FollowPath(itemGo.transform, itemTextPath);
                Text text = textTransform != null ? textTransform.GetComponent<Text>() : null;
                if (text != null) text.text = data.text;
                Transform imageTransform = FollowPath(itemGo.transform, itemImagePath);
                Image image = imageTransform != null ? imageTransform.GetComponent<Image>() : null;
                if (image != null)
                {
                    image.sprite = data.image;
                    image.enabled = image.sprite != null;
                }
                m_Items.Add(toggle);
                Toggle item = toggle;
                toggle.onValueChanged.AddListener(x => OnSelectItem(item));
            }
        }

        public void Hide()
        {
            ImmediateDestroyDropdownList();
            Select();
        }

        void ImmediateDestroyDropdownList()
        {
            m_Items.Clear();
            // The list is removed at once in this stub, while Unity's Hide fades it out briefly
            // and destroys it afterwards.
            if (m_Dropdown != null) Destroy(m_Dropdown);
            m_Dropdown = null;
        }

        void OnSelectItem(Toggle toggle)
        {
            if (m_Dropdown == null) return;
            if (!toggle.isOn) toggle.isOn = true;
            int selectedIndex = m_Items.IndexOf(toggle);
            if (selectedIndex < 0) return;
            value = selectedIndex;
            Hide();
        }
    }
}
