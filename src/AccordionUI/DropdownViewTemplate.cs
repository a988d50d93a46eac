/*
 * Turns a variable whose view node is an options node into a Dropdown. Each child key of that node
 * becomes one option, in order, and the selected index is read from and written back to the
 * variable's IntNode. CreateViewDataFromSkyboxData builds such an options node from another node's
 * child keys. The change listener writes the new index into the data node before refreshing the
 * instance, then clears the EventSystem selection one frame later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    public sealed class DropdownViewTemplate : ItemViewTemplate
    {
        /// <summary>
        /// Each Option of the Dropdown <Skybox> object 
        /// </summary>
        public const string DROPDOWN_OPTION = "options";

        public static DataNode CreateViewDataFromSkyboxData(DataNode skyboxData)
        {
            // Only keys are copied; values and deeper children are dropped. Children "A" and "B"
            // give an options node with two empty children, A and B.
            DataNode root = DataNode.Create(DROPDOWN_OPTION);
            foreach (DataNode child in skyboxData.ChildrenEnumberable())
            {
                DataNode option = DataNode.Create(child.key);
                root.AddChild(option);
            }

            return root;
        }

        public override bool IsValidTemplate()
        {
            return true;
        }

        public override ViewInstance Create(VariableViewData data)
        {
            IntNode nodeData = data.dataValueNode as IntNode;
            // Non-integer data is rejected before anything is instantiated.
            if (nodeData == null)
            {
                Utils.LogError("Unable to Create Dropdown without Default Variable Data");
                return null;
            }

            GameObject parent = GameObject.Instantiate(template);
            Text text = parent.GetComponentInChildren<Text>();
            text.text = data.shownName;

            ApplyTextTheme.ApplyFieldLabelTheme(text);

            Dropdown dropdown = parent.GetComponentInChildren<Dropdown>();
            dropdown.ClearOptions();
            List<string> stringToEnumData = new List<string>();
            if (data.viewNode.key != DROPDOWN_OPTION)
            {
                Utils.LogError("Invalid Dropdown Node");
                return null;
            }

            // Options follow child order, so the stored index is the position of a child within
            // viewNode.
            foreach (DataNode child in data.viewNode.ChildrenEnumberable())
            {
                stringToEnumData.Add(child.key);
            }
            dropdown.AddOptions(stringToEnumData);
            dropdown.SetNavigationMode(Navigation.Mode.None);

            DropdownViewInstance viewInstance = ViewInstance.Create<DropdownViewInstance>(parent, data);
            viewInstance.dropdown = dropdown;
            // Set before the listener is attached, so this initial assignment does not run the
            // handler below.
            dropdown.value = nodeData.IntValue;
            dropdown.onValueChanged.AddListener((index) =>
            {
                nodeData.IntValue = index;
                viewInstance.UpdateView();

                // For Desktop Controller
                Utils.CallMethodNextFrame(() =>
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                });
            });

            return viewInstance;
        }
    }
}
