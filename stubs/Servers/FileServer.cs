// Stand-in for the app's download, catalogue and scene servers: serves the files under a folder over HTTP on this machine,
// and what a maker (Catalogue) makes for a path no file is at.
using System;
using System.IO;
using System.Net;

namespace Servers
{
    public sealed class FileServer : LocalServer
    {
        readonly string root;
        readonly Func<string, byte[]> maker;

        public FileServer(string root, Func<string, byte[]> maker = null)
        {
            this.root = Path.GetFullPath(root);
            this.maker = maker;
        }

        protected override byte[] Answer(HttpListenerRequest request)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(root, path));
            return file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file) ? File.ReadAllBytes(file) : maker?.Invoke(path);
        }
    }
}
