/*
 * AreaMesh is a component holding a generated flat mesh, its metric area and the set of AreaGroups
 * it belongs to. The geometry comes from an AreaMeshBase dependency through GenerateMesh.
 * Membership stays mirrored with AreaGroup: AddGroup and RemoveGroup hand off to the group when
 * the group's side is not yet updated, and touch only the local set once it is. DeactivateGroup
 * and ReactivateGroups detach memberships and later restore those whose groups are still active.
 * On destroy the mesh is released and the manager removes it from each group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public class AreaMesh : MonoBehaviour {
  [SerializeField] Mesh _mesh;
  public Mesh           mesh { get { return _mesh; } }
  public float          metricArea { get; private set; }

  public Material          highlightMaterial { get; private set; }
  public AreaMeshBase      areaDependency    { get; private set; }
  public SceneElement      sceneElement      { get; private set; }
  /// <summary>
  /// Builds a new array on each read, so callers can loop over it while groups are removed.
  /// </summary>
  public AreaGroup[]       groups            { get { return assignedGroup.ToArray(); } }
  public bool              hasGroup          { get { return assignedGroup.Count > 0; } }
  HashSet<AreaGroup>       assignedGroup  = new HashSet<AreaGroup>();
  AreaGroup[]              deactivatedGroup;

  public void InheritGroups(AreaMesh from) {
   foreach (var group in from.assignedGroup) {
    group.AddToGroup(this);
   }
  }

  public bool IsContainedInGroup(AreaGroup group) {
   if (group == null)
    return false;
   return assignedGroup.Contains(group);
  }

  /// <summary>
  /// Returns the first assigned group that shares the provoking group's layer, never the provoking
  /// group itself, or null.
  /// </summary>
  public AreaGroup GetConfictGroup(AreaGroup provokingGroup) {
   foreach (var group in assignedGroup) {
    if (group.IsSameLayer(provokingGroup))
     return group;
   }
   return null;
  }

  public static AreaMesh AddOrGet(GameObject go) {
   // A null object gives null. An existing component is reused rather than a second one being
   // added.
   if (go == null)
    return null;
   var areaMesh = go.GetComponent<AreaMesh>();
   if (areaMesh == null)
    areaMesh = go.AddComponent<AreaMesh>();
   return areaMesh;
  }

  public string description {
   get {
    if (gameObject == null)
     return "(AreaMesh)null";
    var obj = GetComponent<BaseObject>();
    if (obj == null)
     return gameObject.GetObjectPath();
    return obj.desc;
   }
  }

  public AreaMesh SetMaterial(Material material) {
   highlightMaterial = material;
   return this;
  }

  public AreaMesh SetDependency(AreaMeshBase areaDependency) {
   this.areaDependency = areaDependency;
   return this;
  }

  public AreaMesh SetSceneElement(SceneElement element) {
   sceneElement = element;
   return this;
  }

  /// <summary>
  /// Both paths end with both sides linked: AddToGroup adds the mesh and then calls back here,
  /// landing in the first branch.
  /// </summary>
  public void AddGroup(AreaGroup group) {
   if (group.IsContain(this)) {
    // group already has this area, just maintain the entity's inverse relationship
    assignedGroup.Add(group);
   }
   else {
    // add this area to given group
    group.AddToGroup(this);
   }
  }

  public void RemoveGroup(AreaGroup group) {
   if (group.IsContain(this)) {
    // group contains this area so remove it from group
    group.RemoveFromGroup(this);
   }
   else {
    // group already removed the this area, remove it from assignedGroup inverse relation ship 
    assignedGroup.Remove(group);
   }
  }

  public AreaGroup[] RemoveAllAssignedGroups() {
   // Each RemoveFromGroup calls back into RemoveGroup and shrinks assignedGroup, so the loop runs
   // over the copied array.
   var removed = groups;
   foreach (var group in removed) {
    group.RemoveFromGroup(this);
   }
   return removed;
  }

  /// <summary>
  /// The set is copied into an array first because removing from a group edits assignedGroup, which
  /// cannot change while it is being enumerated.
  /// </summary>
  public void DeactivateGroup() {
   var length   = assignedGroup.Count;
   deactivatedGroup = new AreaGroup[length];

   var index = 0;
   foreach (var group in assignedGroup) {
    deactivatedGroup[index] = group;
    index++;
   }

   foreach (var group in deactivatedGroup) {
    group.RemoveFromGroup(this);
   }
  }

  /// <summary>
  /// Only groups the manager still reports as active are rejoined. The list is then dropped, so a
  /// second call does nothing.
  /// </summary>
  public void ReactivateGroups() {
   if (deactivatedGroup == null)
    return;

   var areaGroups = MainSystem.areaGroups;
   foreach (var group in deactivatedGroup) {
    if (!areaGroups.IsGroupActive(group))
     continue;
    group.AddToGroup(this);
   }

   deactivatedGroup = null;
  }

  /// <summary>
  /// The old mesh is destroyed before the dependency builds a new one, and the area is measured on
  /// the new flat mesh.
  /// </summary>
  public void GenerateMesh() {
   ClearMesh();
   _mesh       = areaDependency.CreateMesh();
   metricArea  = _mesh.GetFlatMeshArea();
  }

  public void ClearMesh() {
   if (this._mesh != null)
    Destroy(_mesh);
   _mesh = null;
  }

  /// <summary>
  /// Returns the first assigned group that is the selected group and has an area type.
  /// </summary>
  public AreaGroup GetSelectedGroup() {
   foreach (var group in assignedGroup) {
    if (!group.IsSelected())
     continue;
    if (group.areaType == null)
     continue;
    return group;
   }
   return null;
  }

  public static void WriteGroupIDs(ApexFormat io, AreaMesh mesh) {
   // A null mesh still writes an entry, an empty int array, so the reader stays aligned.
   if (mesh != null) {
    io.WriteIntArray(mesh.GetGroupIDs());
    return;
   }
   io.WriteIntArray(null);
  }

  public static int[] ReadGroupIDs(ApexFormat io) {
   return io.ReadIntArray();
  }

  public int[] GetGroupIDs() {
   var groupIDs = new List<int>();
   foreach (var group in assignedGroup) {
    var id = MainSystem.areaGroups.GetID(group);
    // Groups the manager gives a negative ID for are left out.
    if (id < 0)
     continue;
    groupIDs.Add(id);
   }
   return groupIDs.ToArray();
  }

  void OnDestroy() {
   ClearMesh();
   var manager = MainSystem.areaGroups;

   // The loop runs over an array copy, not the live membership set.
   var groups = this.groups;
   foreach (var group in groups)
    manager.RemoveAreaMesh(this, group);
  }
 }
}
