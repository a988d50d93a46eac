// Stand-in for the Unity engine (UnityEngine): the transport under WWW and UnityWebRequest (HttpClient; local hosts only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebResponse
    {
        public long status;
        public byte[] data = new byte[0];
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string networkError;
    }

    // Nothing leaves this machine: a host the Player hasn't redirected (Engine.RedirectHost) to a local server
    // fails to resolve, as it would offline.
    internal static class WebAccess
    {
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true, UseCookies = true }) { Timeout = Timeout.InfiniteTimeSpan };
        internal static readonly Dictionary<string, string> s_Redirects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static bool IsLocal(string host) =>
            host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "::1" || host == "[::1]" || host.StartsWith("127.");

        internal static string Redirect(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || u.IsFile) return url;
            lock (s_Redirects)
            {
                string key = u.IsDefaultPort ? u.Host : u.Host + ":" + u.Port;
                if (!s_Redirects.TryGetValue(key, out string target) && !s_Redirects.TryGetValue(u.Host, out target)) return url;
                return target.TrimEnd('/') + u.PathAndQuery;
            }
        }

        // Makes System.Net's requests to a redirected host (Engine.RedirectHost) go to its target.
        internal sealed class Redirected : IWebRequestCreate
        {
            internal static readonly Redirected Creator = new Redirected();
            public System.Net.WebRequest Create(Uri uri) => System.Net.WebRequest.CreateHttp(Redirect(uri.AbsoluteUri));
        }

        static readonly List<Task> s_Pending = new List<Task>();

        // Called at the start of each frame: requests sent in earlier frames finish before it goes on (up to a
        // bound), as a request to a server on this machine does within a frame of a player running in real time.
        internal static void AwaitPending(int millisecondsTimeout)
        {
            Task[] pending;
            lock (s_Pending)
            {
                s_Pending.RemoveAll(t => t.IsCompleted);
                pending = s_Pending.ToArray();
            }
            if (pending.Length > 0) Task.WaitAll(pending, millisecondsTimeout);
        }

        internal static Task<WebResponse> Send(string url, string method, byte[] body, string contentType, IDictionary<string, string> headers, int timeoutSeconds)
        {
            Task<WebResponse> task = SendAsync(url, method, body, contentType, headers, timeoutSeconds);
            lock (s_Pending) s_Pending.Add(task);
            return task;
        }

        static Task<WebResponse> SendAsync(string url, string method, byte[] body, string contentType, IDictionary<string, string> headers, int timeoutSeconds)
        {
            return Task.Run(async () =>
            {
                var r = new WebResponse();
                try
                {
                    if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        string path = Uri.UnescapeDataString(new Uri(url).LocalPath);
                        if (!File.Exists(path)) { r.networkError = "Cannot connect to destination host"; return r; }
                        r.data = File.ReadAllBytes(path);
                        r.status = 0;
                        return r;
                    }
                    if (string.IsNullOrEmpty(url) || !Uri.TryCreate(Redirect(url), UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                    {
                        r.networkError = "<url> malformed";
                        return r;
                    }
                    if (!IsLocal(uri.Host)) { r.networkError = "Cannot resolve destination host"; return r; }
                    var msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri);
                    if (body != null)
                    {
                        msg.Content = new ByteArrayContent(body);
                        if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    if (headers != null)
                        foreach (var h in headers)
                            if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                            {
                                msg.Content.Headers.Remove(h.Key);
                                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                    // A timeout of zero or less gives five minutes here, unlike UnityWebRequest,
                    // where a timeout of zero means no timeout is applied.
                    using var cts = new CancellationTokenSource(timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : TimeSpan.FromMinutes(5));
                    using HttpResponseMessage resp = await s_Client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                    r.status = (long)resp.StatusCode;
                    r.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    foreach (var h in resp.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                    r.headers["STATUS"] = "HTTP/1.1 " + r.status + " " + resp.ReasonPhrase;
                }
                catch (TaskCanceledException) { r.networkError = "Request timeout"; }
                catch (HttpRequestException e) when (e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound) { r.networkError = "Cannot resolve destination host"; }
                catch (HttpRequestException) { r.networkError = "Cannot connect to destination host"; }
                catch (Exception e) { r.networkError = e.Message; }
                return r;
            });
        }

        internal static string ReasonPhrase(long status) => ((HttpStatusCode)status).ToString() switch
        {
            "NotFound" => "Not Found",
            "InternalServerError" => "Internal Server Error",
            "BadRequest" => "Bad Request",
            "ServiceUnavailable" => "Service Unavailable",
            "MethodNotAllowed" => "Method Not Allowed",
            var s => System.Text.RegularExpressions.Regex.Replace(s, "(?<=[a-z])(?=[A-Z])", " ")
        };
    }
}
