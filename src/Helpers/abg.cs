/// <summary>The two halves of a channel level as the audio library packs it: left in the low word, right in the high word.</summary>
internal static class abg
{
    internal static int lvx(int level) => level & 0xFFFF;

    internal static int lvh(int level) => (level >> 16) & 0xFFFF;
}
