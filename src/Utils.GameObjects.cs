/*
 * Static helpers for Unity scene objects, in four groups: finding children by name or tag,
 * building and updating a cylinder mesh, freeing meshes and materials, and reading or setting
 * meshes, materials and colours. The remaining helpers encode objects as indexed hierarchy paths
 * and resolve them back, raycast one object's subtree, and split meshes by sub-mesh and by
 * connectivity. Removal goes through DestroyMesh and DestroyObject, which use DestroyImmediate
 * outside play mode or when asked, and Destroy otherwise. Material getters return shared materials
 * in edit mode or when CameraController.GetMaterialReference returns non-null, and per-renderer
 * instances otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils {
  // ------------------------------------------------------------------ GETOBJECT ROUTINES

  public static void DestroyChildren(this GameObject obj, string withTag = null) {
    DestroyChildren(obj.transform, withTag);
  }

  /// <summary>
  /// Looks only at direct children, in sibling order, and returns the first whose name matches;
  /// grandchildren are not searched.
  /// </summary>
  public static GameObject FindChild(GameObject obj, string name) {
    if (obj == null) return null;
    Transform trans = obj.transform;
    for (int i=0; i<trans.childCount; i++) {
      Transform child = trans.GetChild(i);
      if (child.name == name) return child.gameObject;
    }
    return null;
  }

  /// <summary>
  /// Depth-first and pre-order: root itself is tested first, then each child's whole subtree in
  /// sibling order, so the first match in that order wins.
  /// </summary>
  public static Transform FindDescendant(Transform root, string name) {
    if (root.name == name) return root;
    for (int i=0; i<root.childCount; i++) {
      Transform res = FindDescendant(root.GetChild(i), name);
      if (res != null) return res;
    }
    return null;
  }

  /// <summary>
  /// Direct children only; CompareTag is used rather than reading the tag string.
  /// </summary>
  public static GameObject FindChildWithTag(GameObject obj, string tag) {
    if (obj == null) return null;
    Transform trans = obj.transform;
    for (int i = 0; i < trans.childCount; i++) {
      Transform child = trans.GetChild(i);
      if (child.CompareTag(tag)) return child.gameObject;
    }
    return null;
  }

  /// <summary>
  /// Same pre-order walk as FindDescendant, matching on tag, including the root.
  /// </summary>
  public static Transform FindDescendantWithTag(Transform root, string tag) {
    if (root.CompareTag(tag)) return root;
    for (int i = 0; i < root.childCount; i++) {
      Transform res = FindDescendantWithTag(root.GetChild(i), tag);
      if (res != null) return res;
    }
    return null;
  }

  // ======================================= Mesh functions

  const int DEFAULT_NUM_SUBDIVS = 16;

  // Create cylinder mesh
  public static Mesh CreateCylinder(float sizeX, float sizeZ, float bottom, float top, int numSubdivs = DEFAULT_NUM_SUBDIVS) {
    // The vertex array must exist before UpdateCylinder runs, because that method derives the ring
    // count from its length divided by four.
    Mesh mesh = new Mesh();
    mesh.vertices = new Vector3[numSubdivs*4];
    UpdateCylinder(mesh, sizeX, sizeZ, bottom, top);
    // Per segment, two side triangles plus two cap fans of numSubdivs-2 triangles each; for 16
    // segments that is (32 + 28) * 3 = 180 indices.
    int[] triangles = new int[(numSubdivs*2 + (numSubdivs-2)*2)*3];
    int cBottom, cTop, sBottom, sTop, nIndex;
    // Four copies of the same ring: indices 0..n-1 and n..2n-1 are the side wall's lower and upper
    // edges, 2n..3n-1 and 3n..4n-1 the bottom and top caps. Separate copies let RecalculateNormals
    // give sides and caps distinct normals.
    cBottom = 0;                 // begin of vertex index for center of bottom circle
    cTop    = numSubdivs; 
    sBottom = numSubdivs*2;      // begin of vertex index for side      of bottom circle
    sTop    = numSubdivs*3;      
    int a, b;  
    nIndex = 0;
    // Each segment a joins its ring vertices to those of b and emits one quad as two triangles.
    for (a = 0; a < numSubdivs; a++) {
      b = IncMod(a, numSubdivs);
      triangles[nIndex++] = a + cBottom;
      triangles[nIndex++] = b + cBottom;
      triangles[nIndex++] = a + cTop;

      triangles[nIndex++] = a + cTop;
      triangles[nIndex++] = b + cBottom;
      triangles[nIndex++] = b + cTop;
    }
    // Top cap as a fan from ring vertex 0: for n = 16 that is triangles (0,1,2) through (0,14,15),
    // offset by sTop, 14 in total.
    for (a = 2; a < numSubdivs; a++) {
      triangles[nIndex++] = sTop;
      triangles[nIndex++] = (a-1) + sTop;
      triangles[nIndex++] = a + sTop;
    }
    // Bottom cap fan uses the reversed order (0, a, a-1) so it faces the opposite way to the top
    // cap.
    for (a = 2; a < numSubdivs; a++) {
      triangles[nIndex++] = sBottom;
      triangles[nIndex++] = a + sBottom;
      triangles[nIndex++] = (a-1) + sBottom;
    }
    mesh.triangles = triangles;
    mesh.RecalculateNormals();
    return mesh;
  }

  /// <summary>
  /// Rewrites positions in place without touching triangles, so a mesh from CreateCylinder can be
  /// resized by passing new sizes and heights. The mesh must hold 4 * segments vertices.
  /// </summary>
  public static void UpdateCylinder(Mesh mesh, float sizeX, float sizeZ, float bottom, float top) {
    Vector3[] vertices = mesh.vertices;
    int numSubdivs = vertices.Length / 4;
    // sizeX and sizeZ are full diameters; halving gives the ellipse radii.
    sizeX = sizeX / 2;
    sizeZ = sizeZ / 2;
    Vector2[] points = new Vector2[numSubdivs];
    float a, x, z;
    for (int i=0; i<numSubdivs; i++) {
      // Angles step evenly round the circle: with 4 segments they are 0, 90, 180 and 270 degrees,
      // giving (sx,0), (0,-sz), (-sx,0), (0,sz) since z uses negative sine.
      a = DegToRad((i / (float) numSubdivs) * 360.0f);
      x = Mathf.Cos(a) * sizeX;
      z = -Mathf.Sin(a) * sizeZ;
      points[i] = new Vector2(x, z);
    }
    int cBottom, cTop, sBottom, sTop;
    cBottom = 0;                 // begin of vertex index for center of bottom circle
    cTop    = numSubdivs; 
    sBottom = numSubdivs*2;      // begin of vertex index for side      of bottom circle
    sTop    = numSubdivs*3;      
    for (int i=0; i<numSubdivs; i++) {
      vertices[i + cBottom] = new Vector3(points[i].x, bottom, points[i].y);
      vertices[i + cTop   ] = new Vector3(points[i].x, top,    points[i].y);
      vertices[i + sBottom] = new Vector3(points[i].x, bottom, points[i].y);
      vertices[i + sTop   ] = new Vector3(points[i].x, top,    points[i].y);
    }
    // Vertices are read as a copy, so assigning back is what updates the mesh.
    mesh.vertices = vertices;
  }


  /// <summary>
  /// Builds an object with an empty named mesh under parent; false keeps local position, rotation
  /// and scale at their defaults rather than preserving a world pose.
  /// </summary>
  public static GameObject CreateEmptyMeshObject(string name, Material material, Transform parent) {
    GameObject go = new GameObject();
    go.name = name;
    go.transform.SetParent(parent, false);
    Mesh mesh = new Mesh();
    mesh.name = name;
    MeshFilter mf = go.AddComponent<MeshFilter>();
    DestroyMesh(mf.sharedMesh, false);
    mf.sharedMesh = mesh;
    MeshRenderer mr = go.AddComponent<MeshRenderer>();
    if (material != null) mr.sharedMaterial = material;
    return go;
  }

  /// <summary>
  /// Frees the MeshCollider mesh and MeshFilter mesh of go, and its materials when deleteMaterials
  /// is set. With includeChildren, GetComponentsInChildren(true) covers inactive descendants too,
  /// and the root is skipped because it was handled above.
  /// </summary>
  public static void DestroyMeshes(GameObject go, bool includeChildren = false, bool deleteMaterials = false) {
    if (deleteMaterials) DestroyMaterials(go, false);
    DestroyMeshColliderMesh(go, false);
    DestroyObjectMesh(go, false);
    if (includeChildren) {
      var list = go.GetComponentsInChildren<Transform>(true);
      foreach (Transform child in list) {
        if (child == go.transform) continue;
        DestroyMeshes(child.gameObject, includeChildren, deleteMaterials);
      }
    }
  }

  /// <summary>
  /// Each of these three hierarchy helpers visits go itself and all descendants, inactive ones
  /// included, and frees one kind of asset each.
  /// </summary>
  public static void DestroyHierarchyMeshCollidersMeshes(GameObject go) {
    var list = go.GetComponentsInChildren<Transform>(true);
    foreach (Transform trans in list) {
      DestroyMeshColliderMesh(trans.gameObject, false);
    }
  }

  public static void DestroyHierarchyObjectMeshes(GameObject go) {
    var list = go.GetComponentsInChildren<Transform>(true);
    foreach (Transform trans in list) {
      DestroyObjectMesh(trans.gameObject, false);
    }
  }

  public static void DestroyHierarchyMaterials(GameObject go) {
    var list = go.GetComponentsInChildren<Transform>(true);
    foreach (Transform trans in list) {
      DestroyMaterials(trans.gameObject, false);
    }
  }

  /// <summary>
  /// Immediate variant that always frees materials too, on go alone.
  /// </summary>
  public static void DestroyMeshesAndMaterialsImmediate(GameObject go) {
    DestroyMaterials(go, true);
    DestroyMeshColliderMesh(go, true);
    DestroyObjectMesh(go, true);
  }

  public static void DestroyMeshesAndMaterialsImmediate(GameObject go, bool includeChildren) {
    // Null go is ignored. The root is processed first, and then every descendant found by
    // GetComponentsInChildren(true).
    if (go == null) return;
    Transform trans = go.transform;
    DestroyMeshesAndMaterialsImmediate(go);
    if (includeChildren) {
      var list = go.GetComponentsInChildren<Transform>(true);
      foreach (Transform child in list) {
        if (child == go.transform) continue;
        DestroyMeshesAndMaterialsImmediate(child.gameObject);
      }
    }
  }


  public static void DestroyMaterials(GameObject go, bool immediate = false) {
    // Don't destroy materials that are held by a material reference
    if (CameraController.GetMaterialReference(go, ApplyType.NONE) != null) return;
    Renderer renderer = go.GetComponent<Renderer>();
    if (renderer != null) {
      Material[] materials = renderer.materials;
      for (int i=0; i<materials.Length; i++) {
        // DestroyImmediate is used outside play mode because Unity does not allow Destroy there.
        if (immediate || !Application.isPlaying) UnityEngine.Object.DestroyImmediate(materials[i]);
        else UnityEngine.Object.Destroy(materials[i]);
      }
    }
  }


  /// <summary>
  /// Only the collider's sharedMesh is freed; the collider keeps its now-destroyed reference.
  /// </summary>
  public static void DestroyMeshColliderMesh(GameObject go, bool immediate = false) {
    MeshCollider collider = go.GetComponent<MeshCollider>();
    if (collider != null) {
      Mesh mesh = collider.sharedMesh;
      if (mesh != null) DestroyMesh(mesh, immediate);
    }
  }


  /// <summary>
  /// With fullClean, meshes of the whole hierarchy are freed first; the deferred path leaves
  /// materials, while the immediate path also frees materials. The object itself is destroyed last.
  /// </summary>
  public static void DestroyObject(this GameObject obj, bool fullClean = false, bool immediate = false) {
    if (fullClean) {
      if (!immediate) DestroyMeshes(obj, true);
      else            DestroyMeshesAndMaterialsImmediate(obj, true);
    }

    if (immediate || !Application.isPlaying) UnityEngine.Object.DestroyImmediate(obj);
    else                                     UnityEngine.Object.Destroy(obj);
  }

  public static void DestroyMesh(Mesh mesh, bool immediate = false) {
    if (immediate || !Application.isPlaying) UnityEngine.Object.DestroyImmediate(mesh);
    else                                     UnityEngine.Object.Destroy(mesh);
  }

  /// <summary>
  /// Clears sharedMesh after destroying it so the filter does not hold a destroyed mesh.
  /// </summary>
  public static void DestroyObjectMesh(GameObject obj, bool immediate = false) {
    if (obj == null) return;
    MeshFilter mf = obj.GetComponent<MeshFilter>();
    if (mf != null && mf.sharedMesh != null) {
      DestroyMesh(mf.sharedMesh, immediate);
      mf.sharedMesh = null;
    }
  }


  public static Mesh GetObjectMesh(GameObject obj) {
    if (obj == null) return null;
    MeshFilter mf = obj.GetComponent<MeshFilter>();
    if (mf != null) return mf.sharedMesh;
    return null;
  }

  /// <summary>
  /// Returns the existing filter's mesh if there is one, otherwise adds a MeshFilter and returns
  /// whatever sharedMesh the new filter has.
  /// </summary>
  public static Mesh GetObjectAddMesh(GameObject obj) {
    if (obj == null) return null;
    MeshFilter mf = obj.GetComponent<MeshFilter>();
    if (mf != null) return mf.sharedMesh;
    mf = obj.AddComponent<MeshFilter>();
    return mf.sharedMesh;
  }

  /// <summary>
  /// Assigns mesh to the filter and collider, fits any BoxCollider to the mesh, and refreshes
  /// normals and bounds. A null mesh still clears filter and collider and then returns before the
  /// box and normal steps.
  /// </summary>
  public static void SetObjectMesh(GameObject obj, Mesh mesh, Mesh colliderMesh = null, float smoothAngle = 0, bool needsRecalculate = true) {
    MeshFilter mf = obj.GetComponent<MeshFilter>();
    if (mf != null) mf.sharedMesh = mesh;
    MeshCollider mc = obj.GetComponent<MeshCollider>();
    if (mc != null) {
      // With no separate collider mesh, the collider uses the render mesh.
      if (colliderMesh == null) colliderMesh = mesh;
      mc.sharedMesh = colliderMesh;
    }
    if (mesh == null) return;
    BoxCollider bc = obj.GetComponent<BoxCollider>();
    Vector3[] vertices = mesh.vertices;
    int vlen = vertices.Length;
    if (bc != null) {
      Vector3 min, max;
      GetBBox(out min, out max, vertices);
      // The box is centred on the vertex bounds from GetBBox: min (0,0,0) and max (2,4,2) give
      // center (1,2,1) and size (2,4,2).
      bc.center = (min + max) / 2;
      bc.size = max - min;
    }

    // needsRecalculate false skips both normal and bounds recalculation.
    if (!needsRecalculate) return;
    Vector3[] normals = mesh.normals;
    // A positive smoothAngle always goes to NormalSolver. Otherwise normals are rebuilt only when
    // missing, shorter than the vertex array, empty, or with a zero first normal.
    if (smoothAngle > 0) NormalSolver.RecalculateNormals(mesh, smoothAngle);
    else if (normals == null || normals.Length < vlen || vlen == 0 || normals[0] == Vector3.zero) {
      mesh.RecalculateNormals();
    }
    mesh.RecalculateBounds();
  }

  // ======================================= Material functions

  public static Material GetObjectMaterial(GameObject obj, bool shared = false) {
    if (obj == null) return null;
    Renderer renderer = obj.GetComponent<Renderer>();
    if (renderer == null) return null;

    // Shared material is returned if requested, in edit mode, or when a material reference exists;
    // otherwise renderer.material gives the renderer its own instance.
    if (shared || !Application.isPlaying || CameraController.GetMaterialReference(obj, ApplyType.NONE) != null) {
      return renderer.sharedMaterial;
    }
    return renderer.material;
  }

  /// <summary>
  /// Returns the first material whose name equals materialName exactly; null when obj has no
  /// renderer or nothing matches.
  /// </summary>
  public static Material GetObjectMaterial(GameObject obj, string materialName, bool shared = false) {
    Material[] materials = GetObjectMaterials(obj, shared);
    if (materials == null) return null;
    foreach (Material mat in materials) {
      if (mat.name.Equals(materialName)) return mat;
    }
    return null;
  }

  public static Material[] GetObjectMaterials(GameObject obj, bool shared = false) {
    Renderer renderer = obj.GetComponent<Renderer>();
    if (renderer == null) return null;

    if (shared || !Application.isPlaying || CameraController.GetMaterialReference(obj, ApplyType.NONE) != null) {
      return renderer.sharedMaterials;
    }
    return renderer.materials;
  }

  /// <summary>
  /// Gathers materials from obj and all active descendants' renderers. Renderers without shared
  /// materials are skipped, and the shared-or-instance choice is made once from obj's own material
  /// reference.
  /// </summary>
  public static List<Material> GetObjectMaterialList(GameObject obj, bool shared) {
    List<Material> list = new List<Material>();
    Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
    shared = shared || !Application.isPlaying || CameraController.GetMaterialReference(obj, ApplyType.NONE) != null; 
    foreach (Renderer renderer in renderers) {
      if (renderer.sharedMaterials == null || renderer.sharedMaterials.Length == 0) continue;
      if (shared) list.AddRange(renderer.sharedMaterials);
      else        list.AddRange(renderer.materials);
    }
    return list;
  }

  /// <summary>
  /// Defaults to shared, so the change reaches every renderer using that material unless shared is
  /// false.
  /// </summary>
  public static void SetObjectMaterial(GameObject obj, Material material, bool shared = true) {
    if (obj == null) return;
    Renderer renderer = obj.GetComponent<Renderer>();
    if (renderer == null) return;

    if (shared) renderer.sharedMaterial = material;
    else        renderer.material = material;
  }

  public static Color GetObjectColor(GameObject obj, bool shared = false) {
    return GetObjectMaterial(obj, shared).color;
  }

  public static void SetObjectColor(GameObject obj, Color col, bool shared = false) {
    // A material reference, when present, takes the colour through its Set call instead of the
    // material being written directly.
    MaterialReference mref = CameraController.GetMaterialReference(obj, ApplyType.NONE);
    if (mref != null) {
      mref.Set(mref.id, col, null);
    } else {
      GetObjectMaterial(obj, shared).color = col;
    }
  }

  public static void SetObjectColor(GameObject obj, float r, float g, float b, float a, bool shared = false) {
    Color col = new Color(r, g, b, a);
    SetObjectColor(obj, col, shared);
  }

  // ======================================= Misc mesh stuff


  public static Mesh CombineMeshes(CombineInstance[] combo, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false) {
    Mesh mesh = new Mesh();
    mesh.CombineMeshes(combo, mergeSubMeshes, useMatrices, hasLightmapData);
    // Source meshes are destroyed after combining, deferred in play mode, so the caller must not
    // reuse them.
    for (int i=0; i<combo.Length; i++) DestroyMesh(combo[i].mesh); // default is don't destroy now
    return mesh;
  }

  public static Mesh CombineMeshes(List<Mesh> meshes) {
    CombineInstance[] combo = new CombineInstance[meshes.Count];
    for (int i=0; i<meshes.Count; i++) combo[i].mesh = meshes[i];
    // Matrices are ignored, so meshes combine in their own coordinates, and sub-meshes are merged
    // into one.
    return CombineMeshes(combo, true, false, false);
  }

  // ------------------------------------------------------------------ STRING ROUTINES

  public static string GetObjectPath(this GameObject obj, bool unique = false) {
    if (obj == null) return "null";
    string str = "";
    Transform trans = obj.transform;
    while (trans != null) {
      string str1 = "/" + trans.name;
      Transform parent = trans.parent;
      if (unique) {
        if (parent != null) {
          int count = 0, n = parent.childCount;
          // Counts same-named siblings up to and including trans, then stores count-1.
          for (int i=0; i<n; i++) {
            UnityEngine.Object obj1 = parent.GetChild(i);
            if (obj1.name == trans.name) count++;
            if (obj1 == trans) break;
          }
          str1 = str1 + ":" + (count-1);
        }
      }
      str = str1 + str;
      trans = parent;
    }
    return str;
  }

  public static string GetUniquePath(GameObject obj) {
    return GetObjectPath(obj, true);
  }

  public static string GetUniquePath(Transform transform) {
    if (transform == null) return "null";
    return GetObjectPath(transform.gameObject, true);
  }

  /// <summary>
  /// Resolves a path from GetObjectPath with unique set. The first segment is matched by name among
  /// the active scene's root objects, and any suffix after it is skipped. Each later "/name:k"
  /// picks the k-th same-named child, and a missing ":k" means the first. Returns null on an empty
  /// path, a missing leading "/", or an unmatched segment.
  /// </summary>
  public static GameObject FindObjectFromUniquePath(string path) {
    if (string.IsNullOrEmpty(path)) return null;
    if (path[0] != '/') return null;
    int objIndex, pathIndex = 1, endIndex, countIndex;
    endIndex = SkipTo(path, pathIndex, ":/");
    string childName = path.Substring(pathIndex, endIndex-pathIndex);
    pathIndex = endIndex;
    GameObject[] objList = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
    for (objIndex=0; objIndex<objList.Length; objIndex++) if (objList[objIndex].name == childName) break;
    if (objIndex >= objList.Length) return null;
    // Any ":k" on the root segment is stepped over.
    if (pathIndex < path.Length && path[pathIndex] != '/') pathIndex = SkipTo(path, pathIndex, "/");
    Transform rootTrans = objList[objIndex].transform;
    Transform obj2 = null;
    // Trace "/Root/Arm:0/Hand:1": Root is found among the scene roots, then the first child named
    // Arm, then the second child of Arm named Hand.
    while (pathIndex < path.Length && path[pathIndex]=='/') {
      pathIndex++;
      endIndex = SkipTo(path, pathIndex, ":/");
      childName = path.Substring(pathIndex, endIndex-pathIndex);
      pathIndex = endIndex;
      countIndex = 0;
      if (path[pathIndex]==':') {
        pathIndex++;
        countIndex = ReadInt(path, ref pathIndex);
      }
      int n = rootTrans.childCount;
      for (objIndex=0; objIndex<n; objIndex++) {
        obj2 = rootTrans.GetChild(objIndex);
        if (obj2.name == childName) {
          // countIndex is decremented on each name match until it reaches zero, leaving obj2 on
          // the wanted sibling.
          if (countIndex == 0) break;
          countIndex--;
          if (countIndex < 0) return null;
        }
      }
      if (objIndex >= n) return null;
      rootTrans = obj2;
    }
    return rootTrans.gameObject;
  }

  //--------------------------------------------------------------------- RAYCAST HIT FUNCTIONS

  public static bool RaycastOneObject(Ray ray, Transform transform, out RaycastHit hit, float maxDist = float.PositiveInfinity) {
    // Returns the nearest hit on transform's own collider or any descendant's, using each
    // Collider.Raycast and ignoring other scene colliders. Subtrees whose root has activeSelf
    // false are skipped entirely.
    hit = new RaycastHit();
    if (!transform.gameObject.activeSelf) return false;
    bool gotOne = false;
    hit.distance = float.PositiveInfinity;
    Collider collider = transform.GetComponent<Collider>();
    if (collider != null) gotOne = collider.Raycast(ray, out hit, maxDist);
    for (int i=0; i<transform.childCount; i++) {
      Transform child = transform.GetChild(i);
      RaycastHit childHit;
      if (RaycastOneObject(ray, child, out childHit, maxDist)) {
        // A child hit replaces the current one only when it is closer or when nothing was hit yet.
        if (!gotOne || childHit.distance < hit.distance) hit = childHit;
        gotOne = true;
      }
    }
    return gotOne;
  }


  // Return the SubMesh hit at RaycastHit. Note, only for a Mesh Collider
  public static int GetSubMeshHit(RaycastHit hit) {
    // Needs a MeshCollider with a mesh, else -1. The hit triangle's three vertex indices are read
    // from the full index array and matched in order against each sub-mesh's triangles; the first
    // sub-mesh containing them wins, and -1 means no match.
    MeshCollider meshCollider = hit.collider as MeshCollider; if (meshCollider == null || meshCollider.sharedMesh == null) return -1;
    Mesh mesh = meshCollider.sharedMesh;
    int index = hit.triangleIndex;
    int vi1 = mesh.triangles[index*3];
    int vi2 = mesh.triangles[index*3 + 1];
    int vi3 = mesh.triangles[index*3 + 2];

    int subMeshIndex = -1;
    for (int i=0; i<mesh.subMeshCount; i++) {
      int[] subMeshTriangles = mesh.GetTriangles(i);
      for (int j=0; j<subMeshTriangles.Length; j+=3) {
        if (subMeshTriangles[j] == vi1 && 
          subMeshTriangles[j + 1] == vi2 &&
          subMeshTriangles[j + 2] == vi3) {
          subMeshIndex = i;
          break;
        }
      }
      if (subMeshIndex >= 0) break;
    }
    return subMeshIndex;
  }

  public static Material GetMaterialHit(RaycastHit hit) {
    Renderer renderer = hit.collider.GetComponent<Renderer>(); if (renderer == null) return null;
    int subMeshIndex = GetSubMeshHit(hit);
    // Without a sub-mesh match the first material is used. Both branches use renderer.material or
    // materials, which give per-renderer instances.
    if (subMeshIndex < 0) return renderer.material;
    return renderer.materials[subMeshIndex];
  }
  //--------------------------------------------------------------------- SPLIT SUB-MESH ROUTINES

  // Compress mesh

  public static Mesh CompressMesh(Mesh mesh) {
    // Removes vertices no triangle uses. Use counts build a map from old to new indices, with -1
    // for unused: with 5 vertices and triangles [0,2,4], the map is 0,-1,1,-1,2 and the triangles
    // become [0,1,2].
    int[] vertexCount = new int[mesh.vertexCount];
    int i;
    for (i=0; i<mesh.triangles.Length; i++) vertexCount[mesh.triangles[i]]++;
    int[] newVertexMap = new int[mesh.vertexCount];
    int newVertexCount = 0;
    for (i=0; i<mesh.vertexCount; i++) {
      newVertexMap[i] = -1;
      if (vertexCount[i] > 0) newVertexMap[i] = newVertexCount++;
    }
    // When every vertex is used, the same mesh is returned rather than a copy.
    if (newVertexCount == mesh.vertexCount) return mesh;
    Mesh mesh1 = new Mesh();
    mesh1.name = mesh.name;
    
    Vector3[] newVertices;
    Vector2[] newUVs = null, newUV2s = null, newUV3s = null, newUV4s = null;
    Color[] newColors = null;
    Vector3[] newNormals = null;

    newVertices = new Vector3[newVertexCount];
    // Each attribute is carried over only if its array covers every vertex; otherwise the new mesh
    // leaves it unset.
    if (mesh.uv != null && mesh.uv.Length >= mesh.vertexCount) newUVs = new Vector2[newVertexCount];
    if (mesh.uv2 != null && mesh.uv2.Length >= mesh.vertexCount) newUV2s = new Vector2[newVertexCount];
    if (mesh.uv3 != null && mesh.uv3.Length >= mesh.vertexCount) newUV3s = new Vector2[newVertexCount];
    if (mesh.uv4 != null && mesh.uv4.Length >= mesh.vertexCount) newUV4s = new Vector2[newVertexCount];
    if (mesh.colors != null && mesh.colors.Length >= mesh.vertexCount) newColors = new Color[newVertexCount];
    if (mesh.normals != null && mesh.normals.Length >= mesh.vertexCount) newNormals = new Vector3[newVertexCount];

    for (i=0; i<mesh.vertexCount; i++) {
      // newVertexCount is reused here as the target index for vertex i.
      newVertexCount = newVertexMap[i];
      if (newVertexCount < 0) continue;
      newVertices[newVertexCount] = mesh.vertices[i];
      if (newUVs  != null) newUVs[newVertexCount] = mesh.uv[i];
      if (newUV2s != null) newUV2s[newVertexCount] = mesh.uv2[i];
      if (newUV3s != null) newUV3s[newVertexCount] = mesh.uv3[i];
      if (newUV4s != null) newUV4s[newVertexCount] = mesh.uv4[i];
      if (newColors != null) newColors[newVertexCount] = mesh.colors[i];
      if (newNormals != null) newNormals[newVertexCount] = mesh.normals[i];
    }

    int[] newTriangles = new int[mesh.triangles.Length];
    for (i=0; i<mesh.triangles.Length; i++) newTriangles[i] = newVertexMap[mesh.triangles[i]];

    mesh1.vertices = newVertices;
    if (newUVs  != null) mesh1.uv = newUVs;
    if (newUV2s != null) mesh1.uv2 = newUV2s;
    if (newUV3s != null) mesh1.uv3 = newUV3s;
    if (newUV4s != null) mesh1.uv4 = newUV4s;
    if (newColors != null) mesh1.colors = newColors;
    if (newNormals != null) mesh1.normals = newNormals;
    mesh1.triangles = newTriangles;
    mesh1.RecalculateBounds();
    return mesh1;
  }


  // Create a new mesh from a sub mesh


  public static Mesh SplitOneSubMesh(Mesh mesh, int index) {
    // Copies the whole vertex set and attributes but only this sub-mesh's triangles, then
    // CompressMesh drops vertices the sub-mesh does not reference. The name gets "_sub" plus the
    // index.
    Mesh mesh1 = new Mesh();
    mesh1.name = mesh.name + "_sub" + index;
    mesh1.vertices = mesh.vertices;
    mesh1.triangles = mesh.GetTriangles(index);
    mesh1.uv = mesh.uv;
    mesh1.uv2 = mesh.uv2;
    mesh1.uv3 = mesh.uv3;
    mesh1.uv4 = mesh.uv4;
    mesh1.colors = mesh.colors;
    mesh1.normals = mesh.normals;
    mesh1.RecalculateBounds();
    return CompressMesh(mesh1);
  }

  // Split sub-meshes in mesh into one mesh per sub mesh.
  // Leaves data in the mesh. Only changes triangles array and vertex count.

  public static Mesh[] SplitSubMeshes(Mesh mesh) {
    if (mesh == null) return null;
    // One compressed mesh per sub-mesh, in sub-mesh order; the source mesh is unchanged.
    Mesh[] meshes = new Mesh[mesh.subMeshCount];
    for (int i=0; i<mesh.subMeshCount; i++) meshes[i] = SplitOneSubMesh(mesh, i);
    return meshes;
  }


  // Split sub-meshes in a game object into multiple game objects based on mesh sub meshes.
  // Note, mesh may be split into multiple game objects and still contain sub meshes, due to vertices changes requirements

  public static GameObject[] SplitSubMeshes(GameObject obj) {
    // Returns null if obj, its MeshFilter or its mesh is missing. Each sub-mesh is further split
    // into connected pieces, and every piece gets the material at its sub-mesh's index.
    if (obj == null) return null;
    MeshFilter mf = obj.GetComponent<MeshFilter>(); if (mf == null) return null;
    Mesh mesh = mf.sharedMesh; if (mesh == null) return null;
    Mesh[] meshes = SplitSubMeshes(mesh);
    if (meshes == null || meshes.Length == 0) return null;
    List<Mesh> meshList = new List<Mesh>();
    List<Material> matList = new List<Material>();
    Material[] mats = GetObjectMaterials(obj);
    for (int i=0; i<meshes.Length; i++) {
      Mesh[] disjointMeshes = SplitDisjointMeshes(meshes[i]);
      meshList.AddRange(disjointMeshes);
      // Material i is added once per piece so matList stays index-aligned with meshList.
      if (mats != null) for (int j=0; j<disjointMeshes.Length; j++) matList.Add(mats[i]);
    }
    meshes = meshList.ToArray();
    GameObject[] newObjs = new GameObject[meshes.Length];
    for (int i=0; i<meshes.Length; i++) {
      // New objects have no parent and copy obj's local position, rotation and scale, so they
      // match obj only when placed under the same parent. Each gets a filter, renderer and
      // MeshCollider using the piece.
      GameObject newObj = new GameObject();
      newObjs[i] = newObj;
      newObj.name = obj.name + "_sub" + i;
      newObj.transform.localPosition = obj.transform.localPosition;
      newObj.transform.localRotation = obj.transform.localRotation;
      newObj.transform.localScale = obj.transform.localScale;
      newObj.AddComponent<MeshFilter>().mesh = meshes[i];
      MeshRenderer mr = newObj.AddComponent<MeshRenderer>();
      if (mats != null) mr.sharedMaterial = matList[i];
      newObj.AddComponent<MeshCollider>().sharedMesh = meshes[i];
    }
    return newObjs;
  }

  // Split one mesh into an array of meshes based on triangle connectivity. If one mesh, return it in an array.

  public static Mesh[] SplitDisjointMeshes(Mesh mesh) {
    // Returns null below one triangle; one connected triangle set comes back as a single-element
    // array.
    if (mesh == null || mesh.triangles.Length < 3) return null;
    List<List<int>> meshLists = new List<List<int>>();  // List of vertex indices, 3 * triangle count
    List<int> triangleList;

    // The first triangle seeds the first group.
    triangleList = new List<int>();
    triangleList.Add(mesh.triangles[0]);
    triangleList.Add(mesh.triangles[1]);
    triangleList.Add(mesh.triangles[2]);
    meshLists.Add(triangleList);

    // Each later triangle starts a group of its own. For each of its corners, other groups are
    // searched for a vertex at the same position, and the triangle's group is appended to the
    // first group found and removed. Positions are compared rather than indices, so triangles
    // sharing a seam through duplicated vertices still join.
    for (int i=3; i<mesh.triangles.Length; i+=3) {
      triangleList = new List<int>();
      triangleList.Add(mesh.triangles[i]);
      triangleList.Add(mesh.triangles[i+1]);
      triangleList.Add(mesh.triangles[i+2]);
      meshLists.Add(triangleList);
      for (int j=0; j<3; j++) {
        int tri = mesh.triangles[i + j];
        List<int> foundList = null;
        for (int k=0; k<meshLists.Count; k++) {
          if (meshLists[k] == triangleList) continue;
          foreach (int index in meshLists[k]) {  // vertex indices of mesh found so far
            if (mesh.vertices[index] == mesh.vertices[tri]) {   // search over vertex positions for equality, not vertex indices
              foundList = meshLists[k];
              break;
            }
          }
          if (foundList != null) break;
        }
        // After a merge, triangleList points at the group it joined, so its later corners search
        // only other groups.
        if (foundList != null && foundList != triangleList) {
          foundList.AddRange(triangleList);
          meshLists.Remove(triangleList);
          triangleList = foundList;
        }
      }
    }
    // Each group becomes its own mesh with the full vertex data and attributes, and CompressMesh
    // then trims vertices the group does not use.
    Mesh[] meshes = new Mesh[meshLists.Count];
    for (int i=0; i<meshLists.Count; i++) {

      Mesh mesh1 = new Mesh();
      mesh1.name = mesh.name + "_split" + i;
      mesh1.vertices = mesh.vertices;
      mesh1.triangles = meshLists[i].ToArray();
      mesh1.uv = mesh.uv;
      mesh1.uv2 = mesh.uv2;
      mesh1.uv3 = mesh.uv3;
      mesh1.uv4 = mesh.uv4;
      mesh1.colors = mesh.colors;
      mesh1.normals = mesh.normals;
      mesh1.RecalculateBounds();
      meshes[i] = CompressMesh(mesh1);
    }
    return meshes;
  }
    
}
