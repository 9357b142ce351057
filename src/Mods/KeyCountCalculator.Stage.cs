using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Skinning;
using osu_common;

/// <summary>
/// The key mode's stage: its columns side by side with their keys, its health gauge, its place on the screen.
/// Co-op splits the columns over two stages, the second one next to the first.
/// </summary>
internal partial class KeyCountCalculator : IEnumerable<KeyCountCalculator>
{
    internal const float ColumnWidth = 30;
    private static readonly string[] layouts = { "", " ", "FJ", "F J", "DFJK", "DF JK", "SDFJKL", "SDF JKL", "ASDFJKL;", "ASDF JKL;" };

    internal readonly List<StageColumn> Columns = new List<StageColumn>();
    internal readonly HealthTracker Timing = HealthTracker.Full(null);
    internal readonly StageSkin Skin = new StageSkin();
    private readonly float left;
    private KeyCountCalculator next;
    private float displayArea = 1;

    internal KeyCountCalculator(int keys, float left)
    {
        this.left = left;
        string layout = layouts[System.Math.Min(9, keys)];
        for (int i = 0; i < keys; i++)
            Columns.Add(new StageColumn(i, i < layout.Length ? KeyOf(layout[i]) : Keys.None));
    }

    private static Keys KeyOf(char c) => c == ' ' ? Keys.Space : c == ';' ? Keys.OemSemicolon : (Keys)c;

    /// <summary>The stages for <paramref name="keys"/> columns: two under co-op.</summary>
    internal static KeyCountCalculator Create(int keys, bool coop)
    {
        if (!coop)
            return new KeyCountCalculator(keys, 320 - keys * ColumnWidth / 2);
        KeyCountCalculator first = new KeyCountCalculator(keys / 2, 320 - keys * ColumnWidth / 2);
        first.next = new KeyCountCalculator(keys - keys / 2, first.GetRight());
        return first;
    }

    /// <summary>Keeps only the mods the key mode plays the beatmap with: a key-mode beatmap takes no key mods.</summary>
    internal static Mods FilterMods(BeatmapSet beatmap, Mods mods)
    {
        if (beatmap != null && beatmap.GetPlayMode() == PlayModes.OsuMania)
            mods &= ~(Mods.Key1 | Mods.Key2 | Mods.Key3 | Mods.Key4 | Mods.Key5 | Mods.Key6 | Mods.Key7 | Mods.Key8 | Mods.Key9 | Mods.KeyCoop);
        return mods;
    }

    internal float GetLeft() => left;
    internal float GetRight() => left + Columns.Count * ColumnWidth;
    internal float GetTop() => 0;
    internal float GetHitY() => 400 * displayArea;
    internal KeyCountCalculator GetNextStage() => next;
    internal bool IsShifted() => false;
    internal void UpdateBuffer() { }
    internal void Pause() { }
    internal void Resume() { }
    internal void SetDisplayArea(float percentage) => displayArea = percentage;

    public IEnumerator<KeyCountCalculator> GetEnumerator()
    {
        for (KeyCountCalculator stage = this; stage != null; stage = stage.next)
            yield return stage;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A column of the stage: its key, and its bit in a replay frame's column mask.</summary>
internal sealed class StageColumn
{
    internal readonly int Index;
    internal readonly Keys DefaultKey;
    internal Keys Key;

    internal StageColumn(int index, Keys key)
    {
        Index = index;
        DefaultKey = Key = key;
    }

    internal Keys GetKey() => Key;
    internal int GetFlag() => 1 << Index;
}

/// <summary>The stage's skin settings.</summary>
internal sealed class StageSkin
{
    internal ComboBurstStyle ComboBurstStyle = ComboBurstStyle.Right;
}
