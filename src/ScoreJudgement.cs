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
if(GameClock.rmd && GameClock.rkc > this.mqv.fie)
GameClock.rnp(StringTable.hzm(-1423574052), 100, (TextureKind)3);

base.CheckFailure();
}

    internal override void OnJudgement(HitResult result, HitContext context)
{
HitResult maskedResult = result;

// Only positive results are masked, so extra bits outside the mask don't stop a hit from matching
// a case. Negative results keep their value.
if((int) maskedResult > 0)
{
    maskedResult &= (HitResult)520095494;
}

if((int) result < 0)
{
    if(((int) ModUtils.ahau & (int) osu_common.Mods.NoFail) > 0)
    {
    this.mqq.__nd76b25141d5cfad0db0a5c96(0);
    this.mqr.zql = 0;
    this.mqr.zpj++;
    return;
    }

    this.mqv.fnx();
    return;
}

ScoreBase score = this.mqr;
int previousMaxCombo = score.zpq;
int combo = this.mqq.__nfb427bb36b41e72e78bead9f() + 1;
this.mqq.__nd76b25141d5cfad0db0a5c96(combo);
score.zpq = Math.Max(previousMaxCombo, combo);
this.mqr.zql = (ushort)this.mqq.__nfb427bb36b41e72e78bead9f();
ScoreResult scoreResult = (object)this.mqr as ScoreResult;

float weight = ((lk)(object)context).gyt;
// The weight is added for every non-negative result, even one that matches no case and scores 0.
scoreResult.rawAccuracy = scoreResult.rawAccuracy + weight;

int points = 0;

switch(maskedResult)
{
    case (HitResult)1024:
    case (HitResult)1025:
    case (HitResult)1026:
    case (HitResult)1028:
        points = 300;
        this.mqr.zpf++;
        break;
    case (HitResult)512:
    case (HitResult)513:
    case (HitResult)514:
        points = 100;
        this.mqr.zpe++;
        break;
    case (HitResult)256:
        points = 50;
        this.mqr.zpg++;
        break;
}

context.Points = points;
ScoreBase total = this.mqr;
// For example, weight 1, 300 points and rqc() of 60 add 150. The int cast truncates any fraction.
total.__nf297544f0de4e9a75f77ba0a(total.__na8c05666e52bc3f7892bfe2e() + (int)(weight * points * GameClock.rqc() / 120d));
}
}
