/*
 * Tracks and draws selection highlights in the 3D scene. Three lists hold the highlight state:
 * objects currently highlighted, objects waiting for a highlight and objects waiting for removal.
 * ClearHighlightedObjects and AddHighlightedObject fill these lists, and UpdateHighlightedObjects
 * flushes them, removing before applying. HighlightSimilarObjects uses this to highlight and
 * select objects similar to the selection, while UpdateHighlight refreshes a single object from
 * the camera controller's selection and bounds state. Shader highlight meshes are queued by
 * AddShaderHighlightUpdate and swapped in during LateUpdate, which also trims the highlight pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Highlihgts the last selected objecs and all the objects related or similar to it.
/// </summary>
public class SceneHighlighter : MonoBehaviour {
    CameraController cc { get { return CameraController.self; } }
    ApplyTo mApplyTo { get { return cc.mApplyTo; } }
    GameObject selectedObj { get { return cc.selectedObj; } }
    List<GameObject> selectedObjs { get { return cc.selectedObjs; } }

    public List<GameObject> highlightedObjs { get { return mHighlightedObjs; } }

    public List<GameObject> objsToHighlight { get { return mObjsToHighlight; } }

    public List<GameObject> objsToUnhighlight { get { return mObjsToUnhighlight; } }

    /// <summary>
    /// Objects counted as highlighted now; the next two lists hold pending changes until
    /// UpdateHighlightedObjects flushes them.
    /// </summary>
    List<GameObject> mHighlightedObjs = new List<GameObject>();
    List<GameObject> mObjsToHighlight = new List<GameObject>();
    List<GameObject> mObjsToUnhighlight = new List<GameObject>();

    /// <summary>
    /// This function is being used to update the highlight on objects.
    /// </summary>
    /// <param name="obj">GameObject to update the highlight of</param>
    /// <param name="geometryChanged">If geometry of the object was changed and you need to update the object's highlight</param>
    public void UpdateHighlight(GameObject obj = null, bool geometryChanged = false) {
        // Without an argument this falls back to cc.touchingObj; when that is also null, nothing
        // changes.
        if (obj == null) {
            obj = cc.touchingObj;
            if (obj == null) return;
        }

        if (CameraController.IsWidget(obj)) return;

        // if invalid placement, highlight red
        if (cc.isObjectOutOfBounds) {
            if (geometryChanged) {
                RemoveHighlight(obj);
            }
            Highlight(obj, true, null, Color.red);
            return;
        }

        // Unselected objects, and any object while the resize panel is open, lose their highlight.
        if ((obj != selectedObj && !selectedObjs.Contains(obj)) || SelectionMenuDelegate3D.Instance.IsResizePanelOpen()) {
            RemoveHighlight(obj);
            return;
        }

        // After a geometry change the old highlight is removed first, so the new one is built for
        // the new shape.
        if (geometryChanged) {
            RemoveHighlight(obj);
        }

        ApplyHighlight(obj);
    }

    public void HighlightSimilarObjects(bool updateHandlers = true, SelectElementViewHandler forceViewHandler = null) {
        ClearHighlightedObjects();
        // Outside multi-select mode the previous selection is dropped, so only the similar objects
        // found below end up selected.
        if (!CameraController.self.multiSelectMode) {
            CameraController.self.selectedObjs.Clear();
        }

        if (updateHandlers) {
            UpdateCurrentViewHandler(forceViewHandler);
        }

        HighlightSelectedSimilarObjects(mApplyTo);
        UpdateHighlightedObjects();
    }

    public void UpdateCurrentViewHandler(SelectElementViewHandler forcedViewHandler = null) {
        if (SelectionMenuDelegate3D.Instance != null && selectedObj != null) {
            SelectionMenuDelegate3D.Instance.UpdateCurrentGroupAndViewHandlers(selectedObj, forcedViewHandler);
        }
    }

    void HighlightSelectedSimilarObjects(ApplyTo applyTo) {
        var fsGo = new FindSimilarGameobject();
        // Each object found is queued for highlighting and added to the camera controller's
        // selection.
        foreach (var go in fsGo.Find(applyTo, null)) {
            HighlightRelatedObjects(go);
        }
    }

    public bool IsObjectHighlighted(GameObject obj) {
        if (obj == null) return false;

        // An object counts as highlighted when its geometry object has a descendant tagged
        // "Highlight".
        Transform objChild = Utils.FindDescendantWithTag(CameraController.GetGeometryObject(obj).transform, "Highlight");

        return objChild != null;
    }

    public void Highlight(GameObject obj, bool highlight, Material material = null, Color color = new Color(), bool filled = true) {
        // Does nothing in 2D mode; the default color is transparent black.
        if (CameraController.self.is2DMode) return;

        if (highlight) {
            // first, unhighlight object
            var unhighlightToggle = new GameobjectHighlighter(obj, false, material, color, filled);
            unhighlightToggle.Execute();
        }

        var gbToggle = new GameobjectHighlighter(obj, highlight, material, color, filled);
        gbToggle.Execute();
    }

    public void ClearHighlightedObjects() {
        // Moves each non-null highlighted object into the removal list once and drops pending
        // highlights, so the next flush strips them all.
        for (int i = 0; i < mHighlightedObjs.Count; i ++) {
            GameObject obj = mHighlightedObjs[i];
            if (obj == null) continue;
            if (mObjsToUnhighlight.Contains(obj)) continue;
            mObjsToUnhighlight.Add(obj);
        }
        mObjsToHighlight.Clear();
        mHighlightedObjs.Clear();
    }

    public void AddHighlightedObject(GameObject obj) {
        // An object still waiting for removal keeps its current highlight: the removal is
        // cancelled and no new highlight is queued. For example, after ClearHighlightedObjects
        // moves A to the removal list, AddHighlightedObject(A) takes it out again, so A is neither
        // unhighlighted nor highlighted again.
        bool unhighlight = mObjsToUnhighlight.Contains(obj);
        if (unhighlight) {
            mObjsToUnhighlight.Remove(obj);
        }

        if (!mHighlightedObjs.Contains(obj)) {
            if (!unhighlight) {
                mObjsToHighlight.Add(obj);
            }
            mHighlightedObjs.Add(obj);
        }
    }

    public void UpdateHighlightedObjects() {
        // Removals are flushed before additions; both pending lists are empty afterwards.
        RemoveHighlightedObjects();
        ApplyHighlightedObjects();
    }

    public void RemoveHighlightedObjects() {
        for (int i = 0; i < mObjsToUnhighlight.Count; i ++) {
            RemoveHighlight(mObjsToUnhighlight[i]);
        }
        mObjsToUnhighlight.Clear();
    }

    public void ApplyHighlightedObjects() {
        for (int i = 0; i < mObjsToHighlight.Count; i ++) {
            ApplyHighlight(mObjsToHighlight[i]);
        }
        mObjsToHighlight.Clear();
    }

    void HighlightRelatedObjects(GameObject obj) {
        AddHighlightedObject(obj);
        cc.AddSelectedObjects(obj);
    }

    public void RemoveHighlight(GameObject obj) {
        Highlight(obj, false);
    }

    void ApplyHighlight(GameObject obj) {
        Highlight(obj, true);
    }

    public void LogHighlightObjects() {
        Utils.Log("There are " + selectedObjs.Count + " selected objects");
        foreach (GameObject obj in selectedObjs) {
            Utils.Log(" " + Utils.GetObjectPath(obj));
        }

        Utils.Log("There are " + highlightedObjs.Count + " highlighted objects");
        foreach (GameObject obj in highlightedObjs) {
            Utils.Log(" " + Utils.GetObjectPath(obj));
        }

        Utils.Log("There are " + objsToHighlight.Count + " objects to highlight");
        foreach(GameObject obj in objsToHighlight) {
            Utils.Log(" " + Utils.GetObjectPath(obj));
        }

        Utils.Log("There are " + objsToUnhighlight.Count + " objects to unhighlight");
        foreach (GameObject obj in objsToUnhighlight) {
            Utils.Log(" " + Utils.GetObjectPath(obj));
        }
    }

    public void ApplyMaterialOnHighlightedObjs(Material material, ApplyData data) {
        foreach(GameObject obj in highlightedObjs) {
            cc.ApplyMaterial(obj, material, data);
        }
    }


    public GameObjectSimPool shaderHighlightPool { get; private set; }
    private void Awake() {
        // The pool gets three callbacks: one instantiates the camera controller's highlight
        // prefab, one destroys the meshes in an object's hierarchy, and one resets an object to
        // the origin with no rotation.
        shaderHighlightPool = new GameObjectSimPool(
           () => {
               return GameObject.Instantiate(CameraController.self.prefabHighlight);
           },
           (GameObject go) => {
               Utils.DestroyHierarchyObjectMeshes(go);
           },
           (GameObject go) => {
               go.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
           },
           "HighlightPool"
           );
    }

    /// <summary>
    /// A pending swap of a newly built highlight mesh onto a target; assigning _target hides the
    /// target's renderer until Update runs.
    /// </summary>
    class ShaderHighlightUpdate {
        public Mesh mesh;
        private MeshRenderer renderer;
        private GameObject target;
        public Material[] materials;

        private void SetTargetVisibility(bool isVisible) {
            renderer.enabled = isVisible;
        }

        public GameObject _target {
            set {
                target = value;
                renderer = target.GetComponent<MeshRenderer>();
                SetTargetVisibility(false);
            }
        }

        public void Update() {
            // When the mesh or target is gone, or the target is inactive, the new mesh, the
            // target's meshes and the supplied materials are destroyed, and the renderer stays
            // hidden.
            if (mesh == null || target == null) {
                if (mesh != null) Utils.DestroyMesh(mesh);
                if (target != null) Utils.DestroyMeshes(target);
                DestroyAllMaterials();
                return;
            } else if (!target.activeInHierarchy || !target.activeSelf) {
                if (mesh != null) Utils.DestroyMesh(mesh);
                if (target != null) Utils.DestroyMeshes(target);
                DestroyAllMaterials();
                return;
            }

            // The target's previous mesh is destroyed before the new one is assigned, and then the
            // renderer is shown again.
            Utils.DestroyMesh(Utils.GetObjectMesh(target));
            mesh.name = target.name;
            Utils.SetObjectMesh(target, mesh);
            SetTargetVisibility(true);
        }

        void DestroyAllMaterials() {
            if (materials == null) return;
            int count = materials.Length;
            for (int i = 0; i < count; i ++) {
                Destroy(materials[i]);
            }
        }
    }

    /// <summary>
    /// Inactive pool objects above this count are destroyed, at most one per LateUpdate.
    /// </summary>
    const int MAX_POOL_COUNT = 10;

    Queue<ShaderHighlightUpdate> outlineUpdate = new Queue<ShaderHighlightUpdate>();
    /// <summary>
    /// The swap waits until LateUpdate, but the target's renderer is hidden at once by the _target
    /// assignment.
    /// </summary>
    public void AddShaderHighlightUpdate(GameObject target, Mesh mesh, params Material[] materials) {
        ShaderHighlightUpdate shd = new ShaderHighlightUpdate();
        shd.mesh = mesh;
        shd._target = target;
        shd.materials = materials;
        outlineUpdate.Enqueue(shd);
    }

    private void LateUpdate() {
        // Drains the whole queue, so every update queued during a frame is applied in that frame's
        // LateUpdate.
        while (outlineUpdate.Count > 0) {
            outlineUpdate.Dequeue().Update();
        }

        // Takes one object from the pool with Create, then destroys its meshes and the object
        // itself.
        if (shaderHighlightPool.InactiveCount > MAX_POOL_COUNT) {
            GameObject shDummy = shaderHighlightPool.Create();
            Utils.DestroyMeshes(shDummy, false, false);
            Destroy(shDummy);
        }
    }
}
