using System;
using osu.GameplayElements.Events;

sealed class BreakEvent : Frame, IComparable<BreakEvent>
{
    /// <summary>
    /// A break that is not exact starts 200 after startTime and ends PreEmpt before endTime. For
    /// example, 1000–6000 with a PreEmpt of 500 becomes 1200–5500.
    /// </summary>
    internal BreakEvent(int startTime, int endTime, bool exact = true)
    {
        base.Kind = EventTypes.Break;
        if (!exact)
        {
            startTime += 200;
            endTime -= Editor.Instance.HitObjectManager.PreEmpt;
        }
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.HasEnd = true;
    }

    internal override void SetStartTime(int time)
    {
        this.StartTime = time;
    }

    internal override void SetEndTime(int time)
    {
        this.EndTime = time;
    }

    internal override bool IsSkippable()
    {
        return false;
    }

    internal override Frame Clone()
    {
        // Built as exact so the gaps are not applied a second time; the lock flags are copied by
        // hand.
        BreakEvent copy = new BreakEvent(this.StartTime, this.EndTime, true);
        copy.StartLocked = this.StartLocked;
        copy.EndLocked = this.EndLocked;
        return copy;
    }

    internal int GetStartDistance(int time)
    {
        return this.StartTime - time;
    }

    internal int GetEndDistance(int time)
    {
        return time - this.EndTime;
    }

    internal bool IsWithinStart(int time)
    {
        // True when time lies in [StartTime - 200, StartTime].
        return time <= this.StartTime && !(time < this.StartTime - 200);
    }

    internal bool IsWithinEnd(int time)
    {
        // True when the value lies in [EndTime, EndTime + PreEmpt].
        return time >= this.EndTime && !(time > this.EndTime + Editor.Instance.HitObjectManager.PreEmpt);
    }

    /// <summary>
    /// A locked start more than 200 after time keeps its place but is pulled in to at most 5000
    /// after time. For example, time 1000 and StartTime 8000 give 6000. Otherwise the start is unlocked
    /// and placed exactly 200 after time.
    /// </summary>
    internal void ClampStart(int time)
    {
        int distance = this.GetStartDistance(time);
        if (this.StartLocked && distance > 200)
        {
            if (distance > 5000)
            {
                this.SetStartTime(time + 5000);
            }
            return;
        }
        this.StartLocked = false;
        this.SetStartTime(time + 200);
    }

    /// <summary>
    /// Mirrors ClampStart: PreEmpt is the gap before time, and 5000 is the furthest a locked end may
    /// sit from it.
    /// </summary>
    internal void ClampEnd(int time)
    {
        int distance = this.GetEndDistance(time);
        if (this.EndLocked && distance > Editor.Instance.HitObjectManager.PreEmpt)
        {
            if (distance > 5000)
            {
                this.SetEndTime(time - 5000);
            }
            return;
        }
        this.EndLocked = false;
        this.SetEndTime(time - Editor.Instance.HitObjectManager.PreEmpt);
    }

    internal bool ApplyRange(int startTime, int endTime, bool forceShift)
    {
        this.ClampStart(startTime);
        this.ClampEnd(endTime);
        return this.TryAdjustRange(startTime, endTime, forceShift);
    }

    /// <summary>
    /// Nothing moves once GetLength() reaches 50. Otherwise the shortfall is
    /// taken from slack beyond the 200 gap at the start and beyond the PreEmpt gap at the end.
    /// forceShift takes from the start first; otherwise the end goes first.
    /// </summary>
    internal bool TryAdjustRange(int startTime, int endTime, bool forceShift)
    {
        if (this.GetLength() >= 50)
        {
            return true;
        }
        ItemSettings settings = Editor.Instance.HitObjectManager;
        int startDistance = this.GetStartDistance(startTime);
        int endDistance = this.GetEndDistance(endTime);
        int shortfall = 50 - this.GetLength();
        int slack;
        if (forceShift)
        {
            if (startDistance > 200)
            {
                slack = startDistance - 200;
                if (slack >= shortfall)
                {
                    // The lock stays only if slack is left over, that is, the start is not pushed
                    // onto its minimum gap.
                    this.StartLocked = (slack != shortfall);
                    this.SetStartTime(this.StartTime - shortfall);
                    return true;
                }
                this.StartLocked = false;
                this.SetStartTime(startTime + 200);
                shortfall -= slack;
            }
            // Here no end distance means failure at once, without the final clamp.
            if (endDistance <= 0)
            {
                return false;
            }
            slack = endDistance - settings.PreEmpt;
            if (slack >= shortfall)
            {
                this.EndLocked = (slack != shortfall);
                this.SetEndTime(this.EndTime + shortfall);
                return true;
            }
        }
        else
        {
            if (endDistance > settings.PreEmpt)
            {
                slack = endDistance - settings.PreEmpt;
                if (slack >= shortfall)
                {
                    this.EndLocked = (slack != shortfall);
                    this.SetEndTime(this.EndTime + shortfall);
                    return true;
                }
                this.EndLocked = false;
                this.SetEndTime(endTime - Editor.Instance.HitObjectManager.PreEmpt);
                shortfall -= slack;
            }
            slack = startDistance - 200;
            if (slack >= shortfall)
            {
                this.StartLocked = (slack != shortfall);
                this.SetStartTime(this.StartTime - shortfall);
                return true;
            }
        }
        // Neither side had enough slack. Both ends are re-clamped, and the result is true only if
        // the break still overlaps [startTime, endTime].
        this.ClampStart(startTime);
        this.ClampEnd(endTime);
        return this.StartTime <= endTime && !(this.EndTime < startTime);
    }

    internal bool TryDrag(bool preferEnd, bool updateDisplay)
    {
        return this.TryDragWithOptions(preferEnd, false, true, updateDisplay);
    }

    /// <summary>
    /// Throws when there is no editor. When FindGap or BreakFits fails, or the range cannot be fitted, RemoveBreak is
    /// called on this break and false is returned.
    /// </summary>
    internal bool TryDragWithOptions(bool preferEnd, bool lockToCurrent, bool near, bool updateDisplay)
    {
        Editor editor = Editor.Instance;
        if (editor == null)
        {
            throw new InvalidOperationException(StringTable.Get(-1423562745));
        }
        ItemSettings settings = editor.HitObjectManager;
        if (editor.CurrentTab == EditorTab.Compose)
        {
            editor.ComposeTab.SelectNone();
        }
        int gapStart;
        int gapEnd;
        bool result = editor.FindGap(this, out gapStart, out gapEnd);
        if (result)
        {
            result = editor.BreakFits(gapStart, gapEnd, near);
            if (result)
            {
                if (updateDisplay)
                {
                    editor.History.BeginChange(StepRefresh.AlwaysRepaint, null);
                    editor.History.OpenStep(UndoStepKind.IncludeChildren, ContentDescriptor.Alpha);
                    editor.History.AddToStep(this, false);
                }
                int defaultStart = gapStart + 200;
                int defaultEnd = gapEnd - settings.PreEmpt;
                // lockToCurrent keeps the current times and locks each side that differs from its
                // default gap. Otherwise unlocked sides snap to the defaults.
                if (lockToCurrent)
                {
                    this.StartLocked = (this.StartTime != defaultStart);
                    this.EndLocked = (this.EndTime != defaultEnd);
                }
                else
                {
                    if (!this.StartLocked)
                    {
                        this.SetStartTime(defaultStart);
                    }
                    if (!this.EndLocked)
                    {
                        this.SetEndTime(defaultEnd);
                    }
                }
                // The start is never left earlier than gapStart + 200, whatever its lock.
                if (this.StartTime < defaultStart)
                {
                    this.StartLocked = false;
                    this.SetStartTime(defaultStart);
                }
                if (this.GetLength() >= 0 && (this.EndTime > defaultEnd || defaultStart > this.EndTime))
                {
                    this.EndLocked = false;
                    this.SetEndTime(defaultEnd);
                }
                // preferEnd is inverted into forceShift, so preferring the end takes slack from
                // the end first.
                result = this.ApplyRange(gapStart, gapEnd, !preferEnd);
            }
        }
        if (!result)
        {
            editor.RemoveBreak(this, updateDisplay);
            return false;
        }
        return true;
    }

    public bool StartLocked;
    public bool EndLocked;

    /// <summary>
    /// Orders by start time only. A null other throws.
    /// </summary>
    public int CompareTo(BreakEvent other)
    {
        return this.StartTime.CompareTo(other.StartTime);
    }
}
