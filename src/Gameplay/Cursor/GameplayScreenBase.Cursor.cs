using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common;

/// <summary>The play-screen members under the cursor mode's spellings.</summary>
internal abstract partial class GameplayScreenBase
{
    internal Sprite CursorSprite;
    /// <summary>Ms without moves, clicks or a near object.</summary>
    internal double IdleTime;
    internal Vector2 LastCursorPosition;
    /// <summary>Drawn over the cursor's centre when the setting asks for it.</summary>
    internal Texture OverlayTexture;
    /// <summary>Judgements a full play of the beatmap gives.</summary>
    internal int TotalHitCount;
    /// <summary>Scale the health that hits and combo ends give.</summary>
    internal double HealthGainMultiplier = 1, ComboHealthMultiplier = 1;

    internal ItemSettings Items => hitObjectManager;
    internal HealthTracker HealthBar => stageTiming;
    internal Player Player => context;
    internal ComboCounter ScoreProcessor => scoreCounter;

    /// <summary>The play's cursor, drawn over the play; the cursor mode moves it after the mouse (or the replay).</summary>
    internal void CreateCursor()
    {
        CursorSprite = new Sprite(TextureLoader.Load("cursor", TextureKind.Skin, null), Anchor.TopLeft, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, new Vector2(320, 240), 1, true, Microsoft.Xna.Framework.Graphics.Color.White);
        context.ForegroundLayer.Add(CursorSprite);
    }
}

internal sealed partial class HealthTracker
{
    internal double DrainRate { get => Rate; set => Rate = value; }
    internal void Drain(double amount) => Advance(amount);
    internal double CurrentHealth() => GetCurrent();
    internal double AccumulatedHealth() => GetTotal();
}

internal partial class ComboCounter
{
    internal void Reset(int value) => ResetTo(value);
    /// <summary>What the statistics of a play keep of it: the combo.</summary>
    internal int GetStatistic() => GetCombo();
}

internal abstract partial class ScoreBase
{
    /// <summary>What the statistics of a play keep of it: the total score.</summary>
    internal int GetStatistic() => GetTotalScore();
}

internal partial class Player
{
    /// <summary>The health drains now: the play is between its first object and its end, and not in a break.</summary>
    internal bool IsDraining
    {
        get
        {
            int time = GameClock.CurrentTime;
            List<HitObject> objects = Screen.hitObjectManager.HitObjects;
            return objects.Count > 0 && time >= objects[0].StartTime && time <= LastObjectEndTime && !Beatmap.Breaks.Exists(b => b.StartTime <= time && time < b.EndTime);
        }
    }

    internal SpriteContainer SpriteManager => BurstLayer;

    /// <summary>The end of the play's last object.</summary>
    internal int LastObjectEndTime => Screen.hitObjectManager.HitObjects.Count == 0 ? 0 : Screen.hitObjectManager.LastObject().EndTime;

    /// <summary>The health bar shows a hit as good and a miss as bad.</summary>
    internal void HandleHitResult(HitResult result) => UpdateHealthBar(result > 0);
}

/// <summary>A play whose statistics are kept.</summary>
internal sealed class StatisticsPlayer : Player
{
    internal int ScoreStatistic { get; set; }
    internal int HealthStatistic { get; set; }

    internal StatisticsPlayer(GameplayScreenBase screen, BeatmapSet beatmap) : base(screen, beatmap)
    {
    }
}

internal partial class HitContext
{
    /// <summary>Under judging in the play (the rate searches judge objects that are not).</summary>
    internal bool IsActive => GameClock.CurrentTime >= StartTime;
    internal double HealthAtHit { get => RecordedValue; set => RecordedValue = value; }
    internal bool NewCombo() => IsType(SampleVariant.NewCombo);
}

internal partial class GameContext2
{
    /// <summary>The cursor mode's plain manager instead of the standard one.</summary>
    internal static bool BasicController;
    /// <summary>Health drains at a quarter of the rate.</summary>
    internal static bool IsLowDrain;

    internal static bool UseBasicController() => BasicController;
}

internal static partial class AppState
{
    internal static BeatmapSet Current() => GetBeatmap();
}

internal partial class BeatmapSet
{
    internal int BeatmapVersion => GetData().Version;
}

/// <summary>Values between two points along an easing.</summary>
internal static class Interpolation
{
    /// <summary>The point at <paramref name="time"/> on the way from <paramref name="start"/> (at <paramref name="startTime"/>) to <paramref name="end"/>.</summary>
    internal static Vector2 ValueAt(Vector2 start, Vector2 end, double time, double startTime, double endTime, EasingType easing)
    {
        if (endTime <= startTime)
            return end;
        float t = (float)System.Math.Max(0, System.Math.Min(1, (time - startTime) / (endTime - startTime)));
        return Vector2.Lerp(start, end, Transformation.Ease(easing, t));
    }
}

/// <summary>Flag tests of the hit-object type bits.</summary>
internal static class SampleVariants
{
    internal static bool Has(SampleVariant value, SampleVariant flag) => (value & flag) != 0;
}
