using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;

/// <summary>The settings of a play.</summary>
internal static partial class ApiConstants
{
    internal static readonly BindableBool ComboBursts = new BindableBool("ComboBurst", true);
    internal static readonly BindableBool ShowNowPlaying = new BindableBool("ShowNowPlaying", false);
    internal static readonly BindableBool DisableKeyOverlayColour = new BindableBool("KeyOverlayColourDisabled", false);
    internal static readonly Bindable<BackgroundStyle> PlayfieldBackground = new Bindable<BackgroundStyle>("PlayfieldBackground", BackgroundStyle.Beatmap);
    private static readonly HashSet<TipKind> tipsShown = new HashSet<TipKind>();

    internal static bool HasShownTip(TipKind tip) => tipsShown.Contains(tip);

    internal static void SetTipShown(TipKind tip, bool shown)
    {
        if (shown)
            tipsShown.Add(tip);
        else
            tipsShown.Remove(tip);
    }

    /// <summary>Writes the settings file now.</summary>
    internal static void SaveSettings() => DisplayInfo.Settings?.Save();
}

/// <summary>A tip shown once.</summary>
internal enum TipKind
{
    SpeedChange
}

/// <summary>What is drawn behind the playfield.</summary>
internal enum BackgroundStyle
{
    Beatmap,
    Colour
}

/// <summary>How a console message looks.</summary>
internal enum MessageKind
{
    Normal
}

internal static partial class DebugConsole
{
    internal static void ShowMessage(string text, int duration, MessageKind kind) => ShowNotification(text, Color.White, duration);
}

internal static partial class ColorPalette
{
    /// <summary>The skin in use.</summary>
    internal sealed class Skin
    {
        internal double Version = 2.5;
        internal bool ComboBurstRandom;
        internal string FontScore = "score";
        internal int FontScoreOverlap;
        internal bool SliderBallFlip = true;
        internal bool AllowSliderBallTint;
        internal bool LayeredHitSounds = true;
        internal readonly Dictionary<string, Color> Colours = new Dictionary<string, Color> { { "4", new Color(255, 204, 34) } };
    }

    internal static readonly Skin Current = new Skin();
    internal static Skin Instance => Current;

    internal static void SetNowPlaying(string text, bool force) { }

    /// <summary>The skin places score overlays as from April 2014.</summary>
    internal static bool IsApril2014() => Current.Version >= 2.2;
}

internal static partial class ModUtils
{
    /// <summary>The mods chosen for the next play.</summary>
    internal static Mods ActiveMods;
    /// <summary>The mods of the play as it was started.</summary>
    internal static Mods SubmittedMods;

    /// <summary>The key mode's scroll speed: the beatmap's multiplier over the clock rate.</summary>
    internal static double GetScrollSpeed(Mods mods, double clockRate, double multiplier) => multiplier / clockRate;
}

internal static partial class AppState
{
    internal static BeatmapSet GetBeatmap() => GetCurrentBeatmap();
}

internal partial class BeatmapSet
{
}

internal static partial class RandomHelper
{
    internal static float NextSingle(float min, float max) => NextFloat(min, max);
    internal static double NextDouble() => NextFloat();
}

/// <summary>A shared MD5 instance (hashing on it is serialized by its users).</summary>
internal static class HashHelper
{
    internal static readonly System.Security.Cryptography.MD5 Md5 = System.Security.Cryptography.MD5.Create();
}

/// <summary>The program's embedded resources by name.</summary>
internal static class ResourcesStore
{
    internal static System.Resources.ResourceManager ResourceManager => Resources2.GetResourceManager();
}

/// <summary>The online match client: the match being played.</summary>
internal static class MultiplayerClient
{
    internal static MatchState Room => MultiplayerPlay.CurrentMatch;
    internal static object CurrentStoryboard;
}

/// <summary>The audio state the play reads.</summary>
internal static partial class AudioEngine
{
    internal static bool IsPaused;
}

/// <summary>The key bindings' keys and names.</summary>
internal static partial class BindingLocalizer
{
    private static readonly Dictionary<osu.Input.Bindings, Keys> keys = new Dictionary<osu.Input.Bindings, Keys>
    {
        { osu.Input.Bindings.TaikoOuterLeft, Keys.D }, { osu.Input.Bindings.TaikoInnerLeft, Keys.F },
        { osu.Input.Bindings.TaikoInnerRight, Keys.J }, { osu.Input.Bindings.TaikoOuterRight, Keys.K },
        { osu.Input.Bindings.DecreaseSpeed, Keys.F3 }, { osu.Input.Bindings.IncreaseSpeed, Keys.F4 },
        { osu.Input.Bindings.ToggleChat, Keys.F8 }, { osu.Input.Bindings.ToggleExtendedChat, Keys.F9 },
        { osu.Input.Bindings.OsuLeft, Keys.Z }, { osu.Input.Bindings.OsuRight, Keys.X },
        { osu.Input.Bindings.FruitsDash, Keys.LeftShift }, { osu.Input.Bindings.FruitsLeft, Keys.Left }, { osu.Input.Bindings.FruitsRight, Keys.Right },
        { osu.Input.Bindings.OsuSmoke, Keys.C }
    };

    internal static Keys GetKey(osu.Input.Bindings binding) => keys.TryGetValue(binding, out Keys key) ? key : Keys.None;
    internal static string GetKeyName(osu.Input.Bindings binding) => GetKey(binding).ToString();
}

namespace osu.Input
{
    /// <summary>The actions keys are bound to.</summary>
    internal enum Bindings
    {
        TaikoInnerLeft,
        TaikoInnerRight,
        TaikoOuterLeft,
        TaikoOuterRight,
        IncreaseSpeed,
        DecreaseSpeed,
        OsuSmoke,
        ToggleChat,
        ToggleExtendedChat,
        OsuLeft,
        OsuRight,
        FruitsDash,
        FruitsLeft,
        FruitsRight
    }
}
