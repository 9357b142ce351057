using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using HitObject = osu_common.HitObject;

/// <summary>
/// The editor as sliders and breaks reach it: its beatmap's cursor-mode manager, the tab shown, the selection of
/// the compose tab, snap and beat divisor, and the places between objects that breaks fit into.
/// </summary>
internal sealed partial class Editor
{
    /// <summary>The beatmap's objects as the cursor mode makes them.</summary>
    internal ItemSettings xep;
    internal alu xfi = alu.Compose;
    internal readonly EditorCompose xhf = new EditorCompose();
    internal static bool SnapEnabled = true;
    internal double BeatDivisor = 4;

    internal static bool xhw() => SnapEnabled;
    internal double xji() => BeatDivisor;

    internal List<Frame> Breaks => Beatmap.Breaks;

    /// <summary>The end of the last object before <paramref name="frame"/> and the start of the first after it.</summary>
    internal bool xlj(Frame frame, out int previousEnd, out int nextStart)
    {
        HitObject before = xep.HitObjects.FindLast(h => h.EndTime <= frame.StartTime);
        HitObject after = xep.HitObjects.Find(h => h.StartTime >= frame.EndTime);
        previousEnd = before?.EndTime ?? 0;
        nextStart = after?.StartTime ?? 0;
        return before != null && after != null;
    }

    /// <summary>Whether a break fits between <paramref name="start"/> and <paramref name="end"/>: its gaps and 50 ms between.</summary>
    internal bool xli(int start, int end, bool near) => end - start >= 200 + xep.ahzx + 50;

    /// <summary>Drops a break that does not fit.</summary>
    internal void xlv(Frame frame, bool updateDisplay) => Breaks.Remove(frame);

    /// <summary>Moves an object (a slider with its whole path), as a step of the undo history.</summary>
    internal void MoveObject(HitObjectBase h, Vector2 position)
    {
        History.Record(bux.HitObjectChange, ContentDescriptor.Default, h);
        h.SetPosition(position, false);
        MarkChanged(false);
    }

    /// <summary>Begins dragging a slider's control point: the drag is one step of the undo history, closed by the next change.</summary>
    internal void BeginPointDrag(Slider slider, int index)
    {
        History.pwg(ads.AlwaysRepaint, bux.ControlPointMove);
        History.pwj(slider, index);
    }

    internal void DragPoint(Slider slider, int index, Vector2 position)
    {
        slider.MoveControlPoint(position, index);
        History.pwj(slider, index);
        MarkChanged(false);
    }

    /// <summary>Reverses a slider's path, as a step of the undo history.</summary>
    internal void ReverseSlider(Slider slider)
    {
        History.Record(bux.HitObjectChange, ContentDescriptor.Default, slider);
        slider.ReverseCurve();
        MarkChanged(false);
    }

    /// <summary>Gives a slider the repeats that reach <paramref name="endTime"/>, as a step of the undo history.</summary>
    internal void FitRepeats(Slider slider, int endTime)
    {
        History.Record(bux.HitObjectChange, ContentDescriptor.Default, slider);
        slider.FitRepeatsToEnd(endTime);
        MarkChanged(false);
    }

    /// <summary>Adds (or with <paramref name="add"/> false toggles) a hit sound on an object, as a step of the undo history.</summary>
    internal void ApplyHitSound(HitObjectBase h, HitSoundSet sound, bool add)
    {
        History.Record(bux.HitSounds, ContentDescriptor.Default, h);
        h.ApplySamples(sound, add, false);
        MarkChanged(false);
    }
}

/// <summary>The compose tab: the objects selected.</summary>
internal sealed class EditorCompose
{
    internal IList Selection = new ArrayList();

    /// <summary>Selects the objects of <paramref name="objects"/>.</summary>
    internal void afcf(IList objects) => Selection = new ArrayList(objects);

    /// <summary>Selects nothing.</summary>
    internal void afdk() => Selection = new ArrayList();
}

/// <summary>The editor's tabs.</summary>
internal enum alu
{
    Compose,
    Design,
    Timing
}
