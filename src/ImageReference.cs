/*
 * Gives an entity a flat textured quad in the preview scene, loaded from a resource path or a
 * base64 image and held under a holder object that all transforms act on. Position is kept as a
 * 0..1 ratio within AspectRatioHandler's preview rectangle and converted to world space on each
 * UpdateTransform. Scale is a divisor of the camera's orthographic size, so images keep their
 * place and size relative to the preview when it resizes or zooms. TouchNorthPoint lets such an
 * image be hit-tested through its bounds.
 */
using System.Collections.Generic;
using Walkthrough2D;
using Walkthrough2D.Preview;
using UnityEngine;
using Walkthrough2D.Sketch;
using UnityEngine.UI;
using System;

public class ImageReference : BaseComponent
{
    public static string FIRST_LOGO_STRING = "FirstLogo";
    public static string SECOND_LOGO_STRING = "SecondLogo";
    public static string THIRD_LOGO_STRING = "ThirdLogo";
    public static string WATERMARK_STRING = "Watermark";
    public static string NORTH_POINT_STRING = "NorthPoint";
    /// <summary>
    /// World height of the plane that every image is placed on.
    /// </summary>
    public static float HEIGHT_OFFSET = 1f;
    public bool isMovable = true;
    private PreviewStructure previewStructure;
    public GameObject gameObject;

    public bool isWidgetsShown;
    private string imgTexture;

    private Material _sharedMaterial;

    public bool isMoving;

    public float scale { get; private set; }
    public float angle { get; private set; }
    /// <summary>
    /// Only the first call creates a material; later calls return that same material whatever
    /// texture they are given.
    /// </summary>
    public Material GetSharedMaterial(Texture2D tex2D)
    {
        _sharedMaterial = _sharedMaterial ?? W2DUtils.CreateUIUnlitTransparentMaterial(tex2D);
        return _sharedMaterial;
    }

    public Material GetSharedMaterial(string text2DString)
    {
        Texture2D mtex = UnityEngine.Resources.Load<Texture2D>(text2DString);
        _sharedMaterial = _sharedMaterial ?? W2DUtils.CreateUIUnlitTransparentMaterial(mtex);
        return _sharedMaterial;
    }

    public Vector2 ratioPos { get; private set; }
    /// <summary>
    /// Clamps an out-of-range ratio back inside first, so reading this property can change
    /// ratioPos.
    /// </summary>
    public Vector3 currentScreenPos
    {
        get
        {
            if (IsRatioOutOfBounds())
            {
                RecomputeRatio();
            }

            return AspectRatioHandler.RatioToScreenPosition(ratioPos);
        }
    }

    internal void SetPosition(Vector3 pos)
    {
        gameObject.transform.position = pos;
    }

    internal void SetScale(float scale = 5f)
    {
        if (gameObject.transform == null)
        {
            return;
        }


        // Scale divides the orthographic size, so larger values draw smaller: a size of 10 at
        // scale 5 gives a local scale of 2.
        var localScale = previewStructure.camera.orthographicSize / scale;

        gameObject.transform.localScale = Vector3.one * localScale;


        this.scale = scale;
    }

    public void SetScale(float x, float y, float z)
    {
        gameObject.transform.localScale = new Vector3(x, y, z);
    }

    public void SetAngle(float angle)
    {
        this.angle = angle;
    }

    public void SetTransparency(float val)
    {
        // Requires the material made in Create, and changes only its alpha while keeping its
        // colour.
        Color _defaultColor = _sharedMaterial.color;
        _sharedMaterial.color = new Color(_defaultColor.r, _defaultColor.g, _defaultColor.b, val);
    }

    public static ImageReference Create(PreviewStructure structure, string name = "Image", string path = null, bool isFromBase64 = false)
    {
        var imgRef = BaseEntity.Create();
        var imageRef = imgRef.cached.imageReference = imgRef.AddComponent<ImageReference>();
        imageRef.previewStructure = structure;
        var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        var holder = new GameObject(name);
        var renderer = go.GetComponent<MeshRenderer>();
        if (isFromBase64)
        {
            renderer.sharedMaterial = imageRef.GetSharedMaterial(imageRef.GetJPG(path));
        }
        else
        {
            renderer.sharedMaterial = imageRef.GetSharedMaterial(path);
        }
        imgRef.cached.visible = imgRef.AddComponent<Walkthrough2D.VisibleComponent>();
        imgRef.cached.visible.SetVisible(renderer);
        imgRef.core.SetCore(holder);
        holder.transform.SetParent(structure.globalHolder.transform);
        go.transform.SetParent(holder.transform);
        go.name = name;
        go.transform.localScale = Vector3.one;
        // Lays the quad flat, facing up toward a camera above it.
        go.transform.rotation = Quaternion.Euler(90, 0, 0);

        imageRef.gameObject = holder;

        // The collider is removed; touches are matched through TouchBounds instead.
        GameObject.Destroy(go.GetComponent<Collider>());
        return imageRef;
    }


    internal Texture2D GetJPG(string base64string)
    {
        try
        {
            // Drops everything up to the first comma, such as a data URI header; without a comma
            // the whole string is used.
            base64string = base64string.Remove(0, base64string.IndexOf(',') + 1);
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(System.Convert.FromBase64String(base64string));
            tex.Apply();
            return tex;
        }
        catch (Exception e)
        {
            // On any decode failure the error is logged and null is returned.
            Debug.LogError("Error in converting base64 string to an image. Error: " + e);
        }
        return null;

    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    public void SetScreenPosition(Vector3 screenPos)
    {
        // Stores the position as a ratio so it follows the preview area when it resizes.
        ratioPos = AspectRatioHandler.ScreenPositionToRatio(screenPos);
    }

    public void SetRatioPosition(Vector2 ratioPos)
    {
        this.ratioPos = ratioPos;
    }

    public void UpdateTransform()
    {
        var newPos = previewStructure.camera.unityCamera.ScreenToWorldPoint(currentScreenPos);
        // Fixing the height keeps every image on the same plane, whatever the screen-to-world
        // depth.
        newPos.y = HEIGHT_OFFSET;
        SetPosition(newPos);
        // Reapplies the stored scale against the current orthographic size.
        SetScale(scale);

        UpdateAngle();
    }

    private void UpdateAngle()
    {
        if (gameObject.transform == null)
        {
            return;
        }
        // Keeps the current x tilt, sets the yaw from angle and zeroes z.
        gameObject.transform.localEulerAngles = new Vector3(gameObject.transform.localEulerAngles.x, angle, 0);
    }

    /// <summary>
    /// Pulls an out-of-range axis back to 0.1 or 0.9 rather than to the edge; e.g. 1.3 becomes 0.9
    /// and -0.2 becomes 0.1, while values in 0..1 are left as they are.
    /// </summary>
    public void RecomputeRatio()
    {
        if (ratioPos.x > 1)
        {
            ratioPos = new Vector2(0.9f, ratioPos.y);
        }
        if(ratioPos.x < 0)
        {
            ratioPos = new Vector2(0.1f, ratioPos.y);
        }

        if (ratioPos.y > 1)
        {
            ratioPos = new Vector2(ratioPos.x, 0.9f);
        }
        if(ratioPos.y < 0)
        {
            ratioPos = new Vector2(ratioPos.x, 0.1f);
        }
    }

    public bool IsRatioOutOfBounds()
    {
        return ratioPos.x > 1 || ratioPos.x < 0 || ratioPos.y > 1 || ratioPos.y < 0;
    }
}

/// <summary>
/// Touch target with zero distance; it reports a hit when the world position falls inside the
/// target's TouchBounds.
/// </summary>
public class TouchNorthPoint : ITouchable
{
    public float distance => 0f;
    TouchBounds touchBounds;
    Camera camera;

    public TouchNorthPoint(GameObject target, Camera camera)
    {
        this.touchBounds = new TouchBounds(target);
        this.camera = camera;
    }

    public bool IsTouched(Vector3 worldPosition)
    {
        var ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(worldPosition));
        return touchBounds.IsTouched(worldPosition);
    }
}
