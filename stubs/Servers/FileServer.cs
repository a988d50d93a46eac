// Stand-in for the app's download, catalogue and scene servers: serves the files under a folder over HTTP on this machine,
// and what a maker (Catalogue) makes for a path no file is at.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Servers
{
    public sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;
        readonly Func<string, byte[]> maker;

        public string Url { get; }

        public FileServer(string root, Func<string, byte[]> maker = null)
        {
            this.root = Path.GetFullPath(root);
            this.maker = maker;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (Exception) { return; }
            listener.BeginGetContext(Answer, null);

            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(root, path));
            byte[] body = file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file) ? File.ReadAllBytes(file) : maker?.Invoke(path);
            bool found = body != null;
            body ??= new byte[0];
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
