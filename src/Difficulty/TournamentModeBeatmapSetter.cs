using System.Collections.Generic;

/// <summary>
/// Sets the colour bonus of the drum-mode entries. Notes of one colour in a row make a run; the first note of a new
/// run gets 0.5 when the run just ended is not as long as the run before it (the pattern changes), else 0.25.
/// </summary>
internal static class TournamentModeBeatmapSetter
{
    internal static void SetBeatmapDifficulty(List<HitObjectPair> entries)
    {
        int run = 0, runBefore = 0;
        foreach (HitObjectEntry entry in entries)
        {
            if (entry.IsRoll)
                continue;
            if (entry.PreviousNote != null && entry.IsRim != entry.PreviousNote.IsRim)
            {
                entry.ColourBonus = run == runBefore ? 0.25 : 0.5;
                runBefore = run;
                run = 0;
            }
            run++;
        }
    }
}
