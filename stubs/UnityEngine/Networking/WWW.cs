// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm (requests through the local transport; yieldable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<WebResponse> m_Task;
        WebResponse m_Response;
        AssetBundle m_Bundle;
        Texture2D m_Texture;
        readonly int m_CacheVersion = -1;
        readonly int m_StartFrame = Time.frameCount;

        public WWW(string url) : this(url, null, null, null) { }
        WWW(string url, byte[] postData, string contentType, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Task = WebAccess.Send(url, postData != null ? "POST" : "GET", postData, contentType, headers, 0);
        }
        WWW(string url, int version, byte[] cached)
        {
            this.url = url;
            m_CacheVersion = version;
            m_Task = cached != null ? Task.FromResult(new WebResponse { status = 200, data = cached }) : WebAccess.Send(url, "GET", null, null, null, 0);
        }

        public string url { get; }
        public override bool keepWaiting => !isDone;
        // As in Unity, a request is never done in the frame that sent it.
        public bool isDone => Time.frameCount > m_StartFrame && m_Task.IsCompleted;
        /// <summary>
        /// Here progress and uploadProgress jump from 0 to 1 once the request is done; Unity's WWW
        /// reports fractional progress while the transfer runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;

        WebResponse Response
        {
            get
            {
                if (m_Response != null) return m_Response;
                if (!m_Task.IsCompleted) return null;
                m_Response = m_Task.Result;
                if (m_CacheVersion >= 0 && m_Response.networkError == null && m_Response.status < 400) Store(url, m_CacheVersion, m_Response.data);
                return m_Response;
            }
        }

        public string error
        {
            get
            {
                WebResponse r = Response;
                if (r == null) return null;
                if (r.networkError != null) return r.networkError;
                return r.status >= 400 ? r.status + " " + WebAccess.ReasonPhrase(r.status) : null;
            }
        }
        public byte[] bytes => Response?.data ?? new byte[0];
        public string text
        {
            get
            {
                if (!isDone) { Debug.LogError("WWW is not ready downloading yet"); return ""; }
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && isDone)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(bytes);
                }
                return m_Texture;
            }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && isDone && error == null) m_Bundle = AssetBundle.LoadFromMemory(bytes);
                return m_Bundle;
            }
        }

        public void Dispose() { }

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.*".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));

        // Downloaded bundles are kept under the data folder, by url and version, as Unity's cache keeps them.
        static string CacheFile(string url, int version)
        {
            using var sha = SHA1.Create();
            string h = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url ?? ""))).Replace("-", "");
            return Path.Combine(Application.persistentDataPath, "UnityCache", h + "_" + version);
        }
        internal static byte[] CachedBytes(string url, int version)
        {
            string f = CacheFile(url, version);
            return File.Exists(f) ? File.ReadAllBytes(f) : null;
        }
        static void Store(string url, int version, byte[] data)
        {
            try
            {
                string f = CacheFile(url, version);
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                File.WriteAllBytes(f, data);
            }
            catch (Exception e) { Debug.LogWarning("Caching: " + e.Message); }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, version, CachedBytes(url, version));
    }
}
