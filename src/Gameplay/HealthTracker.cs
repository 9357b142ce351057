using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A play's health gauge, 0 to 200: hits raise it, misses and the drain lower it. It also keeps the sum of all
/// it was raised by since its reset, and the drain rate the rate search found.
/// </summary>
internal sealed partial class HealthTracker
{
    internal const double Maximum = 200;

    /// <summary>Drain per ms of play.</summary>
    internal double Rate { get; set; }

    private double current;
    private double total;
    private readonly Sprite bar;

    /// <summary>An empty gauge shown as a bar at the top left of <paramref name="layer"/> (none shown when null).</summary>
    internal HealthTracker(SpriteContainer layer)
    {
        if (layer != null)
            layer.Add(bar = new Sprite(DisplayInfo.WhitePixel, new Vector2(10, 10), 0.95f, true, new Color(50, 205, 50)) { VectorScale = new Vector2(0, 8) });
    }

    /// <summary>A full gauge.</summary>
    internal static HealthTracker Full(SpriteContainer layer)
    {
        HealthTracker gauge = new HealthTracker(layer);
        gauge.Reset();
        return gauge;
    }

    /// <summary>Fills the gauge; the sum of gains starts again from the full gauge.</summary>
    internal void Reset()
    {
        current = total = Maximum;
    }

    /// <summary>Drains <paramref name="amount"/>.</summary>
    internal void Advance(double amount) => Set(current - amount);

    /// <summary>Raises by <paramref name="amount"/> (lowers when negative); gains add to the sum.</summary>
    internal void Increase(double amount)
    {
        if (amount > 0)
            total += amount;
        Set(current + amount);
    }

    internal double GetCurrent() => current;

    internal double GetTotal() => total;

    internal void Set(double value)
    {
        current = Math.Max(0, Math.Min(Maximum, value));
        if (bar != null)
            bar.VectorScale.X = DisplayInfo.Playfield.GetHealthBarX(GetFill()) - 10;
    }

    /// <summary>How full the gauge is, 0..1.</summary>
    internal float GetFill() => (float)(current / Maximum);

}
