using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>What a point of a slider's path is to the judging.</summary>
internal enum SliderEventKind
{
    Tick = 0,
    Head = 2,
    Tail = 3,
    Repeat = 4
}

/// <summary>One judged point of a slider: its kind, span, place along the path (0 head .. 1 far end) and time.</summary>
internal sealed class SliderEvent
{
    internal SliderEventKind Kind;
    internal int SpanIndex;
    internal double SpanStartTime;
    internal double PathProgress;
    internal double Time;
}

/// <summary>The judged points of a slider.</summary>
internal static class SliderEvents
{
    /// <summary>
    /// The head, then per span its ticks every <paramref name="tickDistance"/> units from the head's end of the path
    /// (a tick closer than 10 ms of travel to the span's end is left out), the repeat at each span's end but the
    /// last, and the tail. A span back along the path meets the same tick places in reverse order.
    /// </summary>
    /// <param name="velocity">Path units per ms.</param>
    internal static IEnumerable<SliderEvent> Create(int startTime, double spanDuration, double velocity, double tickDistance, double length, int spans)
    {
        yield return new SliderEvent { Kind = SliderEventKind.Head, Time = startTime };
        double minimumGap = velocity * 10;
        for (int span = 0; span < spans; span++)
        {
            double spanStart = startTime + span * spanDuration;
            bool reversed = span % 2 == 1;
            List<double> places = new List<double>();
            for (double d = tickDistance; tickDistance > 0 && d < length - minimumGap; d += tickDistance)
                places.Add(d);
            if (reversed)
                places.Reverse();
            foreach (double d in places)
            {
                double travelled = reversed ? length - d : d;
                yield return new SliderEvent { Kind = SliderEventKind.Tick, SpanIndex = span, SpanStartTime = spanStart, PathProgress = d / length, Time = spanStart + travelled / velocity };
            }
            if (span < spans - 1)
                yield return new SliderEvent { Kind = SliderEventKind.Repeat, SpanIndex = span, SpanStartTime = spanStart, PathProgress = reversed ? 0 : 1, Time = spanStart + spanDuration };
        }
        yield return new SliderEvent { Kind = SliderEventKind.Tail, SpanIndex = spans - 1, SpanStartTime = startTime + (spans - 1) * spanDuration, PathProgress = spans % 2, Time = startTime + spans * spanDuration };
    }
}

/// <summary>A child object of a slider at a place on its path; its scalar is its time.</summary>
internal abstract class SliderChild : ScalarHolder
{
    protected SliderChild(Slider slider) : base(slider)
    {
    }

    internal void SetPosition(Vector2 position) { }
}

/// <summary>A tick of a slider.</summary>
internal sealed class SliderTickPoint : SliderChild
{
    internal SliderTickPoint(Slider slider) : base(slider)
    {
    }

    internal void SetSpanIndex(int span) { }
    internal void SetSpanStartTime(double spanStartTime) { }
}

/// <summary>The head of a slider.</summary>
internal sealed class SliderHeadPoint : SliderChild
{
    internal SliderHeadPoint(Slider slider) : base(slider)
    {
    }
}

/// <summary>The tail of a slider.</summary>
internal sealed class SliderTailPoint : SliderChild
{
    internal SliderTailPoint(Slider slider) : base(slider)
    {
    }

    internal void SetSpanIndex(int span) { }
}

/// <summary>A repeat (a span's end where the path turns back) of a slider.</summary>
internal sealed class SliderRepeatPoint : SliderChild
{
    internal SliderRepeatPoint(Slider slider) : base(slider)
    {
    }

    internal void SetSpanIndex(int span) { }
}
