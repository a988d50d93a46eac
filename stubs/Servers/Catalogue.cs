// Stand-in for the vendor's catalogue server (configs.vendor.example, AssetsV7): the object catalogue (Resources/ObjectIds.txt)
// as Objects.ids and, made from it, each category's thumbnail bundle and each item's model bundle, with blank art.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace Servers
{
    public sealed class Catalogue
    {
        const string ObjectIds = "configs/AssetsV7/AssetsShared/Objects.ids", Bundles = "configs/AssetsV7/AssetsWindows/";
        readonly string file;

        public Catalogue(string file)
        {
            this.file = file;
        }

        // The answer for a path of the server (no leading '/'), or null where the catalogue has nothing.
        public byte[] Make(string path)
        {
            if (path.Equals(ObjectIds, StringComparison.OrdinalIgnoreCase)) return File.ReadAllBytes(file);
            if (!path.StartsWith(Bundles, StringComparison.OrdinalIgnoreCase)) return null;
            string bundle = path.Substring(Bundles.Length);
            var zip = new MemoryStream();
            bool any = false;
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string line in File.ReadLines(file))
                {
                    Match m = Regex.Match(line, "^\\s*\\d+\\s+\"(([^\"/]+)/([^\"]+))\"");
                    if (!m.Success) continue;
                    string url = m.Groups[1].Value, name = m.Groups[3].Value;
                    if (bundle.Equals(m.Groups[2].Value + ".thumb", StringComparison.OrdinalIgnoreCase))
                    {
                        // A category's thumbnails: a blank image for each of its items, in the catalogue's order.
                        Add(archive, name + ".png", Blank());
                        any = true;
                    }
                    else if (bundle.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        // An item's model: a box mesh of the item's catalogue bounds.
                        Add(archive, "Assets/WebAssets/" + url + ".prefab", Encoding.UTF8.GetBytes("{\"name\": \"" + name + "\", \"components\": [{\"type\": \"UnityEngine.MeshFilter\", "
                            + "\"sharedMesh\": {\"asset\": \"Mesh\"}}, {\"type\": \"UnityEngine.MeshRenderer\"}, {\"type\": \"UnityEngine.BoxCollider\"}]}"));
                        Add(archive, "Mesh.asset", Box(Vector(line, "centre", 0f), Vector(line, "extents", 0.5f)));
                        any = true;
                    }
                }
            }
            return any ? zip.ToArray() : null;
        }

        static void Add(ZipArchive archive, string name, byte[] data)
        {
            using Stream s = archive.CreateEntry(name).Open();
            s.Write(data, 0, data.Length);
        }

        static byte[] Blank()
        {
            using var bitmap = new SKBitmap(64, 64);
            bitmap.Erase(SKColors.White);
            using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }

        // A "key=(x,y,z)" of a catalogue line, each part as given, or the default.
        static float[] Vector(string line, string key, float fallback)
        {
            Match m = Regex.Match(line, key + "=\\(([^)]*)\\)");
            return m.Success ? m.Groups[1].Value.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray() : new[] { fallback, fallback, fallback };
        }

        // The mesh asset of a box from centre - extents to centre + extents: corner k has bit 0, 1, 2 for x, y, z.
        static byte[] Box(float[] centre, float[] extents)
        {
            var corners = Enumerable.Range(0, 8).Select(k => "[" + string.Join(", ", Enumerable.Range(0, 3)
                .Select(a => (centre[a] + ((k >> a & 1) == 1 ? extents[a] : -extents[a])).ToString(CultureInfo.InvariantCulture))) + "]");
            return Encoding.UTF8.GetBytes("{\"type\": \"UnityEngine.Mesh\", \"vertices\": [" + string.Join(", ", corners) + "], \"triangles\": "
                + "[0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5]}");
        }
    }
}
