internal sealed class ColourEventStep : bpy
{
    internal ColourEventStep(GameContext context, ContentDescriptor descriptor)
    : base(context, descriptor)
    {
this.adqd(UndoStepKind.EventColour);
    }

    internal override bool Initialize()
{
if(!this.adqk())
throw new ComponentBase.cca(StringTable.Get(-1423597176));

if(this.adqi())
this.zzc();

Frame frame = (Frame)this.adpx[0];

// The colour is captured here so that RestoreState can write it back.
this.savedColour = frame.Sprite.InitialColour;
this.acbt = frame.Sprite.Transformations.FindAll(delegate(Transformation transformation) {
return transformation.Type == AnimationType.Colour;
});
// Four fields of each colour transformation go into four lists in the same order, so one index
// reads all four together.
this.acbt.ForEach(delegate(Transformation transformation) {
    this.StartTimes.Add(transformation.StartTime);
    this.EndTimes.Add(transformation.EndTime);
    this.zza.Add(transformation.StartColour);
    this.zzb.Add(transformation.EndColour);
});

return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal override bool IsReady(){
return true;
}
internal override void RestoreState(RenderContext context)
{
base.RestoreState(context);
Frame frame = (Frame)this.adpx[0];

frame.Sprite.InitialColour = this.savedColour;
this.accb(frame);
}

private Microsoft.Xna.Framework.Graphics.Color savedColour;
}
