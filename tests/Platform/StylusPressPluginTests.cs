/*
 * Checks that StylusPressPlugin presses the state's button on StylusDown and releases it on
 * StylusUp, leaving StylusUsed set after the pen lifts, even with null arguments.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

public class StylusPressPluginTests
{
    [Fact]
    public void PenContactPressesAndLiftReleasesTheButton()
    {
        StylusInputState state = new StylusInputState();
        StylusPressPlugin plugin = new StylusPressPlugin(state);

        plugin.StylusDown(null, null);
        Assert.Equal(ButtonState.Pressed, state.ButtonState);
        Assert.True(state.StylusUsed);

        plugin.StylusUp(null, null);
        Assert.Equal(ButtonState.Released, state.ButtonState);
        Assert.True(state.StylusUsed);
    }
}
