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
        public string text
        {
            get
            {
                var b = m_Data;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        internal virtual void Received(byte[] data) { m_Data = data; m_Done = true; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Task<WebResponse> m_Task;
        WebResponse m_Response;
        UnityWebRequestAsyncOperation m_Op;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// Stored but never passed to the transport, so it has no effect here, unlike in Unity.
        /// </summary>
        public bool chunkedTransfer { get; set; }

        WebResponse Response
        {
            get
            {
                if (m_Response == null && m_Op != null && m_Op.isDone) m_Response = m_Task.Result;
                return m_Response;
            }
        }

        public bool isNetworkError => Response?.networkError != null;
        public bool isHttpError => Response != null && Response.networkError == null && Response.status >= 400;
        public string error => Response == null ? null : Response.networkError ?? (Response.status >= 400 ? "HTTP/1.1 " + Response.status + " " + WebAccess.ReasonPhrase(Response.status) : null);
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out string v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation here; Unity throws an
            // InvalidOperationException when a request is sent twice.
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
        /// <summary>
        /// Does nothing here; Unity's Dispose also disposes the attached download and upload
        /// handlers by default.
        /// </summary>
        public void Dispose() { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static string UnEscapeURL(string s) => WWW.UnEscapeURL(s);
    }
}
