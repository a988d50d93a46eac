// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest and its handlers (through the local transport).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        internal bool m_Done;
        public byte[] data => m_Data;
        public string text
        {
            get
            {
                var b = m_Data;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public bool isDone => m_Done;
        internal virtual void Received(byte[] data) { m_Data = data; m_Done = true; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Done) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(m_Data); }
                return m_Texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        public DownloadHandlerFile(string path) { m_Path = path; }
        public bool removeFileOnAbort { get; set; }
        internal override void Received(byte[] data)
        {
            base.Received(data);
            System.IO.File.WriteAllBytes(m_Path, data);
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle m_Bundle;
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }
        public AssetBundle assetBundle => m_Bundle ?? (m_Done ? m_Bundle = AssetBundle.LoadFromMemory(m_Data) : null);
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Task<WebResponse> m_Task;
        WebResponse m_Response;
        UnityWebRequestAsyncOperation m_Op;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public CertificateHandler certificateHandler { get; set; }

        WebResponse Response
        {
            get
            {
                if (m_Response == null && m_Op != null && m_Op.isDone) m_Response = m_Task.Result;
                return m_Response;
            }
        }

        public bool isDone => m_Op != null && m_Op.isDone;
        public bool isNetworkError => Response?.networkError != null;
        public bool isHttpError => Response != null && Response.networkError == null && Response.status >= 400;
        public Result result => !isDone ? Result.InProgress : isNetworkError ? Result.ConnectionError : isHttpError ? Result.ProtocolError : Result.Success;
        public long responseCode => Response?.status ?? 0;
        public string error => Response == null ? null : Response.networkError ?? (Response.status >= 400 ? "HTTP/1.1 " + Response.status + " " + WebAccess.ReasonPhrase(Response.status) : null);
        public float downloadProgress => isDone ? 1f : m_Task != null ? 0f : -1f;
        public float uploadProgress => isDone ? 1f : m_Task != null ? 0f : -1f;
        public ulong downloadedBytes => (ulong)(Response?.data.Length ?? 0);
        public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);
        public bool isModifiable => m_Task == null;

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) => Response != null && Response.headers.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => Response?.headers;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Op != null) return m_Op;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            string contentType = uploadHandler?.contentType ?? GetRequestHeader("Content-Type");
            m_Task = WebAccess.Send(url, method, uploadHandler?.data, contentType, m_Headers, timeout);
            UnityWebRequestAsyncOperation op = m_Op;
            m_Task.ContinueWith(t =>
            {
                WebResponse r = t.Result;
                if (r.networkError == null) downloadHandler?.Received(r.data);
                op.Complete();
            });
            return m_Op;
        }
        [Obsolete] public AsyncOperation Send() => SendWebRequest();

        public void Abort() { }
        public void Dispose() { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(WWW.EscapeURL(postData ?? "").Replace("%3d", "=").Replace("%26", "&"))) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = formData.ContentType });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public static string EscapeURL(string s) => WWW.EscapeURL(s);
        public static string UnEscapeURL(string s) => WWW.UnEscapeURL(s);
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => GetAssetBundle(uri, crc);
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => true;
        public void Dispose() { }
    }
}
