/*
 * AreaGroup is a named set of AreaMeshes that stays linked both ways with each mesh: the group's
 * own set on one side and the mesh's assigned groups on the other. Every add or remove rebuilds
 * the allMeshes array snapshot. A group can sit in a LayerGroup. Adding a mesh first takes it out
 * of any other group in the same layer that holds it. The area type's conflictIndex gives the
 * group its priority and drives the fill material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public sealed class AreaGroup : AreaGroupStrategy {
  public  string            areaName       { get; private set; }
  public string key            { get; private set; }
  public AreaType  areaType;

  HashSet<AreaMesh>         elements;
  LayerGroup                layerGroup;
  static readonly AreaMesh[] EMPTY = new AreaMesh[0];

  public AreaGroup(string name, string key) {
   this.areaName = name;
   this.key = key;
   this.elements = new HashSet<AreaMesh>();
   allMeshes = EMPTY;
  }

  public AreaGroup[] GetOtherAreaFromLayer() {
   if (layerGroup == null)
    return new AreaGroup[0];
   // The array is one shorter than the layer's set because this group is skipped. For example, a
   // layer of 4 groups yields 3.
   var others = new AreaGroup[layerGroup.groups.Count - 1];
   var index = 0;
   foreach (var other in layerGroup.groups) {
    if (other == this)
     continue;
    others[index] = other;
    index++;
   }
   return others;
  }

  public int order {
   get {
    // Untyped groups rank last, with int.MaxValue.
    if (areaType == null)
     return int.MaxValue;
    return areaType.conflictIndex;
   }
  }

  public bool IsPriorityThan(AreaGroup areaMesh) {
   // The lower order wins. For example, conflictIndex 2 beats 5, and any typed group beats an
   // untyped one.
   return order < areaMesh.order;
  }

  public bool IsSameLayer(AreaGroup provokingGroup) {
   // A group never conflicts with itself, and a group with no layer conflicts with none.
   return
   provokingGroup != this &&
   provokingGroup != null &&
   layerGroup != null &&
   provokingGroup.layerGroup == layerGroup;
  }

  public void AssignToLayer(LayerGroup group) {
   // Leaves the previous layer's set before pointing at the new layer. This method does not add
   // the group to the new layer's set.
   if (layerGroup != null)
    layerGroup.RemoveGroup(this);
   layerGroup = group;
  }

  internal bool IsSelected() {
   return this == MainSystem.areaGroups.selected;
  }

  internal void ChangeNameAndKey(string name, string key) {
   this.areaName = name;
   this.key      = key;
   if (layerGroup != null)
    layerGroup.AddGroup(this); // its layer lists the new name
  }

  public bool IsContain(AreaMesh mesh) {
   return elements.Contains(mesh);
  }

  internal void AddToGroup(AreaMesh mesh) {
   if (mesh == null)
    return;

   // Same-layer exclusivity: the mesh is first taken out of the other group in this group's layer
   // that holds it.
   var conflict = mesh.GetConfictGroup(this);
   if (conflict != null) {
    conflict.RemoveFromGroup(mesh);
   }

   elements.Add(mesh);
   // The mesh is already in the set, so mesh.AddGroup only records the inverse link and does not
   // call back here.
   mesh.AddGroup(this);
   allMeshes = elements.ToArray();
  }

  /// <summary>
  /// Pairs with AreaMesh.RemoveGroup. Once the mesh is out of the set, that call only drops the
  /// inverse link.
  /// </summary>
  internal void RemoveFromGroup(AreaMesh mesh) {
   if (mesh == null)
    return;
   elements.Remove(mesh);
   mesh.RemoveGroup(this);
   allMeshes = elements.ToArray();
  }

  internal void RemoveAllMesh() {
   // Holds the current snapshot because each RemoveGroup call replaces this.allMeshes during the
   // loop.
   var allMeshes = this.allMeshes;
   foreach (var mesh in allMeshes)
    mesh.RemoveGroup(this);
  }

  /// <summary>
  /// Only the name is written. Meshes, key and type are not stored here.
  /// </summary>
  internal void Write(ApexFormat io) {
   io.WriteToken(Token.AreaGroup);
   io.WriteString(areaName);
  }

  internal bool IncludesMesh(AreaMesh areaMesh) {
   return elements.Contains(areaMesh);
  }

  /// <summary>
  /// Versions below 22 carry no group record. Otherwise only the name is read, and the group is
  /// created through the manager.
  /// </summary>
  public static void Read(ApexFormat io, float version) {
   if (version < 22f)
    return;
   var name = io.ReadString("AreaName");
   MainSystem.areaGroups.CreateGroup(name);
  }

  public Material GetMaterial() {
   if (areaType == null)
    return null;

   var mat = areaType.fillMaterialRef.GetMaterial();
   if (mat == null)
    return null;

   // The pattern scale is screen size divided by the cell size in pixels. For example, a 1920 px
   // width with a 20 px cell gives _ScaleX 96. The angle is converted from degrees to radians.
   mat.SetColor("_FGColor", areaType.lineColor);
   var unitInPx = ScalarConversion.CentimeterToPixels(areaType.fillShading.cmSize);
   mat.SetFloat("_Angle", areaType.fillShading.angle.DegToRad());
   mat.SetFloat("_ScaleX", Screen.width / unitInPx);
   mat.SetFloat("_ScaleY", Screen.height / unitInPx);
   return mat;
  }
 }
}
