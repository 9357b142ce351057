/// <summary>A score's grade, best first; the H grades are X and S with Hidden or Flashlight.</summary>
internal enum ScoreRank
{
    XH,
    SH,
    X,
    S,
    A,
    B,
    C,
    D
}
