// Stand-in for the Unity engine (UnityEngine): PNG and JPEG reading and writing for Texture2D, handed on to SkiaSharp.
using System;
using SkiaSharp;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        internal static byte[] EncodePng(int w, int h, Color32[] px) => Encode(w, h, px, SKEncodedImageFormat.Png, 100);
        internal static byte[] EncodeJpeg(int w, int h, Color32[] px, int quality) => Encode(w, h, px, SKEncodedImageFormat.Jpeg, quality);

        // Pixels are bottom row first, as in Unity; image rows are top first.
        static byte[] Encode(int w, int h, Color32[] px, SKEncodedImageFormat format, int quality)
        {
            using var bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[(h - 1 - y) * w + x];
                    bitmap.SetPixel(x, y, new SKColor(c.r, c.g, c.b, c.a));
                }
            using SKData data = bitmap.Encode(format, Math.Clamp(quality, 1, 100));
            return data.ToArray();
        }

        internal static bool Decode(byte[] data, out int w, out int h, out Color32[] px)
        {
            w = h = 0;
            px = null;
            using SKData encoded = SKData.CreateCopy(data);
            using SKCodec codec = SKCodec.Create(encoded);
            if (codec == null) return false;
            using SKBitmap bitmap = SKBitmap.Decode(codec);
            w = bitmap.Width;
            h = bitmap.Height;
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    SKColor c = bitmap.GetPixel(x, y);
                    px[(h - 1 - y) * w + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                }
            return true;
        }
    }
}
