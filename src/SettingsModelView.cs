/*
 * Builds and drives the settings panel: on Awake it sets up an accordion from the sections in
 * SettingSectionHelper and maps each section's data to its generated view, and ShowVariables later
 * places one view per supported variable into its section. Views are kept by data key, so focus
 * checks, value refresh, reset and listener wiring all run over that one dictionary. The reset
 * button asks for confirmation before calling the external data reset and then making every view
 * reset its value. The owning SettingsPopup's finished close is passed on through onClosedPopup.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using AccordionUI;


public class SettingsModelView : MonoBehaviour
{
    /// <summary>
    /// Filled by ShowVariables and keyed by each variable's data key; a later variable with the
    /// same key replaces the earlier view.
    /// </summary>
    Dictionary<string, ViewInstance> instances = new Dictionary<string, ViewInstance>();
    /// <summary>
    /// Filled in Awake; ShowVariables skips any variable whose section is not a key here, so Awake
    /// must run first.
    /// </summary>
    Dictionary<SectionViewData, AccordionViewSection> sections = new Dictionary<SectionViewData, AccordionViewSection>();

    [SerializeField]
    APEXButton resetToDefault;
    public event Action doReset;
    /// <summary>
    /// Must be assigned before the reset is confirmed, since the confirm button calls it without a
    /// null check.
    /// </summary>
    public Action doResetDataValues;


    [SerializeField]
    APEXButton closeButton;
    public APEXButton CloseButton
    {
        get { return closeButton; }
    }

    public event Action onClosedPopup;

    AccordionViewModel m_AccordionViewer;

    AccordionViewModel AccordionViewer
    {
        get
        {
            // Unity's bool conversion makes a missing or destroyed viewer false, so the search,
            // which includes inactive children, runs again.
            m_AccordionViewer = (!m_AccordionViewer) ? GetComponentInChildren<AccordionViewModel>(true) : m_AccordionViewer;
            return m_AccordionViewer;
        }
    }

    public bool isFocused
    {
        get    
        {
            foreach (var item in instances)
            {
                if(item.Value.IsFocused())
                {
                    return true;
                }
            }

            return false;
        }
    }

    public ViewInstance GetViewInstance(string instanceName)
    {
        // The indexer throws KeyNotFoundException for a name that ShowVariables never stored; null
        // comes back only if the stored value itself is null.
        var instance = instances[instanceName] as ViewInstance;
        if(instance != null)
        {
            return instance;
        }

        return null;
    }

    private void Awake()
    {
        // Requires a SettingsPopup on the same GameObject.
        var popup = GetComponent<SettingsPopup>();
        popup.onFinishClose += CallCloseEvent;

        AccordionViewer.Initialize(true);
        AccordionViewer.SetViewMode(SectionViewMode.radioToggle);
        AccordionViewer.SetExpandProtocol(ExpandProtocol.bottom);
        AccordionViewer.SetSectionData(SettingSectionHelper.Sections);
        var _sections = AccordionViewer.GenerateSections();
        foreach (var section in _sections)
        {
            sections.Add(section.data, section);
        }

        // Returning here also skips the close button styling below.
        if (resetToDefault == null)
        {
            Utils.LogError("Unable to Start Reset Without External Data Reset");
            return;
        }

        closeButton.BindSelectableColor();
        closeButton.iconColorBlk = closeButton.colors;

        resetToDefault.BindSelectableColor();
        resetToDefault.targetGraphic.color = Color.clear;
        resetToDefault.textColorBlk = resetToDefault.colors;

        resetToDefault.onClick.AddListener(delegate
        {
            var p = PopupUtility.CreateParameters();
            p.headerTitle = "Hold on!";
            p.description = "This will change the setting values to our default settings";
            p.btn1Str = "Cancel";
            p.btn1Width = 100;
            p.btn1Method = null;

            p.btn2Str = "Reset to Default";
            p.btn2Width = 200;

            p.btn2Method = delegate
            {
                doResetDataValues(); // External Data Delegate
                DoResetView(); // INTERNAL Custom Function

            };

            PopupUtility.Show(p);

            // If the confirmation is the top queued popup, CloseResetPopUp is hooked to its close
            // so the settings view is restored afterwards.
            var currentSettingsView = QueuedPopupViews.Peak();
            if (currentSettingsView == PopupUtility.instance)
            {
                currentSettingsView.onFinishClose += CloseResetPopUp;
            }

        });

    }

    private void OnDestroy()
    {
        doReset = null;
        onClosedPopup = null;
        doResetDataValues = null;
        // Detaches the listeners added through the methods below from every stored view.
        ViewInstanceHelper.RemoveAllListeners(instances);
    }

    private void CallCloseEvent()
    {
        if (onClosedPopup != null)
        {
            onClosedPopup();
        }
    }

    void CloseResetPopUp()
    {
        QueuedPopupViews.SetBackgroundActive(false);
        QueuedPopupViews.SetActive(false);

        var currentSettingsView = QueuedPopupViews.Peak();
        if (currentSettingsView == PopupUtility.instance)
        {
            // Unhooks itself so that repeated reset presses do not stack handlers on the shared
            // popup instance.
            currentSettingsView.onFinishClose -= CloseResetPopUp;
        }

        // Reparents the settings view under whatever popup is now at the top of the queue.
        CameraController.self.settings.SetSettingsParent(currentSettingsView.transform);
    }

    public void DoResetView()
    {
        foreach (var pair in instances)
        {
            pair.Value.ResetValue();
        }
    }

    public void ShowVariables(IEnumerable<VariableViewData> variables)
    {
        var mappers = AccordionViewInstanceManager.Instance.drawers;
        var texts = new List<Text>(transform.GetComponentsInChildren<Text>(true));
        var title = texts.Find(x => x.name == "SettingLabel");
        if(title != null)
        {
            // Appends the version in parentheses to whatever the label already reads.
            title.text += " (" + AppVersion.asString + ")";
            title.ApplyH1();
        }

        // Goes Thru Every Variable
        foreach (var variable in variables)
        {
            var dataType = variable.varData.type;

            // Only float, int and bool variables get a view; each failed check logs and moves on
            // to the next variable.
            if(!(dataType == VAR_TYPE.FLOAT || dataType == VAR_TYPE.INT || dataType == VAR_TYPE.BOOL))
            {
                Utils.LogError(string.Format("Variable: '{0}' has unsupported variable type", variable.varData.key));
                continue;
            }

            if (!mappers.ContainsKey(variable.variableView))
            {
                Utils.LogError(string.Format("Unable to find Drawer for DrawType: {0}", variable.variableView));
                continue;
            }
            
            if(!sections.ContainsKey(variable.section))
            {
                Utils.LogError(string.Format("Unable to find Section for DrawType: {0}", variable.variableView));
                continue;
            }

            var dataHandler = mappers[variable.variableView].Create(variable);
            var createdObject = dataHandler.view;
            var section = sections[variable.section];

            // The drawer has already run by this point; a variable without a view object is logged
            // and not stored.
            if (createdObject == null)
            {
                Utils.LogError(string.Format("Variable: '{0}' has unsupported drawable", variable.varData.key));
                continue;
            }

            instances[variable.dataValueNode.key] = dataHandler;
            createdObject.transform.SetParent(section.BodyContentArea);
            // SetParent keeps world scale by default, which changes localScale under the section,
            // so it is reset to one.
            createdObject.transform.localScale = Vector3.one;
        }

        foreach (var section in sections)
        {
            // Rebuilds each section body at once so its layout includes the views just added.
            LayoutRebuilder.ForceRebuildLayoutImmediate(section.Value.BodyContentArea);
        }
    }

    public void UpdateViews()
    {
        foreach (var view in instances.Values)
        {
            view.UpdateView();
        }
    }

    public void AddViewInstancesListener(ViewInstance.ValueChangedDelegate listener)
    {
        ViewInstanceHelper.AddViewInstancesListener(instances, listener);
    }

    public void RemoveViewInstancesListener(ViewInstance.ValueChangedDelegate listener)
    {
        ViewInstanceHelper.RemoveViewInstancesListener(instances, listener);
    }

    public void AddSliderViewInstancesPointerUpListener(SliderViewInstance.SliderPointerUpDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesPointerUpListener(instances, listener);
    }

    public void RemoveSliderViewInstancesPointerUpListener(SliderViewInstance.SliderPointerUpDelegate listener)
    {
        ViewInstanceHelper.RemoveSliderViewInstancesPointerUpListener(instances, listener);
    }
}
