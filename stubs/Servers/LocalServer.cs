// Stand-in for the app's servers: an HTTP server on a free port of this machine, which each server's stand-in answers through.
using System;
using System.Net;
using System.Net.Sockets;

namespace Servers
{
    public abstract class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        protected LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            listener.BeginGetContext(Receive, null);
        }

        // The body answered to a request (200), or null where there is nothing (404); an exception answers 500.
        protected abstract byte[] Answer(HttpListenerRequest request);

        void Receive(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (Exception) { return; }
            listener.BeginGetContext(Receive, null);

            byte[] body;
            int status;
            try
            {
                body = Answer(context.Request);
                status = body == null ? 404 : 200;
            }
            catch (Exception)
            {
                body = null;
                status = 500;
            }
            body ??= new byte[0];
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
