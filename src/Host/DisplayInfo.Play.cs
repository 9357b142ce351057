using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>The host's members for a play.</summary>
internal static partial class DisplayInfo
{
    /// <summary>A white pixel, stretched for bars and covers.</summary>
    internal static readonly Texture WhitePixel = new Texture("white", 1, 1);
    internal static Color PlayfieldColour = Color.Black;
    /// <summary>Tell the play to fail however the rules stand.</summary>
    internal static bool ForceFail;
    /// <summary>A compact layout: a shorter chat, no extended chat, and the HUD strips spread wider.</summary>
    internal static bool CompactLayout;
    internal static readonly WindowSize WindowManager = new WindowSize();
    internal static readonly ParticlePhysics Physics = new ParticlePhysics();

    internal static int AudioTime => GameClock.CurrentTime;
    internal static bool IsReplayMode => InputManager.IsReplayMode();

    /// <summary>Frames come faster than the screen can show: under 4 ms each.</summary>
    internal static bool IsHighFrameRate() => ElapsedTime > 0 && ElapsedTime < 4;
}

/// <summary>Where the HUD's pieces stand beside the playfield.</summary>
internal sealed partial class PlayfieldTransform
{
    /// <summary>The x of the health bar's end for a gauge fill of <paramref name="fill"/> (0..1).</summary>
    internal float GetHealthBarX(float fill) => 10 + 300 * fill;
}

internal sealed partial class ScreenArea
{
    /// <summary>The pixels of width beyond 4:3 on each side.</summary>
    internal float GetExtraWidth() => System.Math.Max(0, (WidthPixels - HeightPixels * 4 / 3f) / 2);
    /// <summary>Wider than 4:3.</summary>
    internal bool IsWidescreen() => GetExtraWidth() > 0;
}

/// <summary>Moves sprites by their velocity every frame (pixels per second, pulled down by gravity).</summary>
internal sealed class ParticlePhysics
{
    internal sealed class Body
    {
        internal Sprite Sprite;
        internal Vector2 Velocity;
    }

    private readonly System.Collections.Generic.List<Body> bodies = new System.Collections.Generic.List<Body>();

    internal Body Add(Sprite sprite, object collider, bool bounce)
    {
        Body body = new Body { Sprite = sprite };
        bodies.Add(body);
        return body;
    }

    internal void Update()
    {
        float seconds = (float)DisplayInfo.ElapsedTime / 1000;
        bodies.RemoveAll(b => b.Sprite.IsDisposed || b.Sprite.Container == null);
        foreach (Body b in bodies)
        {
            b.Sprite.Position += b.Velocity * seconds;
            b.Velocity.Y += 400 * seconds;
        }
    }
}

/// <summary>The window's size in units.</summary>
internal sealed class WindowSize
{
    internal int GetWidth() => DisplayInfo.Area.GetWidth();
    internal int GetHeight() => (int)DisplayInfo.Area.GetHeight();
}

internal static partial class DisplayInfo
{
    /// <summary>Makes the beatmap file current, its mode the one played and the named mods the active ones; a name that is no mod is passed over.</summary>
    internal static void SetUpPlay(string path, System.Collections.Generic.IEnumerable<string> mods)
    {
        BeatmapSet beatmap = new BeatmapSet(path);
        AppState.SetCurrentBeatmap(beatmap);
        GameContext2.PlayMode = beatmap.GetPlayMode();
        ModUtils.ActiveMods = osu_common.Mods.None;
        foreach (string name in mods)
            if (System.Enum.TryParse(name, true, out osu_common.Mods mod))
                ModUtils.ActiveMods |= mod;
    }

    /// <summary>The play screen of the mode played; a mode whose screen is not part of this code gets the empty screen.</summary>
    private static ScreenBase CreatePlayScreen()
    {
        switch (GameContext2.PlayMode)
        {
            case osu_common.PlayModes.Taiko:
                return new PlayScreen(new GameContext2());
            case osu_common.PlayModes.OsuMania:
                return new GameplayScreen(new GameContext2());
            case osu_common.PlayModes.Osu:
                // The target mode's hits weigh by their aim and drain nothing.
                return (ModUtils.ActiveMods & osu_common.Mods.Target) > 0 ? new ScoreJudgement(new GameContext2()) : new CursorTrail(new GameContext2());
            default:
                return new ScreenBase(new ScreenContext());
        }
    }
}
