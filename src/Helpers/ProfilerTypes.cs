/// <summary>The parts of a frame the profiler times.</summary>
internal enum FrameTimeType
{
    Input,
    Update,
    Draw
}

/// <summary>What the profiler counts within a frame.</summary>
internal enum CounterType
{
    TextureLoad
}

/// <summary>The stack sampler's loader; the profiler keeps a field of it, which nothing fills.</summary>
internal sealed class SrLoader
{
}
