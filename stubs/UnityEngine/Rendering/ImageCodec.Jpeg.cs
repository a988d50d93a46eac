// Stand-in for the Unity engine (UnityEngine): baseline JPEG writing and reading for Texture2D
// (progressive files give their size and a grey picture).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    internal static partial class ImageCodec
    {
        static readonly int[] s_ZigZag = MakeZigZag();
        static int[] MakeZigZag()
        {
            var z = new int[64];
            int i = 0;
            for (int s = 0; s < 15; s++)
                for (int k = 0; k <= s; k++)
                {
                    int r = s % 2 == 0 ? s - k : k, c = s - r;
                    if (r < 8 && c < 8) z[i++] = r * 8 + c;
                }
            return z;
        }

        static readonly int[] s_LumQ = {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56,
            14, 17, 22, 29, 51, 87, 80, 62, 18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
        static readonly int[] s_ChrQ = MakeChromaQ();
        static int[] MakeChromaQ()
        {
            var q = Enumerable.Repeat(99, 64).ToArray();
            int[][] rows = { new[] { 17, 18, 24, 47 }, new[] { 18, 21, 26, 66 }, new[] { 24, 26, 56 }, new[] { 47, 66 } };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) q[r * 8 + c] = rows[r][c];
            return q;
        }

        static byte[] Range(int from, int to) => Enumerable.Range(from, to - from + 1).Select(x => (byte)x).ToArray();
        static readonly byte[] s_DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        static readonly byte[] s_DcChrBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        static readonly byte[] s_DcVals = Range(0, 11);
        static readonly byte[] s_AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        static readonly byte[] s_AcLumVals = new byte[] {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71,
            0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72,
            0x82, 0x09, 0x0a }
            .Concat(Range(0x16, 0x1a)).Concat(Range(0x25, 0x2a)).Concat(Range(0x34, 0x3a)).Concat(Range(0x43, 0x4a))
            .Concat(Range(0x53, 0x5a)).Concat(Range(0x63, 0x6a)).Concat(Range(0x73, 0x7a)).Concat(Range(0x83, 0x8a))
            .Concat(Range(0x92, 0x9a)).Concat(Range(0xa2, 0xaa)).Concat(Range(0xb2, 0xba)).Concat(Range(0xc2, 0xca))
            .Concat(Range(0xd2, 0xda)).Concat(Range(0xe1, 0xea)).Concat(Range(0xf1, 0xfa)).ToArray();
        static readonly byte[] s_AcChrBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        static readonly byte[] s_AcChrVals = new byte[] {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22,
            0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1,
            0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26, 0x27, 0x28, 0x29, 0x2a }
            .Concat(Range(0x35, 0x3a)).Concat(Range(0x43, 0x4a)).Concat(Range(0x53, 0x5a)).Concat(Range(0x63, 0x6a))
            .Concat(Range(0x73, 0x7a)).Concat(Range(0x82, 0x8a)).Concat(Range(0x92, 0x9a)).Concat(Range(0xa2, 0xaa))
            .Concat(Range(0xb2, 0xba)).Concat(Range(0xc2, 0xca)).Concat(Range(0xd2, 0xda)).Concat(Range(0xe2, 0xea))
            .Concat(Range(0xf2, 0xfa)).ToArray();

        // Canonical Huffman codes: symbol -> (code, length).
        static (int code, int len)[] Codes(byte[] bits, byte[] vals)
        {
            var table = new (int, int)[256];
            int code = 0, k = 0;
            for (int len = 1; len <= 16; len++)
            {
                for (int i = 0; i < bits[len - 1]; i++) table[vals[k++]] = (code++, len);
                code <<= 1;
            }
            return table;
        }

        static readonly float[,] s_Cos = MakeCos();
        static float[,] MakeCos()
        {
            var c = new float[8, 8];
            for (int x = 0; x < 8; x++)
                for (int u = 0; u < 8; u++) c[x, u] = (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
            return c;
        }
        static float Cf(int u) => u == 0 ? 0.70710678f : 1f;

        sealed class BitWriter
        {
            readonly Stream m_S;
            int m_Acc, m_N;
            public BitWriter(Stream s) { m_S = s; }
            public void Write(int bits, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    m_Acc = (m_Acc << 1) | ((bits >> i) & 1);
                    if (++m_N == 8) Flush8();
                }
            }
            void Flush8()
            {
                m_S.WriteByte((byte)m_Acc);
                if (m_Acc == 0xFF) m_S.WriteByte(0);
                m_Acc = 0; m_N = 0;
            }
            public void Pad() { while (m_N != 0) Write(1, 1); }
        }

        static int Category(int v) { v = Math.Abs(v); int n = 0; while (v > 0) { n++; v >>= 1; } return n; }
        static int Magnitude(int v, int cat) => v >= 0 ? v : v + (1 << cat) - 1;

        internal static byte[] EncodeJpeg(int w, int h, Color32[] px, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[][] q = { s_LumQ.Select(v => Math.Max(1, Math.Min(255, (v * scale + 50) / 100))).ToArray(), s_ChrQ.Select(v => Math.Max(1, Math.Min(255, (v * scale + 50) / 100))).ToArray() };
            var ms = new MemoryStream();
            void B(params int[] b) { foreach (int x in b) ms.WriteByte((byte)x); }
            B(0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 'J', 'F', 'I', 'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0);
            for (int t = 0; t < 2; t++)
            {
                B(0xFF, 0xDB, 0, 67, t);
                for (int i = 0; i < 64; i++) B(q[t][s_ZigZag[i]]);
            }
            B(0xFF, 0xC0, 0, 17, 8, h >> 8, h & 0xFF, w >> 8, w & 0xFF, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1);
            void Dht(int cls, byte[] bits, byte[] vals)
            {
                int len = 3 + 16 + vals.Length;
                B(0xFF, 0xC4, len >> 8, len & 0xFF, cls);
                foreach (byte b in bits) B(b);
                foreach (byte v in vals) B(v);
            }
            Dht(0x00, s_DcLumBits, s_DcVals); Dht(0x10, s_AcLumBits, s_AcLumVals);
            Dht(0x01, s_DcChrBits, s_DcVals); Dht(0x11, s_AcChrBits, s_AcChrVals);
            B(0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0);
            var dc = new[] { Codes(s_DcLumBits, s_DcVals), Codes(s_DcChrBits, s_DcVals) };
            var ac = new[] { Codes(s_AcLumBits, s_AcLumVals), Codes(s_AcChrBits, s_AcChrVals) };
            var bw = new BitWriter(ms);
            var prev = new int[3];
            var block = new float[64];
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                    for (int comp = 0; comp < 3; comp++)
                    {
                        for (int y = 0; y < 8; y++)
                            for (int x = 0; x < 8; x++)
                            {
                                int sx = Math.Min(w - 1, bx + x), sy = Math.Min(h - 1, by + y);
                                Color32 c = px[(h - 1 - sy) * w + sx];
                                float v = comp == 0 ? 0.299f * c.r + 0.587f * c.g + 0.114f * c.b
                                    : comp == 1 ? -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b + 128f
                                    : 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b + 128f;
                                block[y * 8 + x] = v - 128f;
                            }
                        int t = comp == 0 ? 0 : 1;
                        var coef = new int[64];
                        for (int u = 0; u < 8; u++)
                            for (int vv = 0; vv < 8; vv++)
                            {
                                float s = 0f;
                                for (int y = 0; y < 8; y++)
                                    for (int x = 0; x < 8; x++) s += block[y * 8 + x] * s_Cos[x, vv] * s_Cos[y, u];
                                s *= 0.25f * Cf(u) * Cf(vv);
                                coef[u * 8 + vv] = (int)Math.Round(s / q[t][u * 8 + vv]);
                            }
                        int diff = coef[0] - prev[comp];
                        prev[comp] = coef[0];
                        int cat = Category(diff);
                        bw.Write(dc[t][cat].code, dc[t][cat].len);
                        if (cat > 0) bw.Write(Magnitude(diff, cat), cat);
                        int run = 0;
                        for (int i = 1; i < 64; i++)
                        {
                            int v = coef[s_ZigZag[i]];
                            if (v == 0) { run++; continue; }
                            while (run > 15) { bw.Write(ac[t][0xF0].code, ac[t][0xF0].len); run -= 16; }
                            int ct = Category(v);
                            int sym = (run << 4) | ct;
                            bw.Write(ac[t][sym].code, ac[t][sym].len);
                            bw.Write(Magnitude(v, ct), ct);
                            run = 0;
                        }
                        if (run > 0) bw.Write(ac[t][0].code, ac[t][0].len);
                    }
            bw.Pad();
            B(0xFF, 0xD9);
            return ms.ToArray();
        }

        // ---- reading ----
        sealed class Huff
        {
            public readonly Dictionary<(int, int), byte> map = new Dictionary<(int, int), byte>();
            public Huff(byte[] bits, byte[] vals)
            {
                int code = 0, k = 0;
                for (int len = 1; len <= 16; len++)
                {
                    for (int i = 0; i < bits[len - 1]; i++) map[(len, code++)] = vals[k++];
                    code <<= 1;
                }
            }
        }

        sealed class BitReader
        {
            readonly byte[] m_D;
            int m_Pos, m_Acc, m_N;
            public BitReader(byte[] d, int pos) { m_D = d; m_Pos = pos; }
            public int Bit()
            {
                if (m_N == 0)
                {
                    if (m_Pos >= m_D.Length) return 0;
                    int b = m_D[m_Pos++];
                    if (b == 0xFF)
                    {
                        int n = m_Pos < m_D.Length ? m_D[m_Pos] : 0;
                        if (n == 0) m_Pos++;
                        else { m_Pos--; b = 0; }
                    }
                    m_Acc = b; m_N = 8;
                }
                m_N--;
                return (m_Acc >> m_N) & 1;
            }
            public int Bits(int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 1) | Bit(); return v; }
            public int Decode(Huff h)
            {
                int code = 0;
                for (int len = 1; len <= 16; len++)
                {
                    code = (code << 1) | Bit();
                    if (h.map.TryGetValue((len, code), out byte v)) return v;
                }
                throw new InvalidDataException("bad huffman code");
            }
            // Skips to the restart marker.
            public void Restart()
            {
                m_N = 0;
                while (m_Pos + 1 < m_D.Length && !(m_D[m_Pos] == 0xFF && m_D[m_Pos + 1] >= 0xD0 && m_D[m_Pos + 1] <= 0xD7)) m_Pos++;
                m_Pos += 2;
            }
        }

        static int Extend(int v, int n) => n == 0 ? 0 : v < (1 << (n - 1)) ? v - (1 << n) + 1 : v;

        static bool DecodeJpeg(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            var qt = new int[4][];
            var dcT = new Huff[4];
            var acT = new Huff[4];
            int restart = 0, ncomp = 0;
            int[] cid = null, ch = null, cv = null, cq = null;
            bool progressive = false;
            int pos = 2;
            while (pos + 4 <= d.Length)
            {
                if (d[pos] != 0xFF) { pos++; continue; }
                int marker = d[pos + 1];
                if (marker == 0xFF) { pos++; continue; }
                if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
                if (marker == 0xD9) break;
                int len = d[pos + 2] << 8 | d[pos + 3];
                int o = pos + 4;
                switch (marker)
                {
                    case 0xDB:
                        for (int p = o; p < pos + 2 + len;)
                        {
                            int pq = d[p] >> 4, tq = d[p] & 15;
                            p++;
                            var t = new int[64];
                            for (int i = 0; i < 64; i++) { t[s_ZigZag[i]] = pq == 0 ? d[p] : d[p] << 8 | d[p + 1]; p += pq == 0 ? 1 : 2; }
                            qt[tq] = t;
                        }
                        break;
                    case 0xC4:
                        for (int p = o; p < pos + 2 + len;)
                        {
                            int tc = d[p] >> 4, th = d[p] & 15;
                            var bits = new byte[16];
                            Array.Copy(d, p + 1, bits, 0, 16);
                            int n = bits.Sum(b => b);
                            var vals = new byte[n];
                            Array.Copy(d, p + 17, vals, 0, n);
                            (tc == 0 ? dcT : acT)[th] = new Huff(bits, vals);
                            p += 17 + n;
                        }
                        break;
                    case 0xDD: restart = d[o] << 8 | d[o + 1]; break;
                    case 0xC0: case 0xC1: case 0xC2:
                        progressive = marker == 0xC2;
                        h = d[o + 1] << 8 | d[o + 2];
                        w = d[o + 3] << 8 | d[o + 4];
                        ncomp = d[o + 5];
                        cid = new int[ncomp]; ch = new int[ncomp]; cv = new int[ncomp]; cq = new int[ncomp];
                        for (int i = 0; i < ncomp; i++)
                        {
                            cid[i] = d[o + 6 + i * 3];
                            ch[i] = d[o + 7 + i * 3] >> 4;
                            cv[i] = d[o + 7 + i * 3] & 15;
                            cq[i] = d[o + 8 + i * 3];
                        }
                        if (progressive)
                        {
                            px = Enumerable.Repeat(new Color32(128, 128, 128, 255), w * h).ToArray();
                            return w > 0 && h > 0;
                        }
                        break;
                    case 0xC3: case 0xC5: case 0xC6: case 0xC7: case 0xC9: case 0xCA: case 0xCB: case 0xCD: case 0xCE: case 0xCF:
                        return false;
                    case 0xDA:
                    {
                        if (cid == null) return false;
                        int ns = d[o];
                        var sdc = new int[ncomp];
                        var sac = new int[ncomp];
                        for (int i = 0; i < ns; i++)
                        {
                            int k = Array.IndexOf(cid, (int)d[o + 1 + i * 2]);
                            sdc[k] = d[o + 2 + i * 2] >> 4;
                            sac[k] = d[o + 2 + i * 2] & 15;
                        }
                        int hmax = ch.Max(), vmax = cv.Max();
                        int mcuW = 8 * hmax, mcuH = 8 * vmax;
                        int mcusX = (w + mcuW - 1) / mcuW, mcusY = (h + mcuH - 1) / mcuH;
                        var planes = new float[ncomp][];
                        var pw = new int[ncomp];
                        for (int c = 0; c < ncomp; c++) { pw[c] = mcusX * ch[c] * 8; planes[c] = new float[pw[c] * mcusY * cv[c] * 8]; }
                        var br = new BitReader(d, pos + 2 + len);
                        var pred = new int[ncomp];
                        var coef = new int[64];
                        int mcu = 0;
                        for (int my = 0; my < mcusY; my++)
                            for (int mx = 0; mx < mcusX; mx++)
                            {
                                if (restart > 0 && mcu > 0 && mcu % restart == 0) { br.Restart(); Array.Clear(pred, 0, ncomp); }
                                mcu++;
                                for (int c = 0; c < ncomp; c++)
                                    for (int by = 0; by < cv[c]; by++)
                                        for (int bx = 0; bx < ch[c]; bx++)
                                        {
                                            Array.Clear(coef, 0, 64);
                                            int t = br.Decode(dcT[sdc[c]]);
                                            pred[c] += Extend(br.Bits(t), t);
                                            coef[0] = pred[c] * qt[cq[c]][0];
                                            for (int k = 1; k < 64;)
                                            {
                                                int rs = br.Decode(acT[sac[c]]);
                                                int r = rs >> 4, s = rs & 15;
                                                if (s == 0) { if (r == 15) { k += 16; continue; } break; }
                                                k += r;
                                                if (k > 63) break;
                                                coef[s_ZigZag[k]] = Extend(br.Bits(s), s) * qt[cq[c]][s_ZigZag[k]];
                                                k++;
                                            }
                                            int ox = (mx * ch[c] + bx) * 8, oy = (my * cv[c] + by) * 8;
                                            for (int y = 0; y < 8; y++)
                                                for (int x = 0; x < 8; x++)
                                                {
                                                    float sum = 0f;
                                                    for (int u = 0; u < 8; u++)
                                                        for (int v = 0; v < 8; v++)
                                                        {
                                                            int cf = coef[u * 8 + v];
                                                            if (cf != 0) sum += Cf(u) * Cf(v) * cf * s_Cos[x, v] * s_Cos[y, u];
                                                        }
                                                    planes[c][(oy + y) * pw[c] + ox + x] = sum * 0.25f + 128f;
                                                }
                                        }
                            }
                        px = new Color32[w * h];
                        for (int y = 0; y < h; y++)
                            for (int x = 0; x < w; x++)
                            {
                                float Y = Sample(planes, pw, ch, cv, hmax, vmax, 0, x, y);
                                byte r, g, b;
                                if (ncomp >= 3)
                                {
                                    float cb = Sample(planes, pw, ch, cv, hmax, vmax, 1, x, y) - 128f, cr = Sample(planes, pw, ch, cv, hmax, vmax, 2, x, y) - 128f;
                                    r = Clamp(Y + 1.402f * cr); g = Clamp(Y - 0.344136f * cb - 0.714136f * cr); b = Clamp(Y + 1.772f * cb);
                                }
                                else r = g = b = Clamp(Y);
                                px[(h - 1 - y) * w + x] = new Color32(r, g, b, 255);
                            }
                        return true;
                    }
                }
                pos += 2 + len;
            }
            return false;
        }

        static float Sample(float[][] planes, int[] pw, int[] ch, int[] cv, int hmax, int vmax, int c, int x, int y) =>
            planes[c][(y * cv[c] / vmax) * pw[c] + x * ch[c] / hmax];

        static byte Clamp(float v) => (byte)Math.Max(0, Math.Min(255, (int)Math.Round(v)));
    }
}
