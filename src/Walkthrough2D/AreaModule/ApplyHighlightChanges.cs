/*
 * Applies the group highlight changes queued on the main system to the current area structure.
 * Groups queued to hide lose the highlight on each of their meshes that has one. Groups queued to
 * show add a highlight only to meshes that are on the current storey and have no highlight yet.
 * All hides run before any show.
 */
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public class ApplyHighlightChanges : IUpdateWalkthrough2D {
  AreaModuleStructure area;
  Area2DElements      elements;

  void IUpdateWalkthrough2D.Update(W2DStructure structure) {
   // With no area group manager there is nothing to apply, so the structure is left untouched.
   var areaManager = MainSystem.areaGroups;
   if (areaManager == null)
    return;

   // The structure and its elements are kept in fields so the two helpers can reach them, and they
   // are refreshed on every Update call.
   area     = structure as AreaModuleStructure;
   elements = area.elements;

   var changes = MainSystem.recentUpdatedArea;
   foreach (var toHide in changes.onHideGroupHighlight)
    RemoveHighlightedElements(toHide);
   foreach (var toShow in changes.onShowGroupHighlight)
    HighlightElements(toShow);
  }

  void RemoveHighlightedElements(AreaGroup group) {
   foreach (var areaMesh in group.allMeshes) {
    if (!elements.IsMeshHighlighted(areaMesh))
     continue;
    area.elements.RemoveMeshHighlight(areaMesh, group);
   }
  }

  void HighlightElements(AreaGroup group) {
   foreach (var areaMesh in group.allMeshes) {
    // Meshes with no storey are skipped, as are meshes on any storey but the one shown.
    var storey = areaMesh.areaDependency.GetStorey();
    if (storey == null)
     continue;
    if (storey != MainSystem.shared.currentStorey)
     continue;
    if (!elements.HasNoMeshHighlight(areaMesh))
     continue;
    area.elements.AddMeshHighlight(areaMesh, group);
   }
  }
 }
}
