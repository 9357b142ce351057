/*
 * Small reads the chat makes. It tells whether the gameplay screen shown is paused or has failed,
 * finds a beatmap by its set id, reads a beatmap's version from its data, and tests a point
 * against a RectangleF using the vector's X and Y. Paused and failed both give false whenever the
 * current screen is not a gameplay screen.
 */
using System.Drawing;
using Microsoft.Xna.Framework;

/// <summary>What the chat reads of the play on screen: paused, failed.</summary>
internal partial class GameContext2
{
    internal static bool IsPaused => (DisplayInfo.Screen as GameplayScreenBase)?.IsPaused ?? false;
    internal static bool HasFailed => (DisplayInfo.Screen as GameplayScreenBase)?.HasFailed ?? false;
}

internal static partial class AppState
{
    internal static BeatmapSet FindBySetId(int setId) => Beatmaps.Find(b => b.BeatmapSetId == setId);
}

/// <summary>A beatmap's version.</summary>
internal partial class BeatmapSet
{
    internal string Version => GetData().GetField("Version", string.Empty);
}

internal static class RectangleExtensions
{
    internal static bool ContainsPoint(this RectangleF rectangle, Vector2 point) => rectangle.Contains(point.X, point.Y);
}
