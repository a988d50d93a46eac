/*
 * Drives one accordion: it holds section data, makes one section view per data item through an
 * AccordionSectionAllocator, and opens or closes sections on header clicks according to a
 * SectionViewMode. Initialize must run first: it themes the template, creates the allocator and
 * hides the template. SetSectionData followed by GenerateSections builds the views in data order,
 * while SetExpandProtocol sets the pivots new views are copied with. ClearSections releases the
 * views and forgets the data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    //===============================================================
    public class AccordionViewModel : MonoBehaviour
    {
        /// <summary>
        /// Appended to by SetSectionData and emptied only by ClearSections.
        /// </summary>
        private List<SectionViewData> viewData = new List<SectionViewData>();

        [SerializeField]
        private GameObject      template;
        
        [SerializeField]
        private RectTransform   sectionArea;

        /// <summary>
        /// Null until Initialize runs, so every method that uses it needs Initialize first.
        /// </summary>
        private AccordionSectionAllocator allocator;                               // to create section view at runtime.
        
        private ExpandProtocol      expandData  = ExpandProtocol.top;       // expand section from top, bottom, or middle
        private SectionViewMode     viewMode    = SectionViewMode.safeRadioToggle;  // single or multiple section opens...


        private bool isInitialized = false;
        
        //---> initialize the accordion.
        public void Initialize(bool isPooled = true)
        {
            // Repeat calls return here, keeping the first allocator and pooling choice.
            if (isInitialized)
                return;
            
            // 1. reset some UI-AAC's style.
            UIThemeBindExtension.Bind_Get_MAIN_Background(sectionArea.GetComponent<Image>());

            // Theming and the white body colour are applied to the template before any copy
            // exists, so every section inherits them.
            var templateSection = template.GetComponent<AccordionViewSection>();
                UIThemeBindExtension.Bind_Get_TOOLBAR_DropdownArrowNormal(templateSection.Caret.GetComponent<Image>());

                UIThemeBindExtension.Bind_Get_TOOLBAR_DropdownTextNormal(templateSection.HeaderText);
                
                templateSection.BodyArea.GetComponent<Image>().color = Color.white;
            // 2. create a new pool...
            allocator = new AccordionSectionAllocator(isPooled, template);
            
            // Copies stay visible because allocator.Create activates each one.
            template.gameObject.SetActive(false);
            isInitialized = true;
        }
        
        
        //---> 
        public AccordionViewSection[] GenerateSections()
        {
            // Builds a view for every entry now in viewData, so calling it again without
            // ClearSections adds a second set.
            int generateCount = viewData.Count;
            var sections = new AccordionViewSection[generateCount];
            
            // 1. generate sections.
            for (int seq = 0; seq < generateCount; seq++)
            {
                SectionViewData data = viewData[seq];
                AccordionViewSection view = allocator.Create();

                // Passing false keeps the template's local layout values, and moving each view
                // last keeps the views in data order.
                view.transform.SetParent(sectionArea, false);
                view.transform.SetAsLastSibling();
                view.onClickedHeader = OnClicked;
                view.name = view.HeaderText.text = data.headerText;
                
                AccordionViewSection.IsHeaderClickable(view, true);
                AccordionViewSection.SetData(view, data);
                // Every section starts closed, without animation.
                AccordionViewSection.Close(view, true);
                
                sections[seq] = view;
            }

            return sections; // used to let external attach elements to it.
        }
        
        //---> 
        public void SetSectionData(IEnumerable<SectionViewData> viewData)
        {
            this.viewData.AddRange(viewData);
        }

        public void SetExpandProtocol(ExpandProtocol protocol)
        {
            // Only the template, its body area and the section area change; e.g.
            // ExpandProtocol.bottom sets each pivot y to 1. Sections already copied keep their old
            // pivots, so call this before GenerateSections.
            RectTransform trans = template.transform as RectTransform;

            var pivot = trans.pivot;
            pivot.y = protocol.yPivot;
            trans.pivot = pivot;


            RectTransform expanding = trans.GetComponent<AccordionViewSection>().BodyArea;
            
            pivot = expanding.pivot;
            pivot.y = protocol.yPivot;
            expanding.pivot = pivot;
            
            pivot = sectionArea.pivot;
            pivot.y = protocol.yPivot;
            sectionArea.pivot = pivot;
            
            this.expandData = protocol;
        }

        public void SetWidth(float width)
        {
            var viewTransform = transform as RectTransform;

            var sizeDelta = viewTransform.sizeDelta;
            sizeDelta.x = width;

            viewTransform.sizeDelta = sizeDelta;
        }

        public void SetViewMode(SectionViewMode mode)
        {
            this.viewMode = mode;
        }

        public void SetViewModeSafeRadio(int initialOpen, bool isInstant = true)
        {
            // An out-of-range index is ignored and leaves the mode unchanged. The matching view
            // must already exist, since OpenSection looks it up among generated sections.
            if (initialOpen < 0 || initialOpen >= viewData.Count)
                return;
            
            SetViewMode(SectionViewMode.safeRadioToggle);
            OpenSection(viewData[initialOpen], isInstant);
        }

        public void OpenSection(SectionViewData target, bool instant = false)
        {
            AccordionViewSection section = FindSection(target);
            if (section != null)
            {
                AccordionViewSection.Open(section, instant);
            }
        }

        public void CloseAllSections()
        {
            foreach(AccordionViewSection target in allocator.Sections)
            {
                AccordionViewSection.Close(target, false);
            }
        }

        public void ClearSections()
        {
            allocator.DestroyAll();
            viewData.Clear();
        }
        
        private AccordionViewSection FindSection(SectionViewData data)
        {
            foreach(AccordionViewSection section in allocator.Sections)
            {
                // Compared by reference, so only the view built from this exact data object
                // matches.
                if (section.data == data)
                {
                    return section;
                }
            }

            return null;
        }
        
        /// <summary>
        /// In safeRadioToggle (close not allowed, autoClose on), clicking an open header leaves it
        /// open, while clicking a closed one opens it and closes every other open section. In
        /// multipleToggle a click only flips the clicked section.
        /// </summary>
        private void OnClicked(AccordionViewSection section)
        {
	        foreach(AccordionViewSection target in allocator.Sections)
            {
                if (target == section)
                {
                    if (viewMode.allowSectionClose && target.isOpen)
                    {
                        AccordionViewSection.Close(target, false);
                    }
                    else if (!target.isOpen)
                    {
                        AccordionViewSection.Open(target, false);
                    }
                }
                else if (target.isOpen && viewMode.autoClose)
                {
                    AccordionViewSection.Close(target, false);
                }
            }
        }

        public static GameObject ExtractTemplate(AccordionViewModel target)
        {
            return target.template;
        }

        public static RectTransform ExtractSectionArea(AccordionViewModel target)
        {
            return target.sectionArea;
        }
    }
}
