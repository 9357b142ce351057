/// <summary>The rules of the play mode a beatmap is played in.</summary>
internal partial class Ruleset
{
}
