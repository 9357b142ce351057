/*
 * Holds one difficulty result: the mods it was computed under, the skill objects used for it, and
 * the resulting star rating.
 */
using osu_common;

internal class DifficultyAttributes
{
    public Mods Mods;
    public DifficultyObject[] Skills;
    public double StarRating;

    public DifficultyAttributes()
    {

    }
    public DifficultyAttributes(Mods mods, DifficultyObject[] skills, double starRating) {
        Mods = mods;
        Skills = skills;
        StarRating = starRating;
    }
}
