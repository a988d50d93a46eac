// Stand-in for the vendor's portal (portal.example/API, portal-test.example/TestSketcherAPI, portal-uat.example/SketcherAPI): sign-in, sketch sync and the web page's portal files, over HTTP on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Servers
{
    // Sign-in is a plain stand-in: the accounts of Accounts.json in its own folder, passwords as the app sends them.
    // Its store (a folder that lasts between runs, seeded from the Users/ of its own folder on first use) holds per user:
    // Sketches/ (the synced sketches), Uploads.json (the device that uploaded each), SketchPreference.json, Settings.txt
    // and Revisions/<scene>/ (the web page's auto-saves). A sketch with no upload recorded counts as from another device.
    public sealed class PortalServer : LocalServer
    {
        readonly string accounts, store;

        public PortalServer(string folder, string store)
        {
            accounts = Path.Combine(folder, "Accounts.json");
            this.store = Path.GetFullPath(store);
            if (!Directory.Exists(Path.Combine(this.store, "Users")))
                foreach (string file in Directory.GetFiles(Path.Combine(folder, "Users"), "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(this.store, "Users", Path.GetRelativePath(Path.Combine(folder, "Users"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
        }

        protected override byte[] Answer(HttpListenerRequest request)
        {
            byte[] body;
            using (var read = new MemoryStream())
            {
                request.InputStream.CopyTo(read);
                body = read.ToArray();
            }
            // The first part of the path is the portal's name (API, TestSketcherAPI, SketcherAPI).
            string[] path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/').Split('/').Skip(1).ToArray();
            string route = string.Join("/", path);
            lock (store)
            {
                if (route == "v1/Users/Login") return Text(Login(body));
                if (route == "v1/Users/Sketches") return Text(Json(Sketches(request.QueryString["UserID"])));
                if (route == "v1/Users/ModifiedSketches") return Text(Json(Modified(request)));
                if (route == "v1/Users/UserUploadSketch") return Upload(request, body);
                if (path.Length >= 3 && path[0] == "Users") return UserFile(path[1], path.Skip(2).ToArray());
                return null;
            }
        }

        static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

        // The account whose user name and password match, as the ScribePortalUser record the app reads; else null.
        string Login(byte[] body)
        {
            JsonElement sent = JsonDocument.Parse(body).RootElement;
            using JsonDocument all = JsonDocument.Parse(File.ReadAllText(accounts));
            foreach (JsonElement account in all.RootElement.EnumerateArray())
                if (account.GetProperty("Username").GetString() == sent.GetProperty("Username").GetString()
                    && account.GetProperty("Password").GetString() == sent.GetProperty("Password").GetString())
                    return account.GetRawText();
            return "null";
        }

        string UserFolder(string id) => int.TryParse(id, out int n) ? Path.Combine(store, "Users", n.ToString(CultureInfo.InvariantCulture)) : null;

        Dictionary<string, string> Uploads(string user)
        {
            string file = Path.Combine(user, "Uploads.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        // The ScribeSketch records of the user's stored sketches, their times the files'.
        List<Dictionary<string, object>> Sketches(string id)
        {
            var list = new List<Dictionary<string, object>>();
            string user = UserFolder(id);
            if (user == null || !Directory.Exists(Path.Combine(user, "Sketches"))) return list;
            Dictionary<string, string> uploads = Uploads(user);
            foreach (string file in Directory.GetFiles(Path.Combine(user, "Sketches")).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(file);
                list.Add(new Dictionary<string, object>
                {
                    ["ID"] = list.Count + 1, ["PortalUserID"] = int.Parse(id, CultureInfo.InvariantCulture),
                    ["ReferenceID"] = uploads.TryGetValue(name, out string device) ? device : "", ["FileName"] = name, ["URL"] = null,
                    ["CreatedBy"] = id, ["CreatedDate"] = Date(File.GetCreationTimeUtc(file)),
                    ["ModifiedBy"] = id, ["ModifiedDate"] = Date(File.GetLastWriteTimeUtc(file)),
                });
            }
            return list;
        }

        static string Date(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);

        static string Json(object value) => JsonSerializer.Serialize(value);

        // Those stored after the last sync from another device than the asking one.
        IEnumerable<Dictionary<string, object>> Modified(HttpListenerRequest request)
        {
            const DateTimeStyles Utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            bool known = DateTime.TryParse(request.QueryString["LastSyncDate"], CultureInfo.InvariantCulture, Utc, out DateTime since);
            return Sketches(request.QueryString["UserID"]).Where(s => (string)s["ReferenceID"] != request.QueryString["DeviceID"]
                && (!known || DateTime.Parse((string)s["ModifiedDate"], CultureInfo.InvariantCulture, Utc) > since));
        }

        // Stores the uploaded file (the form's file part, as WebClient.UploadFile sends it) and the device it came from.
        byte[] Upload(HttpListenerRequest request, byte[] body)
        {
            string user = UserFolder(request.QueryString["PortalUserID"]), name = Path.GetFileName(request.QueryString["FileName"] ?? "");
            if (user == null || name.Length == 0) return null;
            string type = request.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.Ordinal);
            if (b >= 0)
            {
                byte[] end = Encoding.ASCII.GetBytes("\r\n--" + type.Substring(b + 9).Trim('"'));
                int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
                body = body[start..IndexOf(body, end, start)];
            }
            Directory.CreateDirectory(Path.Combine(user, "Sketches"));
            File.WriteAllBytes(Path.Combine(user, "Sketches", name), body);
            Dictionary<string, string> uploads = Uploads(user);
            uploads[name] = request.QueryString["ReferenceID"] ?? "";
            File.WriteAllText(Path.Combine(user, "Uploads.json"), Json(uploads));
            return new byte[0];
        }

        static int IndexOf(byte[] data, byte[] part, int from)
        {
            for (int i = from; i <= data.Length - part.Length; i++)
                if (data.AsSpan(i, part.Length).SequenceEqual(part)) return i;
            return -1;
        }

        // The files the web page and the sync read under Users/<id>/, the lists of its sketches (files.txt) and
        // auto-saves (Revisions/all.txt), one name a line, and the deletes of auto-saves, one (all/Delete/<scene>/<file>)
        // or all of a scene's (Revisions/Delete/<scene>).
        byte[] UserFile(string id, string[] path)
        {
            string user = UserFolder(id);
            if (user == null) return null;
            string route = string.Join("/", path);
            if (route == "files.txt")
                return Text(string.Join("\n", Names(Path.Combine(user, "Sketches"), SearchOption.TopDirectoryOnly)));
            if (route == "Revisions/all.txt")
                return Text(string.Join("\n", Names(Path.Combine(user, "Revisions"), SearchOption.AllDirectories)));
            if (route.StartsWith("all/Delete/", StringComparison.Ordinal) && path.Length == 4)
                return Delete(Inside(user, "Revisions/" + path[2] + "/" + path[3]), false);
            if (route.StartsWith("Revisions/Delete/", StringComparison.Ordinal) && path.Length == 3)
                return Delete(Inside(user, "Revisions/" + path[2]), true);
            string file = Inside(user, route);
            return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        static IEnumerable<string> Names(string folder, SearchOption option) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, "*", option).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal) : new string[0];

        static string Inside(string user, string relative)
        {
            string path = Path.GetFullPath(Path.Combine(user, relative));
            return path.StartsWith(user + Path.DirectorySeparatorChar) ? path : null;
        }

        static byte[] Delete(string path, bool folder)
        {
            if (path == null || (!folder && !File.Exists(path))) return null;
            if (!folder) File.Delete(path);
            else if (Directory.Exists(path)) Directory.Delete(path, true);   // none stored: nothing to delete (asked after every save)
            return new byte[0];
        }
    }
}
