/// <summary>The game's global state.</summary>
internal partial class GameContext2
{
    /// <summary>Set when the program ends: worker threads park and stop.</summary>
    internal static bool QuitThreads;
}
