using System.Collections.Generic;
using osu_common;

/// <summary>A beatmap's hit objects in time order.</summary>
internal sealed class HitObjectList : List<HitObject>
{
    internal HitObject GetAt(int index) => this[index];
}
