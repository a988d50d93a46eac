using UnityEngine;

/// <summary>
/// Generates bounds/screen rect data from given sprite renderer
/// </summary>
public class SpriteRenderBounds : ScreenBoundable
{
    SpriteRenderer renderer;

    public SpriteRenderBounds(SpriteRenderer renderer, Camera cam) : base(cam)
    {
        this.renderer = renderer;
    }

    /// <summary>
    /// Renderer bounds are in world space, so each call reflects the sprite's current transform.
    /// </summary>
    public override Bounds GetBounds()
    {
        return renderer.bounds;
    }
}
