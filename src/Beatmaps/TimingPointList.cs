using System.Collections.Generic;

/// <summary>A beatmap's timing points in time order.</summary>
internal sealed class TimingPointList : List<TimingPoint>
{
    internal TimingPoint GetPoint(int index) => this[index];
}
