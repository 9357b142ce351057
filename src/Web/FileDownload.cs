using System;
using System.Net;

/// <summary>
/// A request whose body is written to a file on disk. It runs on a background thread, so frames go on meanwhile (the
/// callers show progress until it ends); IsCompleted turns true once the file is written.
/// </summary>
internal sealed class FileDownload : HttpRequest
{
    private readonly string path;
    private volatile bool completed;

    public FileDownload(string path, string url) : base(url, new object[0])
    {
        this.path = path;
    }

    internal void SetFinishedCallback(Action<HttpRequest, Exception> callback)
    {
        Finished = callback;
    }

    internal override void Perform() => DisplayInfo.StartThread(base.Perform);

    internal bool IsCompleted()
    {
        return completed;
    }

    protected override void Fetch()
    {
        using (WebClient client = new WebClient())
            client.DownloadFile(Url, path);
        completed = true;
    }
}
