/*
 * Builds the preview's five overlay images, a north point, three logo slots and a watermark, and
 * stores each in previewStruc.imgReference under a fixed key. Each logo or watermark slot uses the
 * matching user preference image, decoded from base64, when the preferences hold valid data for
 * it; otherwise it uses a bundled resource. Every image starts centered at scale 3 and hidden. The
 * north point is then placed and shown, and UpdateTransform is subscribed to aspect ratio updates
 * so the images follow the preview area.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using Walkthrough2D;
using Walkthrough2D.Preview;
using Walkthrough2D.Sketch;

public class CreateLogosAndWatermark : IGenerateWalkthrough2D
{
    public static string DRARITRA_ICON_PATH = "Images/Draritra-RedReversed-Image";
    public static string DRARITRA_LOGO_PATH = "Images/Draritra-Red-Image";
    public static string NORTH_POINT_PATH = "Images/NorthPoint";
    float NORTH_POINT_SCALE = 5f;

    PreviewStructure previewStruc;
    W2DStructure structure;
    public void Generate(W2DStructure structure)
    {
        this.structure = structure;
        // Generate needs a PreviewStructure; any other W2DStructure leaves previewStruc null, and
        // the first Add then throws.
        this.previewStruc = structure as PreviewStructure;

        var userPrefsLoaded = MainSystem.userPrefs;
        List<LogosAndWatermark> draritraPicture = new List<LogosAndWatermark>();
        LogosAndWatermark[] logos = new LogosAndWatermark[0];
        LogosAndWatermark[] watermark = new LogosAndWatermark[0];

        if (MainSystem.userPrefs.hasData)
        {
            draritraPicture = MainSystem.userPrefs.logos.ToList();
            // Type names match case-insensitively, and their order in the preferences decides
            // which logo fills which slot.
            logos = draritraPicture.Where(x => x.type.Equals("Logo", StringComparison.OrdinalIgnoreCase)).ToArray();
            // Either watermark kind qualifies, but only the first one is used.
            watermark = draritraPicture.Where(x => x.type.Equals("Image-Based Watermark", StringComparison.OrdinalIgnoreCase)
            || x.type.Equals("Text-Based Watermark", StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        #region Setup
        previewStruc.imgReference.Add(ImageReference.NORTH_POINT_STRING, GenerateImage(ImageReference.NORTH_POINT_STRING, NORTH_POINT_PATH, true));

        // Each slot falls back on its own, so a missing second logo does not affect the first or
        // third.
        if (userPrefsLoaded.hasData && logos.Length >= 1 && logos[0] != null && logos[0].IsValidData())
        {
            previewStruc.imgReference.Add(ImageReference.FIRST_LOGO_STRING, GenerateImage(ImageReference.FIRST_LOGO_STRING, logos[0].imageData, true, true));
        }
        else
        {
            previewStruc.imgReference.Add(ImageReference.FIRST_LOGO_STRING, GenerateImage(ImageReference.FIRST_LOGO_STRING, DRARITRA_ICON_PATH, true));
        }

        if (userPrefsLoaded.hasData && logos.Length >= 2 && logos[1] != null && logos[1].IsValidData())
        {
            previewStruc.imgReference.Add(ImageReference.SECOND_LOGO_STRING, GenerateImage(ImageReference.SECOND_LOGO_STRING, logos[1].imageData, true, true));
        }
        else
        {
            previewStruc.imgReference.Add(ImageReference.SECOND_LOGO_STRING, GenerateImage(ImageReference.SECOND_LOGO_STRING, DRARITRA_ICON_PATH, true));
        }

        if (userPrefsLoaded.hasData && logos.Length >= 3 && logos[2] != null && logos[2].IsValidData())
        {
            previewStruc.imgReference.Add(ImageReference.THIRD_LOGO_STRING, GenerateImage(ImageReference.THIRD_LOGO_STRING, logos[2].imageData, true, true));
        }
        else
        {
            previewStruc.imgReference.Add(ImageReference.THIRD_LOGO_STRING, GenerateImage(ImageReference.THIRD_LOGO_STRING, DRARITRA_ICON_PATH, true));
        }

        if (userPrefsLoaded.hasData && watermark.Length >= 1 && watermark[0] != null && watermark[0].IsValidData())
        {
            previewStruc.imgReference.Add(ImageReference.WATERMARK_STRING, GenerateImage(ImageReference.WATERMARK_STRING, watermark[0].imageData, true, true));
        }
        else
        {
            previewStruc.imgReference.Add(ImageReference.WATERMARK_STRING, GenerateImage(ImageReference.WATERMARK_STRING, DRARITRA_LOGO_PATH, true));
        }
        #endregion

        // The watermark is shown with widgets but cannot be moved.
        previewStruc.imgReference[ImageReference.WATERMARK_STRING].isWidgetsShown = true;
        previewStruc.imgReference[ImageReference.WATERMARK_STRING].isMovable = false;
        SetDefaultNorthPointPosition();
        // AspectRatioHandler.Hide clears this subscription, and each Generate call adds another
        // one.
        AspectRatioHandler.OnChangeAspectRatioUpdate += UpdateTransform;
    }



    /// <summary>
    /// Creates the image and centers it at scale 3. When selectable, it adds a touch target with a
    /// highlight, registered with the structure, plus an image selection handler. The image is
    /// placed once and left hidden.
    /// </summary>
    private ImageReference GenerateImage(string name, string path, bool isSelectable = true, bool isFromBase64string = false)
    {
        var toAdd = ImageReference.Create(previewStruc, name, path, isFromBase64string);
        toAdd.SetRatioPosition(new Vector2(0.5f, 0.5f));
        toAdd.SetScale(3f);

        if (isSelectable)
        {
            HighlightGameobject hightlight = new HighlightGameobject(toAdd.gameObject, null);
            TouchNorthPoint tp = new TouchNorthPoint(toAdd.gameObject, previewStruc.camera.unityCamera);
            var select = toAdd.entity.AddSelectable(tp, hightlight);

            toAdd.entity.AddSelectable(new SelectImage(previewStruc, toAdd));
            previewStruc.selectables.Add(select);
        }

        toAdd.UpdateTransform();
        toAdd.SetActive(false);
        return toAdd;
    }

    /// <summary>
    /// Re-projects every image after the preview area changes, skipping any being dragged so the
    /// drag is not overridden.
    /// </summary>
    void UpdateTransform()
    {
        foreach (var item in previewStruc.imgReference.Values)
        {
            if (!item.isMoving)
            {
                item.UpdateTransform();
            }
        }
    }

    /// <summary>
    /// Centers every image, then restores the watermark and north point defaults; those calls must
    /// come after the loop, which would otherwise leave the north point centered.
    /// </summary>
    void ResetTransforms()
    {
        foreach (var item in previewStruc.imgReference.Values)
        {
            item.SetRatioPosition(new Vector2(0.5f, 0.5f));
            item.UpdateTransform();
        }

        // final check
        SetDefaultWatermarkPosition();
        SetDefaultNorthPointPosition();
    }

    void SetDefaultNorthPointPosition()
    {
        var iR = previewStruc.imgReference[ImageReference.NORTH_POINT_STRING];
        iR.SetActive(true);
        // Ratio (0.15, 0.15) puts it near the bottom-left corner, since screen y grows upward.
        iR.SetRatioPosition(new Vector2(0.15f, 0.15f));
        // Scale 5 draws it smaller than images at 3, because scale divides the camera's
        // orthographic size.
        iR.SetScale(NORTH_POINT_SCALE);
        iR.UpdateTransform();
    }

    void SetDefaultWatermarkPosition()
    {
        var iR = previewStruc.imgReference[ImageReference.WATERMARK_STRING];
        iR.SetRatioPosition(new Vector2(0.5f, 0.5f));
        iR.SetScale(3f);
        iR.UpdateTransform();
    }

    
}

/// <summary>
/// Holds a ratio position, scale and angle; both a new instance and Reset give a zero position with
/// angle and scale at -1.
/// </summary>
public class TransformMeta
{
    public Vector2 ratioPosition;
    public float scale;
    public float angle;

    public TransformMeta()
    {
        Reset();
    }

    public void Reset()
    {
        ratioPosition = Vector3.zero;
        angle = -1;
        scale = -1;
    }
}
