/// <summary>
/// A judgement of a hit object or of a part of it: a grade (Hit300/100/50, the key mode's grades), what it was
/// got on (ticks, rolls, swells) and additions (bits 1, 2, 4; large hits). Negative results are misses.
/// </summary>
internal enum HitResult
{
    None = 0,
    MuAddition = 1,
    KatuAddition = 2,
    GekiAddition = 4,
    SliderTick = 8,
    SliderRepeat = 64,
    SpinnerSpin = 32,
    Hit50 = 256,
    Hit100 = 512,
    Hit300 = 1024,
    Hit300Geki = Hit300 | GekiAddition,
    Hit100Partial = 2048,
    LargeHitFirst = 8192,
    LargeHitSecond = 16384,
    DrumRoll = 32768,
    LargeHitBoth = 65536,
    FruitTickTiny = 262144,
    Simulated = 524288,
    DenDenHit = 1048576,
    DenDenComplete = 2097152,
    ManiaPerfect = 1 << 24,
    ManiaGreat = 1 << 25,
    ManiaGood = 1 << 26,
    ManiaOk = 1 << 27,
    ManiaBad = 1 << 28,
    Miss = -131072,
    Break = -262144
}

/// <summary>Which hit windows judge an object.</summary>
internal enum JudgementKind
{
    Standard,
    Columns,
    Drum
}
