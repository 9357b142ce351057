using System.Collections.Generic;
using osu_common;

/// <summary>
/// A key-mode object as the key skill sees it: its column, and the gap since the last object in that column.
/// </summary>
internal sealed class HitObjectPairBuilder : HitObjectPair
{
    internal readonly int Column;
    /// <summary>Infinite when the column had no object before.</summary>
    internal readonly double ColumnGap = double.PositiveInfinity;

    /// <param name="all">The entries before this one; <paramref name="index"/> is this entry's place after them.</param>
    internal HitObjectPairBuilder(HitObject current, HitObject previous, double timeScale, List<HitObjectPair> all, int index, int column)
        : base(current, previous, timeScale)
    {
        Column = column;
        for (int i = index - 1; i >= 0; i--)
        {
            if (((HitObjectPairBuilder)all[i]).Column == column)
            {
                ColumnGap = StartTime - all[i].StartTime;
                break;
            }
        }
    }
}
