/*
 * Defines the data one variable row carries into its UI control, and the base type for those
 * controls. VariableViewData holds the variable's metadata, data nodes and typed values, set
 * through chainable setters; its numeric value passes through the UnitConversionController
 * singleton on write and is turned back through it on read via baseValue. ItemViewTemplate
 * subclasses build a ViewInstance from that data, pairing the created GameObject with it and
 * raising a value-changed event to listeners. ViewInstanceHelper applies listener changes across a
 * dictionary of instances, with the slider-only events reaching only SliderViewInstance entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AccordionUI
{
    [System.Serializable]
    public class VariableViewData
    {
        // Used when this data was instantied by pool, a way to get this data instance from a view class.
        [HideInInspector]
        public VariableMetaData varData;
        [HideInInspector]
        public DataNode viewNode;         // used to communicate with view.
        [HideInInspector]
        public DataNode dataValueNode;
        [HideInInspector] 
        public int intValue = -1;
        [HideInInspector] 
        public bool boolValue = false;
        [HideInInspector] 
        public string stringValue;
        [HideInInspector] 
        public bool interactable = true;
        
        public string shownName { get; private set; }
        
        /// <summary>
        /// The setters return this so calls chain, e.g. new
        /// VariableViewData().SetShownName(name).SetSection(section).SetVariableViewer("slider_normal").
        /// </summary>
        public VariableViewData SetShownName(string shownName)
        {
            this.shownName = shownName;
            return this;
        }

        public SectionViewData section { get; private set; }

        public VariableViewData SetSection(SectionViewData section)
        {
            this.section = section;
            return this;
        }
        
        /// <summary>
        /// This key is what AccordionViewInstanceManager.CreateViewInstance looks up in its drawers
        /// dictionary to pick the template, such as "toggle_normal".
        /// </summary>
        public string variableView { get; private set; }
        
        public VariableViewData SetVariableViewer(string viewerKey)
        {
            this.variableView = viewerKey;
            return this;
        }

        public bool SetFloat(float value)
        {
            // Non-float variables are rejected before anything is changed.
            if(varData.type != VAR_TYPE.FLOAT)
                return false;

            // The converted value is stored here even when the node check below then fails and the
            // method returns false.
            numValue = value;

            var f = dataValueNode as FloatNode;
            if (f == null)
                return false;

            // The node receives the raw argument, while numValue holds the converted one.
            f.SetFloat(value);
            return true;
        }

        public float numValue
        {
            get { return _numValue; }
            // The stored figure is the converter's output, so reading numValue back gives the
            // converted value, not the one assigned.
            set { _numValue = MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(value); }
        }

        public float baseValue
        {
            get
            {
                // Computed on each read from the stored, already converted value.
                return MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(_numValue);
            }
        }

        /// <summary>
        /// Starts at -1 until a value is set.
        /// </summary>
        private float _numValue = -1;

        // There are some situation that you want to pass in a value
        // that don't want it to be Converted with the UnitConverter.
        public void SetUnconvertedValue(float val)
        {
            // Writes the backing field directly, so numValue returns val exactly and baseValue
            // converts from it.
            _numValue = val;
        }
    }
    
    /// <summary>
    /// A template object holds the GameObject to copy; each subclass's Create builds the matching
    /// ViewInstance for one data item. IsValidTemplate accepts any template unless a subclass
    /// overrides it.
    /// </summary>
    public abstract class ItemViewTemplate
    {
        public GameObject template;

        public virtual bool IsValidTemplate() { return true; }
        
        public abstract ViewInstance Create(VariableViewData drawableItem);
    }

    [System.Serializable]
    public abstract class ViewInstance
    {
        /// <summary>
        /// Both properties have private setters in this base class, so they are set only by
        /// Create&lt;T&gt;; instances must be built through it to get a view and data.
        /// </summary>
        public GameObject view { get; private set; }

        public VariableViewData drawableVariable { get; private set;} 

        /// <summary>
        /// Each instance gets its own node from this field initializer.
        /// </summary>
        public DataNode sceneViewNode = DataNode.Create("SceneViewNode");
        
        protected ViewInstance(){}
        
        public delegate void ValueChangedDelegate(Component uiElement, VariableViewData drawableVariable);
        /// <summary>
        /// Protected, so subclasses can raise it; outside code subscribes through AddListener and
        /// RemoveListener.
        /// </summary>
        protected event ValueChangedDelegate _onValueChanged;
        
        public abstract void UpdateView();
        
        public abstract void ResetValue();
        
        public abstract bool IsFocused();
        
        public void AddListener(ValueChangedDelegate listener)
        {
            // Removing first keeps a delegate registered at most once, so calling AddListener
            // twice with the same delegate still gives one call per change.
            RemoveListener(listener);
            
            _onValueChanged += listener;
        }
        
        public void RemoveListener(ValueChangedDelegate listener)
        {
            _onValueChanged -= listener;
        }

        public virtual void RemoveAllListeners()
        {
            // Drops every subscriber, including ones added by other callers; subclasses can
            // override to clear their own events as well.
            _onValueChanged = null;
        }

        public void SafeValueChangedInvoke(Component uiElement)
        {
            // The null check covers the case with no subscribers; the second argument is always
            // this instance's drawableVariable.
            if(_onValueChanged != null)
                _onValueChanged(uiElement, drawableVariable);    
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to toggle their controls.
        /// </summary>
        public virtual void SetInteractableState(bool state)
        {
        }

        // Let generic class solve part of the construction process...
        public static T Create<T>(GameObject view, VariableViewData data) where T : ViewInstance, new()
        {
            // The new() constraint needs a parameterless constructor, so view and data are
            // assigned only after construction and a subclass constructor cannot use them yet.
            var target = new T();
            target.view = view;
            target.drawableVariable = data;

            return target;
        }
    }
    
    /// <summary>
    /// Every method walks only the dictionary's values and ignores the keys. The slider methods
    /// silently skip instances of any other view type.
    /// </summary>
    public static class ViewInstanceHelper
    {
        public static void AddViewInstancesListener(Dictionary<string, ViewInstance> instances, ViewInstance.ValueChangedDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                instance.AddListener(listener);
            }
        }

        public static void RemoveViewInstancesListener(Dictionary<string, ViewInstance> instances, ViewInstance.ValueChangedDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                instance.RemoveListener(listener);
            }
        }

        public static void AddSliderViewInstancesPointerDownListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderPointerDownDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                // Only slider instances expose pointer and drag events, so other entries are
                // passed over.
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).AddSliderPointerDownListener(listener);
                }
            }
        }

        public static void RemoveSliderViewInstancesPointerDownListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderPointerDownDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).RemoveSliderPointerDownListener(listener);
                }
            }
        }

        public static void AddSliderViewInstancesPointerUpListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderPointerUpDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).AddSliderPointerUpListener(listener);
                }
            }
        }

        public static void RemoveSliderViewInstancesPointerUpListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderPointerUpDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).RemoveSliderPointerUpListener(listener);
                }
            }
        }

        public static void AddSliderViewInstancesDragStartListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderDragStartDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).AddSliderDragStartListener(listener);
                }
            }
        }

        public static void RemoveSliderViewInstancesDragStartListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderDragStartDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).RemoveSliderDragStartListener(listener);
                }
            }
        }

        public static void AddSliderViewInstancesDraggingListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderDraggingDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).AddSliderDraggingListener(listener);
                }
            }
        }

        public static void RemoveSliderViewInstancesDraggingtListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderDraggingDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).RemoveSliderDraggingListener(listener);
                }
            }
        }

        public static void AddSliderViewInstancesEndDragListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderEndDragDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).AddSliderEndDragListener(listener);
                }
            }
        }

        public static void RemoveSliderViewInstancesEndDragtListener(Dictionary<string, ViewInstance> instances, SliderViewInstance.SliderEndDragDelegate listener)
        {
            foreach (var instance in instances.Values)
            {
                if (instance is SliderViewInstance)
                {
                    (instance as SliderViewInstance).RemoveSliderEndDragListener(listener);
                }
            }
        }

        public static void RemoveAllListeners(Dictionary<string, ViewInstance> instances)
        {
            foreach (var instance in instances.Values)
            {
                // Calls each instance's override, so subclasses that clear extra events do so here
                // too.
                instance.RemoveAllListeners();
            }
        }
    }
}
