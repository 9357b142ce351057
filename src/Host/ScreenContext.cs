/// <summary>What the mode switch hands to the screen it makes.</summary>
internal sealed class ScreenContext
{
}
