// Stand-in for the Tablet PC real-time stylus API (Microsoft.StylusInput, Microsoft.Ink.dll), written for this program: only the members the program uses.
using Microsoft.StylusInput.PluginData;

namespace Microsoft.StylusInput
{
    /// <summary>The notifications a plugin asks the stylus to send.</summary>
    [System.Flags]
    public enum DataInterestMask
    {
        StylusDown = 1,
        StylusUp = 2,
        StylusButtonDown = 4,
    }

    /// <summary>The stylus that sends notifications; the program only receives it as the sender.</summary>
    public sealed class RealTimeStylus
    {
    }

    /// <summary>A plugin that takes the stylus notifications off the pen thread.</summary>
    public interface IStylusAsyncPlugin
    {
        DataInterestMask DataInterest { get; }
        void StylusDown(RealTimeStylus sender, StylusDownData data);
        void StylusUp(RealTimeStylus sender, StylusUpData data);
        void TabletRemoved(RealTimeStylus sender, TabletRemovedData data);
        void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data);
        void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data);
        void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data);
        void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data);
        void StylusInRange(RealTimeStylus sender, StylusInRangeData data);
        void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data);
        void TabletAdded(RealTimeStylus sender, TabletAddedData data);
        void Error(RealTimeStylus sender, ErrorData data);
        void InAirPackets(RealTimeStylus sender, InAirPacketsData data);
        void Packets(RealTimeStylus sender, PacketsData data);
        void SystemGesture(RealTimeStylus sender, SystemGestureData data);
        void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data);
    }
}
