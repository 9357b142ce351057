/// <summary>The match room (<see cref="MatchSetup"/>) under its hashed name, as sliders reach it: the match and the tag co-op colour.</summary>
internal static partial class cqe
{
    internal static MatchState CurrentMatch => MatchSetup.CurrentMatch;
    internal static Microsoft.Xna.Framework.Graphics.Color ahod => MatchSetup.TeamColourOverride;
}
