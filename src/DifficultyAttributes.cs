using osu_common;

/// <summary>
/// Result of a difficulty calculation: mods, skills and star rating.
/// </summary>
internal class DifficultyAttributes
{
    public Mods Mods;
    public DifficultyObject[] Skills;
    public double StarRating;

    public DifficultyAttributes()
    {

    }
    public DifficultyAttributes(Mods s, DifficultyObject[] scoreSkills, double starz) {
        Mods = s;
        Skills = scoreSkills;
        StarRating = starz;
    }
}
