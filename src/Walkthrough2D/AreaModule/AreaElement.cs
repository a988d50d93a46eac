
/*
 * Defines three types. AreaElement is an entity component that ties a GameObject key to an
 * AreaMesh and an optional highlight. Extension methods attach, query and remove that component,
 * keeping entity.cached.areaElement in step with it. AreaMeshHighlight shows or hides one mesh's
 * highlight object through a HighlightGenerator.
 */
namespace Walkthrough2D.AreaModule {
 using System;
 using UnityEngine;

 public sealed class AreaElement : BaseComponent {
  public GameObject key { get; private set; }
  /// <summary>
  /// Has no storage of its own and reads through the AreaMesh given to Init.
  /// </summary>
  public Mesh mesh { get { return areaMesh.mesh; } }
  public AreaMesh areaMesh { get; private set; }
  public AreaMeshHighlight highlight { get; private set; }

  /// <summary>
  /// Returns the element itself so the call can be chained.
  /// </summary>
  public AreaElement SetHighlight(AreaMeshHighlight highlight) {
   this.highlight = highlight;
   return this;
  }

  public void Init(GameObject key, AreaMesh mesh) {
   this.key = key;
   this.areaMesh = mesh;
  }
 }

 public static class AreaElementExtension {
  public static AreaElement AddAreaElement(this BaseEntity entity, Mesh mesh) {
   var element = entity.AddComponent<AreaElement>();
   // The component is stored in the entity cache because Has and Get below read only that cache.
   entity.cached.areaElement = element;
   return element;
  }

  public static void RemoveAreaElement(this BaseEntity entity) {
   // Does nothing when no element is attached. After removal the cache is cleared so
   // HasAreaElement reports false.
   if (!entity.HasAreaElement())
    return;
   BaseEntity.RemoveComponent<AreaElement>(entity);
   entity.cached.areaElement = null;
  }

  public static bool HasAreaElement(this BaseEntity entity) {
   return entity.GetAreaElement() != null;
  }

  public static AreaElement GetAreaElement(this BaseEntity entity) {
   return entity.cached.areaElement;
  }
 }

 public sealed class AreaMeshHighlight : IHighlight {
  readonly AreaMesh areaMesh;
  readonly String name;
  readonly HighlightGenerator generator;

  GameObject highlight;
  public bool isHighlighted { get; private set; }

  public AreaMeshHighlight(AreaMesh mesh, HighlightGenerator generator, String name) {
   this.generator = generator;
   this.name = name;
   this.areaMesh = mesh;
  }

  /// <summary>
  /// The generator ignores a null object or one it did not create, so Hide before any Show only
  /// resets the flag.
  /// </summary>
  public void Hide() {
   generator.Destroy(highlight);
   isHighlighted = false;
  }

  /// <summary>
  /// Each call asks the generator for a new object. If it returns null, isHighlighted keeps its
  /// previous value.
  /// </summary>
  public void Show() {
   highlight = generator.Create(areaMesh, name);
   if (highlight == null)
    return;
   // The copy is moved 0.3 units along its local y axis away from the area mesh it shares.
   highlight.transform.Translate(0, 0.3f, 0);
   if (areaMesh.highlightMaterial != null)
    highlight.GetComponent<MeshRenderer>().sharedMaterial = areaMesh.highlightMaterial;
   isHighlighted = true;
  }
 }
}
