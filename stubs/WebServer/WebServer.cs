// Stand-in for the game's web server, for runs and tests: a plain HTTP server on 127.0.0.1 that serves the files of
// one folder. The URL's path names a file under the folder; when the URL carries a query, its last value names the
// file inside that path (/web/get?c=1&f=a.txt -> <folder>/web/get/a.txt). A missing file answers 404.
// Run: dotnet build stubs/WebServer/WebServer.csproj && mono stubs/WebServer/bin/Debug/net48/WebServer.exe <folder> [port]
using System;
using System.IO;
using System.Net;
using System.Threading;

public sealed class WebServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string root;

    public WebServer(string root, int port)
    {
        this.root = root;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string file = root + Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            var query = context.Request.QueryString;
            if (query.Count > 0)
                file = Path.Combine(file, query[query.Count - 1]);
            using (HttpListenerResponse response = context.Response)
            {
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    continue;
                }
                byte[] body = File.ReadAllBytes(file);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 1 ? int.Parse(args[1]) : 13380;
        using (new WebServer(Path.GetFullPath(args[0]), port))
        {
            Console.WriteLine("Serving " + args[0] + " on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
