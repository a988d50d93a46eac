// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, RenderTexture, Sprite (hold their pixels and fields).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { Default = 7 }
    public enum SpriteMeshType { Tight = 1 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;

        internal Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored here: no mip levels are kept and no colour space is
        /// recorded. In Unity, mipChain allocates the mip levels and linear marks the data as
        /// linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            format = textureFormat;
            m_Name = "";
            m_Pixels = Enumerable.Repeat(new Color32(205, 205, 205, 205), m_Width * m_Height).ToArray();
        }

        public TextureFormat format { get; private set; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() => m_Pixels.Select(c => (Color)c).ToArray();
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        /// <summary>
        /// miplevel is ignored here, so every call writes the single base level, while Unity writes
        /// the named mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null || colors.Length != m_Pixels.Length) { Debug.LogError("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array."); return; }
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (colors == null || colors.Length != m_Pixels.Length) { Debug.LogError("Texture2D.SetPixels32: wrong size of array"); return; }
            m_Pixels = (Color32[])colors.Clone();
        }
        /// <summary>
        /// Apply does nothing here because the pixels live only in m_Pixels. Unity copies the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Nothing is rendered: reading the screen gives the cleared screen colour.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);
        /// <summary>
        /// Only source's width and height are used here: its x and y and recalculateMipMaps are
        /// ignored. Unity reads the pixels at source's position from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(m_Width, m_Height, m_Pixels);
        public byte[] EncodeToJPG(int quality) => ImageCodec.EncodeJpeg(m_Width, m_Height, m_Pixels, quality);

        // Reads PNG or JPEG data and takes its size and pixels (a JPEG's pixels only for baseline files).
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored here, so GetPixels keeps working after a load. In Unity, true
        /// marks the texture non-readable.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageCodec.Decode(data, out int w, out int h, out Color32[] px))
            {
                m_Width = m_Height = 8;
                m_Pixels = Enumerable.Repeat(new Color32(255, 0, 255, 255), 64).ToArray();
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Pixels = px;
            format = TextureFormat.RGBA32;
            return true;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            m_Name = "";
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public void Release() { }   // frees the GPU copy, which the stand-in doesn't have
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;

        internal Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        /// <summary>
        /// extrude and meshType are ignored here: no sprite mesh is built. Unity uses them to build
        /// the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: the texture is null"); return null; }
            if (rect.xMax > texture.width + 0.01f || rect.yMax > texture.height + 0.01f || rect.x < 0 || rect.y < 0)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Border = border,
                m_Name = texture.name
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Bounds bounds => new Bounds(
            new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f));

        // A blank sprite for an image asset that isn't shipped.
        internal static Sprite Blank(string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            Sprite s = Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.m_Name = name;
            return s;
        }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public override string ToString() => text;
    }
}
