// Stand-in for the hot-update CDN: serves the files below a folder over http on 127.0.0.1, 404 for a
// missing one, until it is stopped.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public sealed class HotUpdateServer : IDisposable
{
    readonly string root;
    HttpListener listener;

    public int port { get; private set; }
    /// <summary>The address to give AssetBundleUtilities.CDN_ADDRESS.</summary>
    public string address => $"http://127.0.0.1:{port}/";

    public HotUpdateServer(string root, int port = 0)
    {
        this.root = Path.GetFullPath(root);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        this.port = port;
    }

    public HotUpdateServer Start()
    {
        listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        Task.Run(Serve);
        return this;
    }

    async Task Serve()
    {
        var current = listener;
        while (current.IsListening)
        {
            HttpListenerContext context;
            try { context = await current.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
            var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            if (path.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(path))
            {
                var data = await File.ReadAllBytesAsync(path);
                context.Response.StatusCode = 200;
                context.Response.ContentLength64 = data.Length;
                await context.Response.OutputStream.WriteAsync(data);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Stop()
    {
        listener?.Close();
        listener = null;
    }

    public void Dispose() => Stop();
}
