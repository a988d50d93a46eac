
/*
 * Refreshes the sidebar area figures. Each queued group's entry gets its total area in m², then
 * the selected entry is refreshed if any selection changed. The queues are cleared afterwards.
 */
namespace Walkthrough2D.AreaModule {
 public class SetAreaView : IUpdateWalkthrough2D {
  void IUpdateWalkthrough2D.Update(W2DStructure structure) {
   var area = structure as AreaModuleStructure;
   if (area == null)
    return;

   foreach (var group in area.needEntryUpdates) {
    if (group == null)
     continue;
    var entry = area.sideBar.FindGroupView(group);
    if (entry == null)
     continue;
    entry.SetArea(entry.@group.totalArea, "m²");
   }
   // Cleared even when a group or its entry was missing, so those groups are not retried.
   area.needEntryUpdates.Clear();

   // update selected group's totalArea in side bar 
   var entryView = area.sideBar.selectedEntry;
   // Returning here skips the clears below, so selection changes stay queued until an entry is
   // selected.
   if (entryView == null)
    return;

   if (area.hasSelected.Count > 0 || area.hasDeselected.Count > 0) {
    // update the totalMetricArea here
    entryView.SetArea(entryView.@group.totalArea, "m²");
   }
   area.hasSelected.Clear();
   area.hasDeselected.Clear();
  }
 }
}
