/*
 * Runs the whole program in its package-updater mode against a local web server and checks what
 * the update leaves on disk. Each test serves a package list, per-file downloads and an archive
 * under paths keyed by the set's checksum. The constructor writes the settings file with the
 * server address before any run, and Dispose stops the server and deletes the settings file and
 * both temporary folders. RunUpdater hosts the program on its own thread and returns the mode it
 * reached once the updater was done.
 */
using System;
using System.IO;
using System.Threading;
using osu;
using Xunit;

public class PackageUpdaterTests : IDisposable
{
    private readonly string root = BeatmapFiles.NewFolder();
    private readonly string songs = BeatmapFiles.NewFolder();
    private readonly WebServer server;
    private readonly string setPath;
    private readonly string checksum;

    public PackageUpdaterTests()
    {
        int port = FreePort.Next();
        server = new WebServer(root, port);
        // The settings file is written before any RunUpdater call, so each run sees the address of
        // this test's server on its freshly chosen port.
        File.WriteAllText(DisplayInfo.SettingsPath, "ServerUrl=http://127.0.0.1:" + port + "\n");
        setPath = BeatmapFiles.Write(Path.Combine(songs, "set", "set.txt"), 0, 5, 4, new string[0]);
        checksum = new BeatmapSet(setPath).Checksum;
    }

    public void Dispose()
    {
        server.Dispose();
        File.Delete(DisplayInfo.SettingsPath);
        Directory.Delete(root, true);
        Directory.Delete(songs, true);
    }

    private void Serve(string path, byte[] data)
    {
        // Everything is served from the web subfolder of root, so a relative path such as
        // package-list/ plus the checksum ends up under that prefix.
        path = Path.Combine(root, "web", path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    /// <summary>Starts the program in the updater mode on the songs folder; gives the mode it went back to.</summary>
    private OsuModes RunUpdater()
    {
        OsuModes after = OsuModes.PackageUpdater;
        EventHandler ready = (sender, e) =>
        {
            // Readiness raised by the updater itself is ignored. Only the interface that comes up
            // after it records the mode and schedules the window to close 200 ms later, which is
            // what lets the host thread end.
            if (sender is PackageUpdater)
                return;
            after = DisplayInfo.CurrentMode;
            DisplayInfo.Scheduler.AddDelayed(() => DisplayInfo.Window.Close(), 200, false);
        };
        DisplayInfo.AddUserInterfaceReady(ready);
        Thread host = new Thread(() => DisplayInfo.Run(new[] { "PackageUpdater", songs }));
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        bool closed = host.Join(20000);
        DisplayInfo.RemoveUserInterfaceReady(ready);
        DisplayInfo.Scheduler = null; // as before any start, for the tests that wait for a start's scheduler and clock
        DisplayInfo.Time = 0;
        // The handler is removed and the shared state reset before this assertion, so a run that
        // timed out still leaves nothing behind for the next test.
        Assert.True(closed, "the window did not close");
        return after;
    }

    [Fact]
    public void UpdaterDownloadsNewEntriesWritesArchiveAndQueuesImport()
    {
        byte[] taiko = File.ReadAllBytes(BeatmapFiles.Write(Path.Combine(root, "web", "package-file", checksum, "taiko.txt"), 1, 5, 4, new string[0]));
        byte[] audio = { 1, 2, 3 };
        Serve("package-file/" + checksum + "/audio.mp3", audio);
        byte[] archive = new byte[64];
        for (int i = 0; i < archive.Length; i++)
            archive[i] = 7;
        Serve("package-archive/" + checksum, archive);
        DateTime date = new DateTime(2020, 1, 2);
        // The manifest is the entry items joined by a bar, then a newline and the archive length
        // 64. That is why the package must hold the 64 archive bytes followed by the taiko bytes.
        string manifest = new PackageEntry("taiko.txt", taiko.Length, taiko.Length, new byte[16], date, date).ToManifestItem() + "|"
            + new PackageEntry("audio.mp3", 3, 3, new byte[16], date, date).ToManifestItem() + "\n64";
        Serve("package-list/" + checksum, System.Text.Encoding.UTF8.GetBytes(manifest));

        Assert.NotEqual(OsuModes.PackageUpdater, RunUpdater());

        string folder = Path.GetDirectoryName(setPath);
        Assert.Equal(taiko, File.ReadAllBytes(Path.Combine(folder, "taiko.txt")));
        Assert.Equal(audio, File.ReadAllBytes(Path.Combine(folder, "audio.mp3")));
        byte[] package = File.ReadAllBytes(setPath + ".pkg");
        Assert.Equal(64 + taiko.Length + 3, package.Length);
        Assert.Equal(archive, new ArraySegment<byte>(package, 0, 64));
        Assert.Equal(taiko, new ArraySegment<byte>(package, 64, taiko.Length));
        Assert.Contains(Path.GetFullPath(setPath + ".pkg"), AppState.PendingImports);
    }

    [Fact]
    public void EmptyManifestNotifiesAndDownloadsNothing()
    {
        Serve("package-list/" + checksum, new byte[0]);
        Serve("package-archive/" + checksum, new byte[64]);

        Assert.NotEqual(OsuModes.PackageUpdater, RunUpdater());

        Assert.Contains(DebugConsole.Notifications.SpriteList, s => s is TextSprite t && t.GetText() == StringTable.Get(-1423588167));
        // Only the set file itself remains in its folder, so nothing was downloaded or written and
        // no import was queued.
        Assert.Equal(new[] { setPath }, Directory.GetFiles(Path.GetDirectoryName(setPath)));
        Assert.Empty(AppState.PendingImports);
    }
}
