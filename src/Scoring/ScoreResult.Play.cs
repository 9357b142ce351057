internal sealed partial class ScoreResult
{
    internal override void Reset(bool keepReplay)
    {
        base.Reset(keepReplay);
        // The base reset runs first, and then rawAccuracy is cleared as well.
        rawAccuracy = 0;
    }
}
