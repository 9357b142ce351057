/// <summary>Settings of the audio library, with its values.</summary>
internal enum ConfigKey
{
    Buffer = 0,
    FloatDsp = 24,
}
