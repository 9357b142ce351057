using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu_common.Bancho.Objects;

internal static partial class InputManager
{
    /// <summary>A left or right button went down this frame (the cursor mode's judging sets them).</summary>
    internal static bool LeftPressed, RightPressed;
    /// <summary>The input device in use; null for the mouse.</summary>
    internal static object InputDevice;
    /// <summary>Frames of the replay before this time are passed over.</summary>
    internal static int ReplayStartTime;

    internal static ScoreBase ReplayScore => CurrentScore;
    internal static bool LeftButtonDown => InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;
    internal static bool RightButtonDown => InputState.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;
    internal static readonly PointerState MainCursor = new PointerState();

    /// <summary>The replay's frame in force at the clock's time; null without a replay.</summary>
    internal static ReplayFrame CurrentFrame
    {
        get
        {
            List<ReplayFrame> frames = CurrentScore?.ReplayFrames;
            if (frames == null || frames.Count == 0)
                return null;
            int index = frames.FindLastIndex(f => f.Time <= GameClock.CurrentTime);
            return frames[Math.Max(0, index)];
        }
    }

    /// <summary>The device's own timing needs no offset.</summary>
    internal static bool HasOwnTiming() => true;
}

/// <summary>Where the pointer is in screen pixels: the mouse, or in a replay its frame's place on the playfield.</summary>
internal sealed class PointerState
{
    internal Vector2 Position
    {
        get
        {
            ReplayFrame frame = InputManager.CurrentFrame;
            return frame == null ? InputState.GetMousePosition() : DisplayInfo.Playfield.ToScreen(new Vector2(frame.MouseX, frame.MouseY));
        }
    }
}

/// <summary>A pen tablet's input; its timing is offset by the setting.</summary>
internal sealed class TabletInput
{
}

internal static partial class InputState
{
    /// <summary>Buttons held (the cursor mode's judging sets them): any, now, the frame before, now.</summary>
    internal static bool ButtonHeld;
    internal static MouseButtons HeldButtons, PreviousButtons, CurrentButtons;
}

internal static partial class DisplayInfo
{
    /// <summary>The smoke key lays a trail.</summary>
    internal static bool SmokeEnabled = true;
    internal static bool TrackStatistics;
    /// <summary>Nothing of the playfield is drawn (a screenshot of the HUD alone).</summary>
    internal static bool PlayfieldHidden;

    internal static double FrameTime => ElapsedTime;
}

internal static partial class GameClock
{
    private static int lastReadTime;
    private static string slideSound;

    /// <summary>The clock went back since the last time this was asked (a seek).</summary>
    internal static bool WentBack()
    {
        bool back = CurrentTime < lastReadTime;
        lastReadTime = CurrentTime;
        return back;
    }

    /// <summary>The play's speed in frames of 60 a second: the score of a hit scales with it.</summary>
    internal static double GetSpeedFactor() => 60 * GameContext2.GetClockRate();

    internal static void PlaySliderTick(SampleInfo sample, float pan) => PlaySound(null, sample.Set.ToString().ToLowerInvariant() + "-slidertick", sample.Volume / 100f, false);

    /// <summary>Starts the slide sound of <paramref name="sound"/> unless it plays already; the stand-in plays it once.</summary>
    internal static void PlaySlideSound(HitSoundSet sound, SampleSet set, SampleSet addition, bool layered, float pan)
    {
        string name = (set == SampleSet.None ? CurrentSampleSet : set).ToString().ToLowerInvariant() + "-sliderslide";
        if (slideSound == name)
            return;
        slideSound = name;
        PlaySound(null, name, SampleVolume / 100f, false);
    }

    internal static void StopSlideSound() => slideSound = null;
}

internal sealed partial class SampleInfo
{
    internal SampleInfo(HitSoundSet sound, SampleSet set, CustomSampleSet type, int volume, SampleSet additionSet) : this(sound, set, volume, (int)type, additionSet)
    {
    }

    internal static SampleInfo Create(HitSoundSet sound, SampleSet set, CustomSampleSet type, int volume, SampleSet additionSet) => new SampleInfo(sound, set, type, volume, additionSet);
}

internal static partial class ApiConstants
{
    internal static readonly BindableBool CursorCentreEnabled = new BindableBool("CursorCentre", false);
    /// <summary>Slider bodies are not drawn.</summary>
    internal static readonly BindableBool SliderBodiesHidden = new BindableBool("SliderBodiesHidden", false);
    /// <summary>The slider ball takes the combo colour.</summary>
    internal static readonly BindableBool SliderBallTint = new BindableBool("SliderBallTint", true);
    /// <summary>Slider bodies grow along their path as they fade in (in the editor only with the next setting).</summary>
    internal static readonly BindableBool SnakingSliders = new BindableBool("SnakingSliders", true);
    internal static readonly BindableBool SnakingSlidersInEditor = new BindableBool("SnakingSlidersInEditor", false);
    /// <summary>Tablet input offset, ms.</summary>
    internal static readonly Bindable<int> TabletOffset = new Bindable<int>("TabletOffset", 0);
}

internal static partial class ColorPalette
{
    /// <summary>The slider body renderer.</summary>
    internal static readonly SliderRenderer SliderRenderer = new SliderRenderer();

    /// <summary>The skin's colour of <paramref name="key"/>; transparent when the skin has none.</summary>
    internal static Color GetSkinColour(string key, bool fallback) => Current.Colours.TryGetValue(key ?? string.Empty, out Color colour) ? colour : Color.TransparentWhite;
}

/// <summary>Draws slider bodies into the bound render target: the renderer stand-in counts each segment's quad.</summary>
internal sealed class SliderRenderer
{
    internal bool DrawSegments(List<CurveSegment> segments, object shader, float radius, int comboIndex, Color colour)
    {
        foreach (CurveSegment segment in segments)
            osu.Graphics.Renderer.Draw(new System.Drawing.RectangleF(Math.Min(segment.Start.X, segment.End.X) - radius, Math.Min(segment.Start.Y, segment.End.Y) - radius, Math.Abs(segment.End.X - segment.Start.X) + radius * 2, Math.Abs(segment.End.Y - segment.Start.Y) + radius * 2), colour.A / 255f);
        return segments.Count > 0;
    }
}

/// <summary>Texture sizes as the graphics card takes them.</summary>
internal static class TextureSize
{
    /// <summary>The power of two at or above <paramref name="size"/>.</summary>
    internal static int NextPowerOfTwo(int size)
    {
        int power = 1;
        while (power < size)
            power <<= 1;
        return power;
    }
}

/// <summary>The renderer's state: whether sprites are batched.</summary>
internal static class RendererState
{
    internal static bool Batching = true;

    internal static void SetViewport(System.Drawing.Rectangle area) { }
    internal static void SetProjection(System.Drawing.Rectangle area) { }
}

/// <summary>A render target on a texture: while bound, drawing goes into the texture.</summary>
internal sealed class RenderTarget : IDisposable
{
    internal static int Bound;
    private readonly int texture;
    private int previous;

    internal RenderTarget(int texture, OpenTK.Graphics.ES20.RenderbufferInternalFormat depth)
    {
        this.texture = texture;
    }

    internal void Bind()
    {
        previous = Bound;
        Bound = texture;
    }

    public void Dispose() => Bound = previous;
}
