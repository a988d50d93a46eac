/*
 * HighlightGenerator creates highlight objects that reuse an AreaMesh's mesh, parents them under a
 * container made by Initialize, and tracks them in a set so Destroy acts only on objects it
 * created. Highlightable is a component that holds one IHighlight per object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public sealed class HighlightGenerator {
  readonly HashSet<GameObject> highlights = new HashSet<GameObject>();
  Transform highlightContainer;

  public GameObject Initialize() {
   var container = new GameObject("HighlightContainer");
   highlightContainer = container.transform;
   return container;
  }

  public GameObject Create(AreaMesh areaMesh, string name = "highlight") {
   if (areaMesh == null)
    return null;

   var highlight = Utils.CreateEmptyMeshObject(name, null, highlightContainer);
   var meshFilter = highlight.GetComponent<MeshFilter>();
   // sharedMesh points at the area mesh itself, so regenerating or destroying that mesh affects
   // the highlight too.
   meshFilter.sharedMesh = areaMesh.mesh;

   highlights.Add(highlight);
   return highlight;
  }

  public void Destroy(GameObject go) {
   if (go == null)
    return;

   // Objects not made by this generator are left alone.
   if (!highlights.Contains(go))
    return;

   highlights.Remove(go);
   // DestroyImmediate removes the object at once rather than at the end of the frame.
   Object.DestroyImmediate(go);
  }

  public void Clean() {
  }
 }

 public sealed class Highlightable : BaseComponent {
  IHighlight _highlight;

  public IHighlight highlight {
   get { return _highlight; }
   private set {
    // Once set, the highlight is not replaced; the attempt is logged and ignored.
    if (_highlight != null) {
     Utils.LogError("Unable to set new highlight. Avoid mixing up components for caching of different highlight behavior");
     return;
    }
    _highlight = value;
   }
  }

  public AreaMeshHighlight meshHighlight { get; private set; }

  public void AttachHighlight(AreaMeshHighlight highlight) {
   // Writes the field directly, so it bypasses the setter's check and can replace an existing
   // highlight.
   _highlight = meshHighlight = highlight;
  }
 }
}
