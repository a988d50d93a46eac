/*
 * Adds or removes highlight overlays on a GameObject and its mesh-bearing descendants. Execute
 * first strips all existing overlays under the target, then, when highlighting, collects the
 * MeshFilters to cover and gives each one a tagged child with its own mesh copy and material.
 * Overlays come from and go back to SceneHighlighter's pool when one exists; otherwise they are
 * created and destroyed directly. Descendants that carry a BaseObject are skipped in both passes,
 * so nested objects keep their own highlight state.
 */
using System.Collections.Generic;
using UnityEngine;

// Highlights (or removes the highlight of) an object in the 3D view: each of its meshes gets a
// "Highlight"-tagged overlay child, showing a copy of the mesh in the highlight colour.
public class ShaderHighlight
{
    /// <summary>
    /// Tag, object name and material name of every overlay; removal and collection recognise
    /// overlays by this tag alone.
    /// </summary>
    public const string HIGHLIGHT_TAG = "Highlight";

    readonly GameObject target;
    readonly bool highlight;
    readonly Color color;
    /// <summary>
    /// Filled overlays get an outline width of 0; unfilled ones use the camera's highlightOutline.
    /// </summary>
    readonly bool filled;

    // Set by GameobjectHighlighter: a material to show instead of the colour, and whether the meshes of
    // the target's children (its parts) are highlighted too
    internal Material material;
    internal bool includeChildren;

    public ShaderHighlight(GameObject target, bool highlight, Color color, bool filled = false)
    {
        this.target = target;
        this.highlight = highlight;
        this.color = color;
        this.filled = filled;
    }

    public void Execute()
    {
        if (target == null)
            return;

        // Removing first means that two Execute calls with highlight set still leave one overlay
        // per mesh, not two.
        RemoveHighlights(target.transform);
        if (!highlight)
            return;

        List<MeshFilter> filters = new List<MeshFilter>();
        // isTarget is true only for the target itself, so the target is collected even though it
        // may carry a BaseObject.
        CollectMeshFilters(target.transform, filters, true);
        for (int i = 0; i < filters.Count; i++)
            AddHighlight(filters[i]);
    }

    void CollectMeshFilters(Transform tr, List<MeshFilter> filters, bool isTarget)
    {
        // Overlays are skipped so that they never get an overlay of their own.
        if (tr.CompareTag(HIGHLIGHT_TAG))
            return;
        // Another selectable object (e.g. a picture hanging on a wall side) keeps its own highlight
        if (!isTarget && tr.GetComponent<BaseObject>() != null)
            return;
        // Returning here also skips every child below, so a hidden branch gets no overlays.
        if (!tr.gameObject.activeInHierarchy)
            return;

        MeshFilter mf = tr.GetComponent<MeshFilter>();
        // A mesh is covered only when it has both a mesh and a renderer; an empty MeshFilter adds
        // nothing.
        if (mf != null && mf.sharedMesh != null && tr.GetComponent<MeshRenderer>() != null)
            filters.Add(mf);

        // Without includeChildren, only the target's own mesh is covered.
        if (!includeChildren)
            return;
        for (int i = 0; i < tr.childCount; i++)
            CollectMeshFilters(tr.GetChild(i), filters, false);
    }

    void AddHighlight(MeshFilter source)
    {
        GameObject obj = CreateHighlightObject();
        obj.name = HIGHLIGHT_TAG;
        obj.tag = HIGHLIGHT_TAG;
        obj.layer = source.gameObject.layer;
        // Parenting with the local values kept and then resetting them puts the overlay exactly on
        // the source mesh, even under a scaled parent.
        obj.transform.SetParent(source.transform, false);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one;

        MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
        // A pooled overlay may already carry a prefab material, which is used as the base; a newly
        // built object has none.
        Material mat = CreateMaterial(renderer != null ? renderer.sharedMaterial : null);
        if (renderer != null)
            renderer.sharedMaterial = mat;

        // A copy, so the overlay has its own mesh instance apart from the source object.
        Mesh mesh = Object.Instantiate(source.sharedMesh);
        SceneHighlighter highlighter = GetHighlighter();
        if (highlighter != null)
        {
            // With a highlighter present, setting the mesh and material is handed to it; without
            // one, the mesh is set here at once.
            highlighter.AddShaderHighlightUpdate(obj, mesh, mat);
        }
        else
        {
            Utils.SetObjectMesh(obj, mesh, null, 0, false);
        }
    }

    Material CreateMaterial(Material prefabMaterial)
    {
        // A material set by GameobjectHighlighter is copied as it is, without the colour or
        // outline.
        if (material != null)
            return new Material(material);

        Material mat = prefabMaterial != null ? new Material(prefabMaterial) : new Material(Shader.Find("Standard"));
        mat.name = HIGHLIGHT_TAG;
        mat.color = color;
        // Unfilled highlights show an outline of the object only
        CameraController cc = CameraController.self;
        mat.SetFloat("_Outline", filled || cc == null ? 0f : cc.highlightOutline);
        return mat;
    }

    static GameObject CreateHighlightObject()
    {
        SceneHighlighter highlighter = GetHighlighter();
        // The pool is used only when the camera also has a highlight prefab; CameraController.self
        // is not null here because GetHighlighter returned a highlighter.
        if (highlighter != null && highlighter.shaderHighlightPool != null && CameraController.self.prefabHighlight != null)
            return highlighter.shaderHighlightPool.Create();

        GameObject obj = new GameObject(HIGHLIGHT_TAG);
        obj.AddComponent<MeshFilter>();
        obj.AddComponent<MeshRenderer>();
        return obj;
    }

    static SceneHighlighter GetHighlighter()
    {
        return CameraController.self != null ? CameraController.sceneHighlighter : null;
    }

    static void RemoveHighlights(Transform tr)
    {
        for (int i = tr.childCount - 1; i >= 0; i--)
        {
            Transform child = tr.GetChild(i);
            if (child.CompareTag(HIGHLIGHT_TAG))
                RemoveHighlightObject(child.gameObject);
            else if (child.GetComponent<BaseObject>() == null)
                RemoveHighlights(child);
        }
    }

    static void RemoveHighlightObject(GameObject obj)
    {
        MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
        if (renderer != null && renderer.sharedMaterial != null)
        {
            // Each overlay was given its own material by CreateMaterial, so that material is
            // destroyed and the reference cleared before the object goes back to the pool.
            Object.Destroy(renderer.sharedMaterial);
            renderer.sharedMaterial = null;
        }

        SceneHighlighter highlighter = GetHighlighter();
        if (highlighter != null && highlighter.shaderHighlightPool != null)
        {
            highlighter.shaderHighlightPool.Destroy(obj);
        }
        else
        {
            Utils.DestroyObjectMesh(obj);
            Object.Destroy(obj);
        }
    }
}
