using System;
using System.Net;
using System.Text;

/// <summary>
/// A web request over System.Net. Perform runs it on the calling thread (the callers read the result right after
/// it; a FileDownload runs on a thread of its own); the finished handlers then get the request and the error, which
/// is null on success.
/// </summary>
internal class HttpRequest
{
    protected readonly string Url;
    protected Action<HttpRequest, Exception> Finished;
    private byte[] data;

    public HttpRequest(string url, object[] args)
    {
        Url = args.Length > 0 ? string.Format(url, args) : url;
    }

    internal void AddFinishedHandler(Action<HttpRequest, Exception> handler)
    {
        Finished += handler;
    }

    internal virtual void Perform()
    {
        Exception error = null;
        try
        {
            Fetch();
        }
        catch (Exception e)
        {
            error = e;
        }
        Finished?.Invoke(this, error);
    }

    internal void Start() => Perform();

    /// <summary>Runs it on a thread of its own, the result left unread.</summary>
    internal void PerformInBackground() => DisplayInfo.StartThread(Perform);

    protected virtual void Fetch()
    {
        using (WebClient client = new WebClient())
            data = client.DownloadData(Url);
    }

    internal byte[] GetData()
    {
        return data;
    }

    internal string GetString()
    {
        return Encoding.UTF8.GetString(data);
    }
}
