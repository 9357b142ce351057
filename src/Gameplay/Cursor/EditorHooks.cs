using System.Collections.Generic;
using osu_common;

/// <summary>The multiplayer room as sliders reach it: the match and the tag co-op colour.</summary>
internal static partial class cqe
{
    internal static MatchInfo CurrentMatch;
    internal static Microsoft.Xna.Framework.Graphics.Color ahod = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

    internal sealed class MatchInfo
    {
        internal MatchTeamTypes matchTeamType;
    }
}
