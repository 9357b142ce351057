/// <summary>A channel's format, filled by BassInterop.GetChannelInfo.</summary>
public class StreamInfo
{
    public int freq;
    public int chans;
    public BassFlags flags;
}
