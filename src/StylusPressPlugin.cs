/// <summary>
/// Turns real-time stylus contact into an XNA-style button state so stylus taps can be read like a
/// mouse button. The stylus framework calls StylusDown and StylusUp, which write to the shared
/// input-state object given to the constructor. Contact sets the button to Pressed and lifting sets
/// it to Released. StylusUsed is set on contact and never cleared here. The remaining interface
/// callbacks do nothing.
/// </summary>
internal sealed class StylusPressPlugin : Microsoft.StylusInput.IStylusAsyncPlugin
{
	private StylusInputState state;

	internal StylusPressPlugin(StylusInputState inputState)
	{
		this.state = inputState;
	}

	/// <summary>
	/// RealTimeStylus only sends the notifications flagged in this mask, so the empty handlers
	/// below still satisfy the interface without receiving data.
	/// </summary>
	public Microsoft.StylusInput.DataInterestMask DataInterest
	{
		get
		{
			return Microsoft.StylusInput.DataInterestMask.StylusDown | Microsoft.StylusInput.DataInterestMask.StylusUp | Microsoft.StylusInput.DataInterestMask.StylusButtonDown;
		}
	}

	/// <summary>
	/// Nothing in this class sets StylusUsed back to false, so after the first contact it stays
	/// true.
	/// </summary>
	public void StylusDown(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusDownData data)
	{
		state.StylusUsed = true;
		state.ButtonState = Microsoft.Xna.Framework.Input.ButtonState.Pressed;
	}

	/// <summary>
	/// Only the button state changes on lift.
	/// </summary>
	public void StylusUp(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusUpData data)
	{
		this.state.ButtonState = Microsoft.Xna.Framework.Input.ButtonState.Released;
	}

	public void TabletRemoved(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.TabletRemovedData data)
	{
	}

	public void CustomStylusDataAdded(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.CustomStylusData data)
	{
	}

	public void RealTimeStylusDisabled(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.RealTimeStylusDisabledData data)
	{
	}

	public void StylusOutOfRange(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusOutOfRangeData data)
	{
	}

	public void StylusButtonUp(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusButtonUpData data)
	{
	}

	public void StylusInRange(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusInRangeData data)
	{
	}

	public void RealTimeStylusEnabled(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.RealTimeStylusEnabledData data)
	{
	}

	public void TabletAdded(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.TabletAddedData data)
	{
	}

	public void Error(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.ErrorData data)
	{
	}

	public void InAirPackets(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.InAirPacketsData data)
	{
	}

	public void Packets(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.PacketsData data)
	{
	}

	public void SystemGesture(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.SystemGestureData data)
	{
	}

	/// <summary>
	/// Although DataInterest requests this notification, it records nothing, so a barrel-button
	/// press leaves the shared state unchanged.
	/// </summary>
	public void StylusButtonDown(Microsoft.StylusInput.RealTimeStylus sender, Microsoft.StylusInput.PluginData.StylusButtonDownData data)
	{
	}
}
