namespace osu_common
{
    /// <summary>
    /// One hit object of a beatmap file: a line of its <c>[HitObjects]</c> section.
    /// </summary>
    internal class HitObject
    {
        internal const int Slider = 2, Spinner = 8, Hold = 128;
        internal const int Whistle = 2, Clap = 8;

        internal float X;
        internal int StartTime;
        /// <summary>Where a slider, spinner or hold ends; a plain note ends where it starts.</summary>
        internal int EndTime;
        /// <summary>The type bits (<see cref="Slider"/>, <see cref="Spinner"/>, <see cref="Hold"/>).</summary>
        internal int Type;
        /// <summary>The hit sound bits (<see cref="Whistle"/>, <see cref="Clap"/>).</summary>
        internal int HitSound;
        /// <summary>The key column in the key mode, set by its hit-object manager.</summary>
        internal int Column;

        internal bool IsType(int type) => (Type & type) != 0;
    }
}
