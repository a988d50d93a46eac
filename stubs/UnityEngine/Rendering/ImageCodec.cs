// Stand-in for the Unity engine (UnityEngine): PNG and JPEG reading and writing for Texture2D (no image library).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static partial class ImageCodec
    {
        static readonly uint[] s_Crc = MakeCrc();
        static uint[] MakeCrc()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        static uint Crc(byte[] type, byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in type) c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            foreach (byte b in data) c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            BE(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            BE(s, Crc(t, data));
        }

        // Pixels are bottom row first, as in Unity; PNG rows are top first.
        internal static byte[] EncodePng(int w, int h, Color32[] px)
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            BE(ihdr, (uint)w); BE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(ms, "IHDR", ihdr.ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[w * 4 + 1];
                for (int y = h - 1; y >= 0; y--)
                {
                    row[0] = 0;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px[y * w + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        internal static bool Decode(byte[] data, out int w, out int h, out Color32[] px)
        {
            w = h = 0;
            px = null;
            try
            {
                if (data.Length > 8 && data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71) return DecodePng(data, out w, out h, out px);
                if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8) return DecodeJpeg(data, out w, out h, out px);
            }
            catch (Exception) { }
            return false;
        }

        static uint RdBE(byte[] d, int o) => (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);

        static bool DecodePng(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            int pos = 8, depth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            byte[] palette = null, trns = null;
            while (pos + 8 <= d.Length)
            {
                int len = (int)RdBE(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int o = pos + 8;
                switch (type)
                {
                    case "IHDR":
                        w = (int)RdBE(d, o); h = (int)RdBE(d, o + 4);
                        depth = d[o + 8]; colorType = d[o + 9]; interlace = d[o + 12];
                        break;
                    case "PLTE": palette = new byte[len]; Array.Copy(d, o, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Array.Copy(d, o, trns, 0, len); break;
                    case "IDAT": idat.Write(d, o, len); break;
                }
                if (type == "IEND") break;
                pos = o + len + 4;
            }
            if (w <= 0 || h <= 0 || interlace != 0 || (depth != 8 && !(colorType == 3 && depth <= 8) && !(colorType == 0 && depth <= 8))) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            int bitsPerPixel = channels * depth;
            int stride = (w * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] r = raw.ToArray();
            var prev = new byte[stride];
            var cur = new byte[stride];
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = r[y * (stride + 1)];
                Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int v = cur[i];
                    switch (filter)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                    }
                    cur[i] = (byte)v;
                }
                int outRow = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    Color32 col;
                    switch (colorType)
                    {
                        case 0:
                        {
                            int g = Sample(cur, x, depth);
                            byte gv = (byte)(g * 255 / ((1 << depth) - 1));
                            col = new Color32(gv, gv, gv, 255);
                            break;
                        }
                        case 3:
                        {
                            int idx = Sample(cur, x, depth);
                            col = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], trns != null && idx < trns.Length ? trns[idx] : (byte)255);
                            break;
                        }
                        case 2: col = new Color32(cur[x * 3], cur[x * 3 + 1], cur[x * 3 + 2], 255); break;
                        case 4: col = new Color32(cur[x * 2], cur[x * 2], cur[x * 2], cur[x * 2 + 1]); break;
                        default: col = new Color32(cur[x * 4], cur[x * 4 + 1], cur[x * 4 + 2], cur[x * 4 + 3]); break;
                    }
                    px[outRow + x] = col;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static int Sample(byte[] row, int x, int depth)
        {
            if (depth == 8) return row[x];
            int bit = x * depth;
            return (row[bit >> 3] >> (8 - depth - (bit & 7))) & ((1 << depth) - 1);
        }
    }
}
