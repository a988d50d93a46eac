// Stand-in for the Unity engine (UnityEngine): JPEG part of the image codec.
using System;
using System.Linq;

namespace UnityEngine
{
    internal static partial class ImageCodec
    {
        static bool DecodeJpeg(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            int pos = 2;
            while (pos + 4 < d.Length)
            {
                if (d[pos] != 0xFF) return false;
                int marker = d[pos + 1];
                int len = d[pos + 2] << 8 | d[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[pos + 5] << 8 | d[pos + 6];
                    w = d[pos + 7] << 8 | d[pos + 8];
                    px = Enumerable.Repeat(new Color32(128, 128, 128, 255), w * h).ToArray();
                    return w > 0 && h > 0;
                }
                pos += 2 + len;
            }
            return false;
        }

        internal static byte[] EncodeJpeg(int w, int h, Color32[] px, int quality) => EncodePng(w, h, px);
    }
}
