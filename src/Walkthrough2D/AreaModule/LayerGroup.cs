/*
 * LayerGroup is a set of AreaGroups shown under one layer name. It caches the groups' names,
 * rebuilding that list on the next read after any change, and its allMeshes returns each mesh once
 * across all its groups.
 */
using System.Collections.Generic;

namespace Walkthrough2D.AreaModule {
 public sealed class LayerGroup : AreaGroupStrategy {
  LayerPref layerPref;
  string[]  _areaNames     = new string[0];
  bool      isAreaNamesChanged;

  public string shownName {
   // "Default" stands in when there is no layer preference.
   get { return layerPref == null ? "Default" : layerPref.layerName ; }
  }

  public string[] areaNames {
   get {
    // The rebuild happens only after a change. Name order follows the set's enumeration order.
    if (isAreaNamesChanged) {
     _areaNames = new string[groups.Count];
     var index = 0;
     foreach (var group in groups) {
      _areaNames[index] = group.areaName;
      index++;
     }
     isAreaNamesChanged = false;
    }
    return _areaNames;
   }
  }

  public HashSet<AreaGroup> groups { get; private set; }

  public LayerGroup(LayerPref layerPref) {
   this.layerPref = layerPref;
   groups         = new HashSet<AreaGroup>();
  }

  public void AddGroup(AreaGroup group) {
   // A null group is ignored, but the name cache is still marked stale.
   if (group != null)
    groups.Add(group);
   isAreaNamesChanged = true;
  }

  public void RemoveGroup(AreaGroup group) {
   groups.Remove(group);
   isAreaNamesChanged = true;
  }

  public void Clear() {
   groups.Clear();
   isAreaNamesChanged = true;
  }

  /// <summary>
  /// Static scratch set shared by all layers and cleared at the start of each read. It removes
  /// duplicates, so a mesh in two groups is listed once.
  /// </summary>
  static HashSet<AreaMesh> allMesh = new HashSet<AreaMesh>();

  public override AreaMesh[] allMeshes {
   get {
    allMesh.Clear();
    foreach (var group in groups) {
     foreach (var mesh in group.allMeshes) {
      allMesh.Add(mesh);
     }
    }
    return allMesh.ToArray();
   }
  }
 }
}
