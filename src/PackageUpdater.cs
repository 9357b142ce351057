using System;
using System.Collections.Generic;
using System.IO;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed class PackageUpdater : ScreenBase {
    ProgressLog Progress;

    #region Constructor (Public)
    public PackageUpdater(ScreenContext context) : base(context) {
        DisplayInfo.AddUserInterfaceReady(new EventHandler(DisplayInfo_UserInterfaceReady));

        DisplayInfo.TransitionProgress = 0d;
        DisplayInfo.Transition = TransitionMode.Instant;

        Progress = new ProgressLog(StringTable.Get(-1423588342) + AppState.GetCurrentSet().ContainingFolder);
    }
    #endregion

    protected override void Dispose(bool disposing) {
        Progress.Dispose();

        base.Dispose(disposing);
    }
    
    void DisplayInfo_UserInterfaceReady(object sender, EventArgs e) {
        DisplayInfo.RemoveUserInterfaceReady(new EventHandler(DisplayInfo_UserInterfaceReady));

        DisplayInfo.StartThread(new ActionWrapper(RunUpdate));
    }

    #region Private Methods

    void RunUpdate() {
        DoChecksum();
        VitalSeek();
    }

    void DoChecksum() {
        BeatmapSet Archive = AppState.GetCurrentSet();

        if (Archive.GetDatabase() == null)
            throw new Exception("WTF?");

        GameClock.Stop();
        GameClock.Reset();

        List<PackageEntry> OldDiffs = Archive.GetDatabase().GetEntries();
        PackageDatabase Database = Archive.GetDatabase();

        string DiffList = String.Format(CultureProvider.GetManifestUrlFormat(), ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum);

        Progress.SetStatus("Checking beatmap..");

        string DiffResult = null;

        HttpRequest Req1 = new HttpRequest(DiffList, new object[0]);
        Req1.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
            if(e == null)
                DiffResult = sender.GetString();
        });
        
        try {Req1.Start(); } catch { }

        if (DiffResult == null || DiffResult.Trim() == string.Empty || DiffResult.StartsWith(StringTable.Get(-1423588192))) {
            string Warning = StringTable.Get(-1423588167);
            DisplayInfo.Scheduler.ScheduleDelayed(delegate {
                DebugConsole.ShowNotification(Warning, Color.Cyan, 3000, null);
            }, 100, false);
            return;
        }

        string[] DiffListSplit = DiffResult.Split(new char[] { '\n' });

        string[] key = DiffListSplit[0].Split(new char[] { '|' });

        List<PackageEntry> NewStuff = new List<PackageEntry>(key.Length);

        Progress.SetStatus("Comparing data..");
        foreach (string i in key) {
            string[] vals = i.Split(new char[] { ':' });
            string Filename = vals[0];
            int Cl = Convert.ToInt32(vals[1]);
            int LBl = Convert.ToInt32(vals[2]);
            byte[] Hsh = ByteEncoder.FromBase64(vals[3]);
            DateTime Crt = DateTime.FromBinary(Convert.ToInt64(vals[4]));
            DateTime Mod = DateTime.FromBinary(Convert.ToInt64(vals[5]));

            PackageEntry Tmp = new PackageEntry(Filename, Cl, LBl, Hsh, Crt, Mod);
            NewStuff.Add(Tmp);
        }
        Progress.SetStatus("Difference checking done.");

        foreach (PackageEntry Package in NewStuff) {
            if (OldDiffs.FindIndex(delegate(PackageEntry D2) {
                    return D2.GetFilename() == Package.GetFilename();
                }) != -1)
                continue;

            if (!Database.HasLocalBeatmap() || !PackageDatabase.FileExists(Package.GetFilename()))
            {
                Progress.SetStatus("Downloading " + Package.GetFilename() + "...");

                string Rqu = String.Format(CultureProvider.GetPackageUrlFormat(), new object[] { ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum, Package.GetFilename() });
                byte[] Res = null;

                HttpRequest Req2 = new HttpRequest(Rqu, new object[0]);
                Req2.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
                    if(e == null)
                        Res = sender.GetData();
                });
        
                try {Req2.Perform(); } catch { }

                if (Res == null) {
                    string Error = String.Format("XG {0}", Package.GetFilename());
                    DisplayInfo.Scheduler.Dispatch(delegate {
                        DebugConsole.ShowNotification(Error, Color.Cyan, 3300, null);
                    }, false);
                    return;
                }

                Database.AddOnlineBeatmap(Package.GetFilename(), Res, Package.GetLastOnlineUpdate(), Package.GetLastOnlineModify(), true);
            }
        }

        Progress.SetStatus("Finalizing. This may take a few seconds..");
        Database.RescanModeBits(true);
        PackageApplier.UpdateManagedBits(Database);

        Progress.SetStatus("Done Downloading ");

        string ArchivalPath = String.Format(CultureProvider.GetArchiveUrlFormat(), ApiConstants.ServerUrl, ApiConstants.Credentials.GetValue(HashMode.Hashed), Archive.Checksum);
        byte[] ArchivalData = null;

        HttpRequest Req3 = new HttpRequest(ArchivalPath, new object[0]);
        Req3.AddFinishedHandler(delegate(HttpRequest sender, Exception e) {
            if(e == null)
                ArchivalData = sender.GetData();
        });
        
        Req3.Perform();

        if (ArchivalData == null || ArchivalData.Length < 60) {
            string Notice = "ZX ";
            DisplayInfo.Scheduler.Dispatch(delegate {
                DebugConsole.ShowNotification(Notice, Color.Cyan, 3300, null);
            }, false);
            return;
        }

        int Package_Start = Convert.ToInt32(DiffListSplit[1]);
        int Package_Total = 0;

        NewStuff.ForEach(delegate(PackageEntry D) {
            Package_Total += D.GetLength();
        });

        PackageDatabase.AppendRange(Archive.GetFilePath(), NewStuff, Package_Start, Package_Start + Package_Total);

        using (FileStream Output = File.Open(Archive.GetFilePath(), FileMode.Open, FileAccess.Write))
            Output.Write(ArchivalData, 0, ArchivalData.Length);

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

    void VitalSeek() {
        AppState.SeekBeatmaps = false;
        DisplayInfo.SetGameMode(DisplayInfo.GetPreviousMode(), false, 0);
    }
    #endregion

    #region Public Methods
    internal static void OpenPackageUpdater() {
        DisplayInfo.SetGameMode(osu.OsuModes.PackageUpdater, true, 0);
    }
    #endregion
}
