/// <summary>A snapshot of a simulator's state, handed out by BaseSimulator.GetState.</summary>
public class StateSnapshot
{
}
