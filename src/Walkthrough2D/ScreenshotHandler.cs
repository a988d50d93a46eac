/*
 * Renders one or more cameras into one off-screen texture and saves it as a PNG or JPG file.
 * Capture renders a single camera at the screen's size through MultipleCapture. MultipleCapture
 * renders the main camera first, then the other cameras in rising depth, so later ones are drawn
 * over earlier ones. It then copies the pixels to a texture, encodes and writes them, and destroys
 * both textures.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// Saves what cameras see to an image file.
    /// </summary>
    public static class ScreenshotHandler
    {
        public enum ImageFormat
        {
            PNG,
            JPG
        }

        const int JPG_QUALITY = 90;

        /// <summary>
        /// Saves what <paramref name="camera"/> sees, at the screen's size, to folder/fileName.
        /// </summary>
        public static void Capture(Camera camera, string folder, string fileName, ImageFormat format = ImageFormat.PNG)
        {
            // An empty overlay list, so only the given camera is rendered.
            MultipleCapture(new List<Camera>(), camera, folder, fileName, format, Screen.width, Screen.height);
        }

        /// <summary>
        /// Saves one image of what <paramref name="mainCamera"/> sees with <paramref name="cameras"/> drawn over it,
        /// in the order of their depth, to folder/fileName.
        /// </summary>
        public static void MultipleCapture(List<Camera> cameras, Camera mainCamera, string folder, string fileName,
            ImageFormat format, int width, int height)
        {
            var renderTexture = new RenderTexture(width, height, 24);

            if (mainCamera != null)
                RenderInto(mainCamera, renderTexture);

            // A copy, so sorting does not reorder the caller's list.
            var overlays = new List<Camera>(cameras);
            overlays.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var camera in overlays)
            {
                // The main camera is skipped because it has already been drawn.
                if (camera != null && camera != mainCamera && camera.enabled)
                    RenderInto(camera, renderTexture);
            }

            var previousActive = RenderTexture.active;
            // ReadPixels reads from the active render texture; the previous one is set back
            // afterwards.
            RenderTexture.active = renderTexture;
            // RGB24 has no alpha channel, so transparent areas are saved opaque.
            var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            RenderTexture.active = previousActive;

            var bytes = format == ImageFormat.JPG ? texture.EncodeToJPG(JPG_QUALITY) : texture.EncodeToPNG();
            var extension = format == ImageFormat.JPG ? ".jpg" : ".png";

            Directory.CreateDirectory(folder);
            // The extension is added here, so fileName should be given without one.
            var path = Path.Combine(folder, fileName + extension);
            File.WriteAllBytes(path, bytes);
            Debug.Log("Screenshot saved to " + path);

            Object.Destroy(texture);
            Object.Destroy(renderTexture);
        }

        static void RenderInto(Camera camera, RenderTexture target)
        {
            // The camera is pointed at the shared texture for this one render, then given back its
            // own target.
            var previousTarget = camera.targetTexture;
            camera.targetTexture = target;
            camera.Render();
            camera.targetTexture = previousTarget;
        }
    }
}
