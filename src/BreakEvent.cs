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
        base.syv = EventTypes.Break;
        if (!exact)
        {
            startTime += 200;
            endTime -= bhb.xem.xep.PreEmpt;
        }
        this.syt = startTime;
        this.sym = endTime;
        this.syr = true;
    }

    internal override void SetStartTime(int time)
    {
        this.syt = time;
    }

    internal override void SetEndTime(int time)
    {
        this.sym = time;
    }

    internal override bool IsSkippable()
    {
        return false;
    }

    internal override Frame Clone()
    {
        // Built as exact so the gaps are not applied a second time; the lock flags are copied by
        // hand.
        BreakEvent copy = new BreakEvent(this.syt, this.sym, true);
        copy.StartLocked = this.StartLocked;
        copy.EndLocked = this.EndLocked;
        return copy;
    }

    internal int GetStartDistance(int time)
    {
        return this.syt - time;
    }

    internal int GetEndDistance(int time)
    {
        return time - this.sym;
    }

    internal bool IsWithinStart(int time)
    {
        // True when time lies in [syt - 200, syt].
        return time <= this.syt && !(time < this.syt - 200);
    }

    internal bool IsWithinEnd(int index)
    {
        // True when the value lies in [sym, sym + PreEmpt].
        return index >= this.sym && !(index > this.sym + bhb.xem.xep.PreEmpt);
    }

    /// <summary>
    /// A locked start more than 200 after time keeps its place but is pulled in to at most 5000
    /// after time. For example, time 1000 and syt 8000 give 6000. Otherwise the start is unlocked
    /// and placed exactly 200 after time.
    /// </summary>
    internal void ClampStart(int time)
    {
        int num = this.GetStartDistance(time);
        if (this.StartLocked && num > 200)
        {
            if (num > 5000)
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
        int num = this.GetEndDistance(time);
        if (this.EndLocked && num > bhb.xem.xep.PreEmpt)
        {
            if (num > 5000)
            {
                this.SetEndTime(time - 5000);
            }
            return;
        }
        this.EndLocked = false;
        this.SetEndTime(time - bhb.xem.xep.PreEmpt);
    }

    internal bool ApplyRange(int startTime, int endTime, bool forceShift)
    {
        this.ClampStart(startTime);
        this.ClampEnd(endTime);
        return this.TryAdjustRange(startTime, endTime, forceShift);
    }

    /// <summary>
    /// Nothing moves once __nae6f8057b11c39d636989ef5() reaches 50. Otherwise the shortfall num3 is
    /// taken from slack beyond the 200 gap at the start and beyond the PreEmpt gap at the end.
    /// forceShift takes from the start first; otherwise the end goes first.
    /// </summary>
    internal bool TryAdjustRange(int startTime, int endTime, bool forceShift)
    {
        if (this.__nae6f8057b11c39d636989ef5() >= 50)
        {
            return true;
        }
        ItemSettings settings = bhb.xem.xep;
        int num = this.GetStartDistance(startTime);
        int num2 = this.GetEndDistance(endTime);
        int num3 = 50 - this.__nae6f8057b11c39d636989ef5();
        int num4;
        if (forceShift)
        {
            if (num > 200)
            {
                num4 = num - 200;
                if (num4 >= num3)
                {
                    // The lock stays only if slack is left over, that is, the start is not pushed
                    // onto its minimum gap.
                    this.StartLocked = (num4 != num3);
                    this.SetStartTime(this.syt - num3);
                    return true;
                }
                this.StartLocked = false;
                this.SetStartTime(startTime + 200);
                num3 -= num4;
            }
            // Here no end distance means failure at once, without the final clamp.
            if (num2 <= 0)
            {
                return false;
            }
            num4 = num2 - settings.PreEmpt;
            if (num4 >= num3)
            {
                this.EndLocked = (num4 != num3);
                this.SetEndTime(this.sym + num3);
                return true;
            }
        }
        else
        {
            if (num2 > settings.PreEmpt)
            {
                num4 = num2 - settings.PreEmpt;
                if (num4 >= num3)
                {
                    this.EndLocked = (num4 != num3);
                    this.SetEndTime(this.sym + num3);
                    return true;
                }
                this.EndLocked = false;
                this.SetEndTime(endTime - bhb.xem.xep.PreEmpt);
                num3 -= num4;
            }
            num4 = num - 200;
            if (num4 >= num3)
            {
                this.StartLocked = (num4 != num3);
                this.SetStartTime(this.syt - num3);
                return true;
            }
        }
        // Neither side had enough slack. Both ends are re-clamped, and the result is true only if
        // the break still overlaps [startTime, endTime].
        this.ClampStart(startTime);
        this.ClampEnd(endTime);
        return this.syt <= endTime && !(this.sym < startTime);
    }

    internal bool TryDrag(bool preferEnd, bool updateDisplay)
    {
        return this.TryDragWithOptions(preferEnd, false, true, updateDisplay);
    }

    /// <summary>
    /// Throws when there is no editor. When xlj or xli fails, or the range cannot be fitted, xlv is
    /// called on this break and false is returned.
    /// </summary>
    internal bool TryDragWithOptions(bool preferEnd, bool lockToCurrent, bool near, bool updateDisplay)
    {
        bhb editor = bhb.xem;
        if (editor == null)
        {
            throw new InvalidOperationException(StringTable.hzm(-1423562745));
        }
        ItemSettings settings = editor.xep;
        if (editor.xfi == alu.Compose)
        {
            editor.xhf.afdk();
        }
        int index;
        int num;
        bool result = editor.xlj(this, out index, out num);
        if (result)
        {
            result = editor.xli(index, num, near);
            if (result)
            {
                if (updateDisplay)
                {
                    editor.xeq.pwg(ads.AlwaysRepaint, null);
                    editor.xeq.pwf(bux.IncludeChildren, ContentDescriptor.Alpha);
                    editor.xeq.pwj(this, false);
                }
                int num2 = index + 200;
                int num3 = num - settings.PreEmpt;
                // lockToCurrent keeps the current times and locks each side that differs from its
                // default gap. Otherwise unlocked sides snap to the defaults.
                if (lockToCurrent)
                {
                    this.StartLocked = (this.syt != num2);
                    this.EndLocked = (this.sym != num3);
                }
                else
                {
                    if (!this.StartLocked)
                    {
                        this.SetStartTime(num2);
                    }
                    if (!this.EndLocked)
                    {
                        this.SetEndTime(num3);
                    }
                }
                // The start is never left earlier than index + 200, whatever its lock.
                if (this.syt < num2)
                {
                    this.StartLocked = false;
                    this.SetStartTime(num2);
                }
                if (this.__nae6f8057b11c39d636989ef5() >= 0 && (this.sym > num3 || num2 > this.sym))
                {
                    this.EndLocked = false;
                    this.SetEndTime(num3);
                }
                // preferEnd is inverted into forceShift, so preferring the end takes slack from
                // the end first.
                result = this.ApplyRange(index, num, !preferEnd);
            }
        }
        if (!result)
        {
            editor.xlv(this, updateDisplay);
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
        return this.syt.CompareTo(other.syt);
    }
}
