/*
 * Rebuilds the area type list from user preferences and resets the area groups, then reselects the
 * previously selected group if one with its name still exists. In area mode it deselects all
 * groups first and shows the area tree again afterwards.
 */
using UnityEngine;
using System.Xml.Serialization;
using Vectrosity;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
    public static class AreaPortalData
    {

        public static AreaType[] areaTypes { get; private set; }

        public static void InitializeFromUserPreference()
        {
            // The name is captured before Reset so the same group can be found again afterwards;
            // it stays null when nothing was selected.
            string initialGroupName = null;
            if (MainSystem.areaGroups.selected != null)
            {
                initialGroupName = MainSystem.areaGroups.selected.areaName;
            }
            if (CameraController.self.areaMode)
            {
                MainSystem.area2D.DeselectAllGroups();
            }

		    var types = MainSystem.userPrefs.areaTypes;
		    // Sized to the preference count and filled with each preference's model in order.
		    areaTypes = new AreaType[types.Length];
		    int i = 0;
		    foreach (var pref in types)
		    {
                areaTypes[i] = pref.model;
                ++i;
		    }

            MainSystem.areaGroups.Reset();
            var lastGroup = MainSystem.areaGroups.FindGroup(initialGroupName);
            if (lastGroup!= null)
            {
                MainSystem.areaGroups.SetSelectedGroup(lastGroup);
            }
            if (CameraController.self.areaMode)
            {
                MainSystem.area2D.sideBar.ShowAreaTree();
            }
        }
    }
}
