using System;
using System.ComponentModel;
using System.IO;
using osu;
using osu_common;

/// <summary>What the song selection allows when it opens.</summary>
internal static class SongSelectOptions
{
    /// <summary>The play mode may be changed there.</summary>
    internal static bool AllowModeChange = true;
}

/// <summary>The server's protocol level, told at the login; features of later levels are shown only from it.</summary>
internal static class FeatureFlags
{
    internal static int Level;
}

/// <summary>The key mode's scroll speed, kept as a setting.</summary>
internal static class ManiaSpeed
{
    internal static readonly Bindable<int> ScrollSpeed = new Bindable<int>("ManiaSpeed", 20);

    internal static void Change(int step)
    {
        ScrollSpeed.Value = Math.Max(1, Math.Min(40, ScrollSpeed.Value + step));
        DebugConsole.ShowToast(ScrollSpeed.Value.ToString(), 1000, ToastKind.Normal);
    }
}

internal enum DownloadKind
{
    Beatmap
}

/// <summary>Downloads beatmaps from the web server into the library folder.</summary>
internal static class BeatmapDownloader
{
    /// <summary>Fetches <c>&lt;ServerUrl&gt;/d/&lt;id&gt;</c> into the library as &lt;id&gt;.txt; <paramref name="done"/> runs on the main thread after.</summary>
    internal static void Download(DownloadKind kind, int id, EventHandler done, object owner, bool silent)
    {
        Directory.CreateDirectory(AppState.LibraryFolder);
        FileDownload download = new FileDownload(Path.Combine(AppState.LibraryFolder, id + ".txt"), ApiConstants.ServerUrl.Value + "/d/" + id);
        download.AddFinishedHandler((request, error) => DisplayInfo.Scheduler.Add(() => done?.Invoke(request, EventArgs.Empty), true));
        download.Start();
    }
}

internal static partial class SettingsStore
{
    /// <summary>Searches the library folder for beatmaps again; as after an import, the screen opens again on what was found.</summary>
    internal static void ReloadBeatmaps(bool force, object owner)
    {
        AppState.LoadBeatmaps();
        DisplayInfo.ChangeMode(DisplayInfo.CurrentMode, true);
    }
}

internal static partial class ByteEncoder
{
    /// <summary>The value's description attribute, else its name.</summary>
    internal static string GetDescription(Enum value)
    {
        DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
        return description?.Description ?? value.ToString();
    }
}

/// <summary>Guards the input state that replays and the player share.</summary>
internal static class InputSync
{
    internal static readonly object SyncRoot = new object();
}

internal partial class ItemSettings
{
    /// <summary>A length in ms as it passes at the speed of the chosen mods.</summary>
    internal static double AdjustForRate(double length) =>
        (ModUtils.ModStatus & Mods.DoubleTime) > 0 ? length / 1.5 : (ModUtils.ModStatus & Mods.HalfTime) > 0 ? length / 0.75 : length;
}
