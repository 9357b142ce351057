using System.Drawing;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using osu_common;

/// <summary>What the chat reads of the play on screen: paused, failed.</summary>
internal partial class GameContext2
{
    internal static bool fiu => (DisplayInfo.Screen as GameplayScreenBase)?.IsPaused ?? false;
    internal static bool fkn => (DisplayInfo.Screen as GameplayScreenBase)?.HasFailed ?? false;
    internal static bool flu() => fkn;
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

    internal static BeatmapSet kyb(int beatmapId) => GetBeatmapById(beatmapId);
}

/// <summary>A beatmap's title, version and ids.</summary>
internal partial class BeatmapSet
{
    internal string njs => Title;
    internal string nka => GetData().GetField("Version", string.Empty);
    internal int nhp => BeatmapId;
    internal int nht => BeatmapSetId;
    internal string qat => Checksum;
    internal PlayModes qaq => PlayMode;
}

internal static partial class DebugConsole
{
    internal static void zcw(string text, Color colour, int duration, ActionWrapper action) => ShowNotification(text, colour, duration, action);

    internal static void zcu(string text, int duration, ToastKind kind) => ShowToast(text, duration, kind);
}

internal static class RectangleExtensions
{
    internal static bool ajkh(this RectangleF rectangle, Vector2 point) => rectangle.Contains(point.X, point.Y);
}
