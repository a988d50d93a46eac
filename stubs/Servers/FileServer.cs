// Stand-in for the app's download server (downloads.example): serves the files under a folder over HTTP on this machine.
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

        public string Url { get; }

        public FileServer(string root)
        {
            this.root = Path.GetFullPath(root);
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

            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            bool found = file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file);
            byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
