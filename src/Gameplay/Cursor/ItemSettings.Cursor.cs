using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

/// <summary>The hit-object manager's members for the cursor mode and its sliders.</summary>
internal partial class ItemSettings
{
    /// <summary>How long an object takes to fade in, from its pre-empt on.</summary>
    internal int FadeIn = 400;
    /// <summary>The circles' radius in playfield units.</summary>
    internal float CircleRadius = 32;
    internal int ModBits;
    /// <summary>The distance between slider ticks at the base velocity.</summary>
    internal double BaseTickDistance = 100;
    /// <summary>Sliders of at least this duration are kept in <see cref="LongSliders"/>.</summary>
    internal double LongSliderDuration = 10000;
    internal readonly List<Slider> LongSliders = new List<Slider>();
    /// <summary>Long sliders left; a slider that gets shorter counts it down, and at 0 the list is cleared.</summary>
    internal int LongSliderCount;

    /// <summary>How long objects fade out after their end, and fade in over.</summary>
    internal const double FadeOutTime = 240, FadeInTime = 400;

    /// <summary>Tells of every edge sound of a slider that plays.</summary>
    internal static event Action<SampleInfo> SamplePlayed;

    internal List<Color> ComboColours => comboColours;

    private readonly List<Color> comboColours = new List<Color> { new Color(255, 192, 0), new Color(0, 202, 0), new Color(18, 124, 255), new Color(242, 24, 57) };

    /// <summary>Slider velocity at <paramref name="time"/> in playfield units a second.</summary>
    internal double GetVelocity(int time) => 100 * Data.SliderMultiplier * 1000 / Data.GetBeatLength(time, true);

    internal void AddLongSlider(Slider slider, bool add)
    {
        if (!LongSliders.Contains(slider))
            LongSliders.Add(slider);
        LongSliderCount = LongSliders.Count;
    }

    internal void ClearLongSliders() => LongSliders.Clear();

    internal static void OnSamplePlayed(SampleInfo sample) => SamplePlayed?.Invoke(sample);

    /// <summary>A span of real time as clock time under the play's speed mods.</summary>
    internal static double ScaleDuration(double duration) => duration * GameContext2.GetClockRate(ModUtils.ActiveMods);

    internal static double UnscaleDuration(double duration) => UnscaleDuration(duration, ModUtils.ActiveMods);

    internal static double UnscaleDuration(double duration, Mods mods) => duration / GameContext2.GetClockRate(mods);

    /// <summary>The playfield was laid out anew: slider bodies, drawn at the old scale, are drawn again.</summary>
    internal static void Refresh(bool force)
    {
        ItemSettings current = (DisplayInfo.Screen as GameplayScreenBase)?.hitObjectManager;
        current?.HitObjects.ForEach(h => (h as Slider)?.ClearCache());
    }
}
