/*
 * Scores hits and handles failure for a mode whose rate is always zero and whose Reset does
 * nothing. OnJudgement treats a negative result as a miss: with NoFail it zeroes the combo and
 * counts a miss, otherwise it fails the play. Other results raise combo and max combo, add the
 * object's weight to raw accuracy, and award 300, 100 or 50 points with a matching counter.
 */
using System;

internal sealed class ScoreJudgement : CursorTrail
{
    public ScoreJudgement(GameContext2 context)
    : base(context)
    {
    }

    internal override double ComputeRate()
{
return 0d;
}

    internal override void Reset()
{
}

    internal override void CheckFailure()
{
// After the clock has ended and passed the last object's end time, the sample is played on every
// call, before the base check runs.
if(GameClock.HasEnded && GameClock.CurrentTime > this.context.LastObjectEndTime)
GameClock.PlaySample(StringTable.Get(-1423574052), 100, (TextureKind)3);

base.CheckFailure();
}

    internal override void OnJudgement(HitResult result, HitContext context)
{
// Only positive results are masked, so the switch sees only the bits kept by the mask; negative
// results are handled by the next block.
HitResult maskedResult = result;

if((int) maskedResult > 0)
{
    maskedResult &= (HitResult)520095494;
}

if((int) result < 0)
{
    if(((int) ModUtils.ActiveMods & (int) osu_common.Mods.NoFail) > 0)
    {
    this.scoreCounter.ResetTo(0);
    this.score.CurrentCombo = 0;
    this.score.countMiss++;
    return;
    }

    this.context.Fail();
    return;
}

ScoreBase score = this.score;
int previousMaxCombo = score.maxCombo;
int combo = this.scoreCounter.GetCombo() + 1;
this.scoreCounter.ResetTo(combo);
score.maxCombo = Math.Max(previousMaxCombo, combo);
this.score.CurrentCombo = (ushort)this.scoreCounter.GetCombo();
ScoreResult scoreResult = (object)this.score as ScoreResult;

float weight = ((TargetCircle)(object)context).Weight;
scoreResult.rawAccuracy = scoreResult.rawAccuracy + weight;

int points = 0;

// A masked value not listed leaves points at 0 and changes no counter, although combo and accuracy
// have already been raised.
switch(maskedResult)
{
    case HitResult.Hit300:
    case (HitResult)1025:
    case (HitResult)1026:
    case HitResult.Hit300Geki:
        points = 300;
        this.score.count300++;
        break;
    case HitResult.Hit100:
    case (HitResult)513:
    case (HitResult)514:
        points = 100;
        this.score.count100++;
        break;
    case HitResult.Hit50:
        points = 50;
        this.score.count50++;
        break;
}

context.Points = points;
ScoreBase total = this.score;
// For example, weight 1, 300 points and GetSpeedFactor() of 60 add 150. The int cast truncates any fraction.
total.SetTotalScore(total.GetTotalScore() + (int)(weight * points * GameClock.GetSpeedFactor() / 120d));
}
}
