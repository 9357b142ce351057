/// <summary>
/// Orders keys by index, then by start time; the other fields never affect comparison.
/// </summary>
internal sealed class SortKey : System.Collections.Generic.IComparer<SortKey>, System.IComparable<SortKey>
{
    internal int index = 0;
    /// <summary>
    /// Only offset starts at -1; startTime and endTime start at 0.
    /// </summary>
    internal double startTime, endTime, offset = -1;
    internal bool enabled = true;
    internal double scale = 1;


    internal SortKey() { }

    /// <summary>
    /// Compares two SortKey.
    /// </summary>
    public int Compare(SortKey ccX, SortKey ccY)
    {
        // Swaps the arguments, so sorting with this comparer gives descending order: x.index 1 and
        // y.index 2 returns 1, which puts x after y.
        return ccY.CompareTo(ccX);
    }

    /// <summary>
    /// Compares this with another SortKey.
    /// </summary>
    public int CompareTo(SortKey cci)
    {
        if (cci.index < this.index)
            return 1;
        else if (cci.index > this.index)
            return -1;

        if (cci.startTime < this.startTime)
            return 1;
        else if (cci.startTime > this.startTime)
            return -1;

        return 0;
    }

    /// <summary>
    /// Clones this SortKey
    /// </summary>
    /// <returns>A copy of this instance.</returns>
    public SortKey Clone()
    {
        SortKey ci = new SortKey();
        ci.scale = this.scale;
        ci.offset = this.offset;
        ci.enabled = this.enabled;
        ci.startTime = this.startTime;
        ci.index = this.index;
        ci.endTime = this.endTime;
        return ci;
    }
}
