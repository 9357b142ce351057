// Stand-in for the Tablet PC real-time stylus notification data (Microsoft.StylusInput.PluginData, Microsoft.Ink.dll), written for this program: the program reads none of their members.
namespace Microsoft.StylusInput.PluginData
{
    public sealed class StylusDownData { }
    public sealed class StylusUpData { }
    public sealed class StylusButtonDownData { }
    public sealed class StylusButtonUpData { }
    public sealed class StylusInRangeData { }
    public sealed class StylusOutOfRangeData { }
    public sealed class TabletAddedData { }
    public sealed class TabletRemovedData { }
    public sealed class CustomStylusData { }
    public sealed class RealTimeStylusEnabledData { }
    public sealed class RealTimeStylusDisabledData { }
    public sealed class ErrorData { }
    public sealed class InAirPacketsData { }
    public sealed class PacketsData { }
    public sealed class SystemGestureData { }
}
