/*
 * Brings the current beatmap set up to date from the server as a screen with a progress log. The
 * constructor waits for the user interface to be ready, and the handler then starts RunUpdate on a
 * worker thread. RunUpdate runs DownloadUpdate and then switches back to the previous mode.
 * DownloadUpdate reads a manifest, downloads listed files the database lacks, rescans the
 * database, then fetches an archive block and writes it into the set's file. Notifications, saving
 * and import queueing go through the display scheduler instead of running on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed class PackageUpdater : ScreenBase {
    ProgressLog Progress;

    #region Constructor (Public)
    public PackageUpdater(ScreenContext context) : base(context) {
        // Work starts from the UI-ready event so the progress log can be shown before the update
        // begins.
        DisplayInfo.AddUserInterfaceReady(new EventHandler(DisplayInfo_UserInterfaceReady));

        DisplayInfo.TransitionProgress = 0d;
        DisplayInfo.Transition = TransitionMode.Instant;

        // The progress title is a StringTable string followed by the folder that holds the current
        // set.
        Progress = new ProgressLog(StringTable.Get(-1423588342) + AppState.GetCurrentSet().ContainingFolder);
    }
    #endregion

    protected override void Dispose(bool disposing) {
        Progress.Dispose();

        base.Dispose(disposing);
    }
    
    void DisplayInfo_UserInterfaceReady(object sender, EventArgs e) {
        // The handler unsubscribes itself first, so the update thread is started only once even if
        // the event is raised again.
        DisplayInfo.RemoveUserInterfaceReady(new EventHandler(DisplayInfo_UserInterfaceReady));

        DisplayInfo.StartThread(new ActionWrapper(RunUpdate));
    }

    #region Private Methods

    void RunUpdate() {
        DownloadUpdate();
        // This runs after any return from DownloadUpdate, including the early ones for a bad
        // manifest or a failed download. An exception thrown inside DownloadUpdate skips it.
        ReturnToPreviousMode();
    }

    void DownloadUpdate() {
        BeatmapSet Archive = AppState.GetCurrentSet();

        if (Archive.GetDatabase() == null)
            throw new Exception("WTF?");

        GameClock.Stop();
        GameClock.Reset();

        // OldEntries is taken before anything is added, so the comparison below is against the
        // database as it was when the update started.
        List<PackageEntry> OldEntries = Archive.GetDatabase().GetEntries();
        PackageDatabase Database = Archive.GetDatabase();

        string ManifestUrl = String.Format(CultureProvider.GetManifestUrlFormat(), ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum);

        Progress.SetStatus("Checking beatmap..");

        string Manifest = null;

        HttpRequest ManifestRequest = new HttpRequest(ManifestUrl, new object[0]);
        ManifestRequest.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
            if(e == null)
                Manifest = sender.GetString();
        });
        
        try {ManifestRequest.Start(); } catch { }

        // A missing, blank or marker-prefixed manifest ends the update with a delayed
        // notification, and nothing is changed.
        if (Manifest == null || Manifest.Trim() == string.Empty || Manifest.StartsWith(StringTable.Get(-1423588192))) {
            string Warning = StringTable.Get(-1423588167);
            DisplayInfo.Scheduler.ScheduleDelayed(delegate {
                DebugConsole.ShowNotification(Warning, Color.Cyan, 3000, null);
            }, 100, false);
            return;
        }

        // The first manifest line lists the entries, and the second holds the start offset that is
        // used later for AppendRange.
        string[] ManifestLines = Manifest.Split(new char[] { '\n' });

        // Entries are separated by '|', and each has six ':' fields: filename, length, second
        // length, Base64 hash, and created and modified time as DateTime binary values. For
        // example, "a:10:12:h:c:m" yields Length 10 and SecondLength 12.
        string[] key = ManifestLines[0].Split(new char[] { '|' });

        List<PackageEntry> NewEntries = new List<PackageEntry>(key.Length);

        Progress.SetStatus("Comparing data..");
        foreach (string i in key) {
            string[] vals = i.Split(new char[] { ':' });
            string Filename = vals[0];
            int Length = Convert.ToInt32(vals[1]);
            int SecondLength = Convert.ToInt32(vals[2]);
            byte[] Hash = ByteEncoder.FromBase64(vals[3]);
            DateTime Created = DateTime.FromBinary(Convert.ToInt64(vals[4]));
            DateTime Modified = DateTime.FromBinary(Convert.ToInt64(vals[5]));

            NewEntries.Add(new PackageEntry(Filename, Length, SecondLength, Hash, Created, Modified));
        }
        Progress.SetStatus("Difference checking done.");

        // Filenames already in the old entries are skipped. A new entry is downloaded only when
        // the database has no local beatmap or the file is not on disk.
        foreach (PackageEntry Package in NewEntries) {
            if (OldEntries.FindIndex(delegate(PackageEntry D2) {
                    return D2.GetFilename() == Package.GetFilename();
                }) != -1)
                continue;

            if (!Database.HasLocalBeatmap() || !PackageDatabase.FileExists(Package.GetFilename()))
            {
                Progress.SetStatus("Downloading " + Package.GetFilename() + "...");

                string FileUrl = String.Format(CultureProvider.GetPackageUrlFormat(), new object[] { ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum, Package.GetFilename() });
                byte[] FileData = null;

                HttpRequest FileRequest = new HttpRequest(FileUrl, new object[0]);
                FileRequest.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
                    if(e == null)
                        FileData = sender.GetData();
                });
        
                try {FileRequest.Perform(); } catch { }

                // One failed download stops the whole update before the rescan, and files added
                // before it stay in the database.
                if (FileData == null) {
                    string Error = String.Format("XG {0}", Package.GetFilename());
                    DisplayInfo.Scheduler.Dispatch(delegate {
                        DebugConsole.ShowNotification(Error, Color.Cyan, 3300, null);
                    }, false);
                    return;
                }

                Database.AddOnlineBeatmap(Package.GetFilename(), FileData, Package.GetLastOnlineUpdate(), Package.GetLastOnlineModify(), true);
            }
        }

        Progress.SetStatus("Finalizing. This may take a few seconds..");
        Database.RescanModeBits(true);
        PackageApplier.UpdateManagedBits(Database);

        Progress.SetStatus("Done Downloading ");

        string ArchiveUrl = String.Format(CultureProvider.GetArchiveUrlFormat(), ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum);
        byte[] ArchivalData = null;

        HttpRequest ArchiveRequest = new HttpRequest(ArchiveUrl, new object[0]);
        ArchiveRequest.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
            if(e == null)
                ArchivalData = sender.GetData();
        });
        
        ArchiveRequest.Perform();

        // Archive data shorter than 60 bytes counts as a failure: a notification is shown and
        // nothing is written.
        if (ArchivalData == null || ArchivalData.Length < 60) {
            string Notice = "ZX ";
            DisplayInfo.Scheduler.Dispatch(delegate {
                DebugConsole.ShowNotification(Notice, Color.Cyan, 3300, null);
            }, false);
            return;
        }

        // The range runs from the manifest's start offset over the summed entry lengths. For
        // example, a start of 100 with lengths 10 and 20 passes 100 to 130.
        int Package_Start = Convert.ToInt32(ManifestLines[1]);
        int Package_Total = 0;

        NewEntries.ForEach(delegate(PackageEntry D) {
            Package_Total += D.GetLength();
        });

        PackageDatabase.AppendRange(Archive.GetFilePath(), NewEntries, Package_Start, Package_Start + Package_Total);

        // FileMode.Open with write access writes from offset 0 without truncating, so any bytes
        // past the archive data keep their old content.
        using (FileStream Output = File.Open(Archive.GetFilePath(), FileMode.Open, FileAccess.Write))
            Output.Write(ArchivalData, 0, ArchivalData.Length);

        // Saving settings and queueing the set's full path for import run on the scheduler, after
        // the file has been written.
        DisplayInfo.Scheduler.Dispatch(delegate {
            SettingsStore.Save(true);
            AppState.PendingImports.Add(Path.GetFullPath(Archive.GetFilePath()));
        }, false);
    }

    public override void OnExiting() {
        Progress.Refresh();
        base.OnExiting();
    }

    public override void OnResumed() {
        base.OnResumed();
    }

    void ReturnToPreviousMode() {
        AppState.SeekBeatmaps = false;
        // SeekBeatmaps is cleared before the mode switch.
        DisplayInfo.SetGameMode(DisplayInfo.GetPreviousMode(), false, 0);
    }
    #endregion

    #region Public Methods
    internal static void OpenPackageUpdater() {
        DisplayInfo.SetGameMode(osu.OsuModes.PackageUpdater, true, 0);
    }
    #endregion
}
