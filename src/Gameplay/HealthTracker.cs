using System;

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
    private readonly SpriteContainer layer;

    /// <summary>An empty gauge shown on <paramref name="layer"/> (none shown when null).</summary>
    internal HealthTracker(SpriteContainer layer)
    {
        this.layer = layer;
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

    internal void Set(double value) => current = Math.Max(0, Math.Min(Maximum, value));

    /// <summary>How full the gauge is, 0..1.</summary>
    internal float GetFill() => (float)(current / Maximum);

    internal double lxd() => GetCurrent();
    internal float lxj() => GetFill();
    internal void __na9dd8fac21e764db18453394(double value) => Set(value);
}
