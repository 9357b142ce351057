/*
 * Runs HttpRequest and FileDownload against a local WebServer that serves a temporary folder
 * holding one manifest file. Each test gets its own folder and free port, and ServerUrl is pointed
 * at that port before any request is built; Dispose stops the server and only then deletes the
 * folder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

public class WebTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly WebServer server;

    public WebTests()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "manifest.txt"), "a.txt:1:2\n0");
        int port = FreePort.Next();
        server = new WebServer(folder, port);
        ApiConstants.ServerUrl.Value = "http://127.0.0.1:" + port;
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RequestReadsBodyBeforeReturning()
    {
        string body = null;
        HttpRequest request = new HttpRequest(ApiConstants.ServerUrl + "/manifest.txt", new object[0]);
        // The handler keeps the body only when no error was passed; asserting right after Start
        // shows that Start finishes the request and runs the handler before it returns.
        request.AddFinishedHandler((sender, e) => body = e == null ? sender.GetString() : null);
        request.Start();
        Assert.Equal("a.txt:1:2\n0", body);
    }

    [Fact]
    public void FileDownloadWritesTheFile()
    {
        string path = Path.Combine(folder, "copy.txt");
        // It starts non-null, so the later null check proves the callback ran and cleared it.
        Exception error = new Exception();
        FileDownload download = new FileDownload(path, ApiConstants.ServerUrl + "/manifest.txt");
        ManualResetEventSlim finished = new ManualResetEventSlim();
        download.SetFinishedCallback((sender, e) => { error = e; finished.Set(); });
        download.Perform();
        // Waits at most five seconds; a timeout fails the test.
        Assert.True(finished.Wait(5000));
        Assert.Null(error);
        Assert.True(download.IsCompleted());
        Assert.Equal("a.txt:1:2\n0", File.ReadAllText(path));
    }

    [Fact]
    public void MissingFileReportsErrorAndLeavesNoFile()
    {
        string path = Path.Combine(folder, "badge.png");
        Exception error = null;
        FileDownload download = new FileDownload(path, ApiConstants.ServerUrl + "/missing.png");
        ManualResetEventSlim finished = new ManualResetEventSlim();
        download.SetFinishedCallback((sender, e) => { error = e; finished.Set(); });
        download.Perform();
        Assert.True(finished.Wait(5000));
        Assert.IsType<WebException>(error);
        Assert.False(download.IsCompleted());
        // A failed download leaves no file at the target path.
        Assert.False(File.Exists(path));
    }
}
