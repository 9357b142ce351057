using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using osu_common;

internal partial class BeatmapSet
{
    /// <summary>Its file reads as a beatmap; a stand-in panel entry (no file) is set valid by its maker.</summary>
    internal bool IsValid;

    /// <summary>The line a beatmap's panel shows under its title: artist and difficulty.</summary>
    internal string Subtitle;

    internal int BeatmapId = -1;
    internal DateTime LastPlayed;
    private Vector3? difficulty;

    /// <summary>A beatmap entry with no file (a panel's stand-in).</summary>
    internal BeatmapSet()
    {
    }

    internal string DisplayTitle => Subtitle + " - " + Title;

    /// <summary>The mode it is played in: its own, or for a standard beatmap the mode chosen now.</summary>
    internal PlayModes GetActivePlayMode() => PlayMode == PlayModes.Osu ? GameContext2.GetPlayMode() : PlayMode;

    /// <summary>Reads the header values from the file again; one that no longer reads as a beatmap turns invalid.</summary>
    internal void ProcessHeaders()
    {
        IsValid = File.Exists(Filename) && BeatmapData.IsBeatmapFile(Filename);
        if (!IsValid)
            return;
        ReadHeaders(GetData());
    }

    private void ReadHeaders(BeatmapData data)
    {
        IsValid = true;
        Title = data.GetField("Title", Path.GetFileNameWithoutExtension(Filename));
        Subtitle = data.GetField("Artist", string.Empty) + " [" + data.GetField("Version", string.Empty) + "]";
        BeatmapId = (int)data.GetNumber("BeatmapID", -1);
    }

    internal bool NeedsDifficultyUpdate() => difficulty == null;

    /// <summary>Takes circle size, overall difficulty and drain rate.</summary>
    internal void UpdateDifficulty() => difficulty = new Vector3((float)CircleSize, (float)OverallDifficulty, (float)HpDrainRate);

    internal Vector3 GetDifficulty()
    {
        if (NeedsDifficultyUpdate())
            UpdateDifficulty();
        return difficulty.Value;
    }

    internal static string GetDifficultyText(Vector3 difficulty) => string.Format("CS:{0:0.#} OD:{1:0.#} HP:{2:0.#}", difficulty.X, difficulty.Y, difficulty.Z);

    /// <summary>From the first hit object to the latest end, in ms.</summary>
    internal double TotalLength
    {
        get
        {
            HitObjectList objects = GetData().GetHitObjects();
            return objects.Count == 0 ? 0 : objects.Max(h => Math.Max(h.StartTime, h.EndTime)) - objects[0].StartTime;
        }
    }

    /// <summary>Who made it.</summary>
    internal string GetInfoText() => GetData().GetField("Creator", string.Empty);

    /// <summary>Its set has a package file beside it, which the package updater brings up to date.</summary>
    internal bool IsPackaged => File.Exists(GetFilePath());

    internal void UpdatePackage()
    {
        AppState.SetCurrentBeatmap(this);
        DisplayInfo.ChangeMode(osu.OsuModes.PackageUpdater, false);
    }

    /// <summary>The beatmap's page on the web server.</summary>
    internal string GetOnlineUrl() => ApiConstants.ServerUrl.Value + "/b/" + BeatmapId;

    /// <summary>Reads the file again: its checksum and header values.</summary>
    internal void Reload()
    {
        ReadChecksum();
        difficulty = null;
        ProcessHeaders();
    }
}
