/*
 * Lists the four game modes. ScoreBase saves a mode as the byte of its position here, so
 * reordering the members would misread saved scores.
 */
namespace osu_common
{
    public enum PlayModes
    {
        Osu,
        Taiko,
        CatchTheBeat,
        OsuMania
    }
}
