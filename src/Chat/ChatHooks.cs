using System.Drawing;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using osu_common;

/// <summary>What the chat reads of the play's state.</summary>
internal partial class GameContext2
{
    /// <summary>The play is paused.</summary>
    internal static bool Paused;

    /// <summary>The play has failed.</summary>
    internal static bool Failed;

    internal static bool fiu => Paused;
    internal static bool fkn => Failed;
    internal static bool flu() => Failed;
}

internal abstract partial class ScoreBase
{
    internal PlayModes zpm => playMode;
}

internal partial class KeyCountCalculator
{
    internal static int aavi(BeatmapSet beatmap, Mods mods) => GetKeyCount(beatmap, mods);
}

internal static partial class AppState
{
    internal static BeatmapSet kyc(int setId) => Beatmaps.Find(b => b.BeatmapSetId == setId);

    internal static BeatmapSet kyb(int beatmapId) => Beatmaps.Find(b => b.nhp == beatmapId);
}

/// <summary>A beatmap's title, version and ids, read from its file.</summary>
internal partial class BeatmapSet
{
    internal string njs => GetData().GetField("Title", string.Empty);
    internal string nka => GetData().GetField("Version", string.Empty);
    internal int nhp => (int)GetData().GetNumber("BeatmapID", 0);
    internal int nht => BeatmapSetId;
    internal string qat => Checksum;
    internal PlayModes qaq => PlayMode;
}

internal static partial class DebugConsole
{
    internal static void zcw(string text, Color colour, int duration, ActionWrapper action) => ShowNotification(text, colour, duration, action);

    /// <summary>A short notice of <paramref name="duration"/> ms.</summary>
    internal static void zcu(string text, int duration, awh kind) => ShowNotification(text, Color.White, duration);
}

internal static class RectangleExtensions
{
    internal static bool ajkh(this RectangleF rectangle, Vector2 point) => rectangle.Contains(point.X, point.Y);
}
