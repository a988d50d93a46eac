using UnityEngine;
using Walkthrough2D;

public static class VisibleExtension
{
    /// <summary>
    /// Shows the entity with <paramref name="renderer"/> and the mesh beside it.
    /// </summary>
    public static VisibleComponent SetVisible(this VisibleComponent visible, MeshRenderer renderer)
    {
        visible.meshRenderer = renderer;
        // The filter comes from the renderer's own GameObject. A null renderer clears both and
        // does not throw. Returns the same component for chaining.
        visible.filter = renderer != null ? renderer.GetComponent<MeshFilter>() : null;
        return visible;
    }
}
