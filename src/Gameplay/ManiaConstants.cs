namespace osu_gameplay
{
    /// <summary>The key mode's fixed sizes and times.</summary>
    internal static class ManiaConstants
    {
        /// <summary>The stage's height in units.</summary>
        internal const int PlayfieldHeight = 480;

        /// <summary>A held note gives a combo tick this often, in ms.</summary>
        internal const int HoldTickInterval = 100;
    }
}

namespace osu.Graphics.Skinning
{
    /// <summary>Which side of the stages a combo burst shows on.</summary>
    internal enum ComboBurstStyle
    {
        Left,
        Right,
        Both
    }
}
