/// <summary>The two halves of a channel level as the audio library packs it: left in the low word, right in the high word.</summary>
internal static class ChannelLevel
{
    internal static int Left(int level) => level & 0xFFFF;

    internal static int Right(int level) => (level >> 16) & 0xFFFF;
}
