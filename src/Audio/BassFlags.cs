using System;

/// <summary>Channel flags, with the audio library's values.</summary>
[Flags]
public enum BassFlags
{
    Invalid = -1,
    Default = 0,
    Byte = 1,
    Mono = 2,
    Float = 256,
    AutoFree = 0x40000,
    Decode = 0x200000,
}
