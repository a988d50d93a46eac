/*
 * Scene component that maps view keys to templates that build ViewInstance controls, each template
 * holding the child of templatesHolder with the same name. The map is built once, on Awake or on
 * first access to Instance or drawers. CreateViewInstance then uses the data's variableView key to
 * build a control and place it under a given RectTransform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AccordionUI
{
    public class AccordionViewInstanceManager : MonoBehaviour
    {
        private static AccordionViewInstanceManager _instance;
        
        // Dictionary: 'variableViewKey' -> 'VariableViewTemplate'
        private Dictionary<string, ItemViewTemplate> _drawers;
        
        // Dictionary: 'prefabName' -> 'prefab'
        private Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();
                
        [SerializeField]
        private RectTransform templatesHolder;

        public static AccordionViewInstanceManager Instance
        {
            get
            {
                // When used before Awake, this finds the scene's manager and calls its Awake
                // directly, which sets _instance; Unity's own later Awake call sets the same
                // instance and CreateDrawers returns early.
                if(_instance == null)
                    FindObjectOfType<AccordionViewInstanceManager>().Awake();
                
                return _instance;
            }
        }
        
        public Dictionary<string, ItemViewTemplate> drawers
        {
            get
            {
                if (_drawers != null) return _drawers;
                return CreateDrawers();
            }
        }
    
        private void Awake()
        {
            _instance = this;
            CreateDrawers();
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        private GameObject GetTemplateGameobject(string templateViewName)
        {
            // The key string is both the child's name under templatesHolder and its dictionary
            // key.
            return templatesHolder.Find(templateViewName).gameObject;
        }
        
        private void AddItemOnDrawer<T>(string templateViewName, Dictionary<string, ItemViewTemplate> drawer) where T : ItemViewTemplate, new()
        {
            T newTemplate = new T();
            newTemplate.template = GetTemplateGameobject(templateViewName);
            
            // Dictionary.Add throws on a duplicate key, so each key may be registered once.
            drawer.Add(templateViewName, newTemplate);
        }
        
        private Dictionary<string, ItemViewTemplate> CreateDrawers()
        {
            // The early return keeps the map from being rebuilt.
            if (_drawers != null)
                return drawers;
            
            _drawers = new Dictionary<string, ItemViewTemplate>();
            
            AddItemOnDrawer<SliderViewTemplate         >(    "slider_normal" , _drawers);
            AddItemOnDrawer<SliderViewTemplate         >(    "slider_side_icon", _drawers);
            AddItemOnDrawer<SliderViewTemplate         >(    "slider_side_text", _drawers);
            AddItemOnDrawer<InputFieldTemplate         >(        "input_field_normal", _drawers);
            AddItemOnDrawer<ToggleViewTemplate         >(        "toggle_normal", _drawers);
            AddItemOnDrawer<DropdownViewTemplate       >(        "dropdown_normal", _drawers);
            AddItemOnDrawer<RadioButtonsTemplate       >(        "radio_buttons_input_field", _drawers);
            AddItemOnDrawer<CheckBoxButtonsTemplate    >(        "checkbox_buttons", _drawers);
            
            return _drawers;
        }

        public ViewInstance CreateViewInstance(RectTransform parent, VariableViewData data)
        {
            // Reads _drawers directly, so the map must already be built; an unknown key throws
            // KeyNotFoundException.
            var prefab = _drawers[data.variableView];
            var target = prefab.Create(data);
            target.view.transform.SetParent(parent);
            // SetParent(parent) keeps world scale by default, so local scale is reset to 1 after
            // reparenting.
            target.view.transform.localScale = Vector3.one;

            return target;
        }
    }
}
