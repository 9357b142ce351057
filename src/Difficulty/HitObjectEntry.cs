using System;
using System.Collections.Generic;
using osu_common;

/// <summary>
/// A drum-mode object as the drum skill sees it. Each entry puts itself in the list of its kind: rolls (drum rolls and
/// swells), notes, and notes that change the rhythm.
/// </summary>
internal sealed class HitObjectEntry : HitObjectPair
{
    /// <summary>A drum roll or swell: mashed, not hit in colour or rhythm.</summary>
    internal readonly bool IsRoll;
    /// <summary>A rim hit (whistle or clap); otherwise a centre hit.</summary>
    internal readonly bool IsRim;
    /// <summary>The note before this one, rolls left out; null for the first.</summary>
    internal readonly HitObjectEntry PreviousNote;
    /// <summary>For a change of the gap between objects: 0.3, or 0.15 right after another change.</summary>
    internal readonly double RhythmBonus;
    /// <summary>For a change of colour; set by <see cref="TournamentModeBeatmapSetter"/>.</summary>
    internal double ColourBonus;

    /// <param name="all">The entries before this one; <paramref name="index"/> is this entry's place after them.</param>
    internal HitObjectEntry(HitObject current, HitObject previous, HitObject beforePrevious, double timeScale, List<HitObjectPair> all,
        List<HitObjectEntry> rhythmChanges, List<HitObjectEntry> notes, List<HitObjectEntry> rolls, int index)
        : base(current, previous, timeScale)
    {
        IsRoll = current.IsType(HitObject.Slider | HitObject.Spinner);
        IsRim = (current.HitSound & (HitObject.Whistle | HitObject.Clap)) != 0;
        if (IsRoll)
        {
            rolls.Add(this);
            return;
        }
        PreviousNote = notes.Count > 0 ? notes[notes.Count - 1] : null;
        notes.Add(this);

        // A gap within a tenth of the gap before it keeps the rhythm; a note right after a roll starts a new one.
        bool afterRoll = index > 0 && rolls.Count > 0 && all[index - 1] == rolls[rolls.Count - 1];
        if (afterRoll || Math.Abs(DeltaTime / Gap(previous, beforePrevious, timeScale) - 1) < 0.1)
            return;
        RhythmBonus = index > 0 && rhythmChanges.Count > 0 && all[index - 1] == rhythmChanges[rhythmChanges.Count - 1] ? 0.15 : 0.3;
        rhythmChanges.Add(this);
    }
}
