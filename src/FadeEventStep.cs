internal sealed class FadeEventStep : SampleBufferBase
{
    internal FadeEventStep(GameContext context, ContentDescriptor descriptor)
    : base(context, descriptor)
    {
this.adqd(UndoStepKind.EventFade);
    }

    internal override bool Initialize()
{
if(!this.adqk())
throw new ComponentBase.cca(StringTable.Get(-1423597176));

if(this.adqi())
this.ResetBuffers();

// Only the first entry of adpx is read, and it must be a Frame or the cast throws.
Frame frame = (Frame)this.adpx[0];

this.savedFade = frame.Sprite.Alpha;
// Only fade transformations are kept, and each one is handed to AddSample.
this.acbt = frame.Sprite.Transformations.FindAll(delegate(Transformation transformation) {
return transformation.Type == AnimationType.Fade;
});
this.acbt.ForEach(this.AddSample);

return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal override bool IsReady(){
return true;
}
internal override void SyncBuffers(RenderContext context)
{
base.SyncBuffers(context);
Frame frame = (Frame)this.adpx[0];

// The fade value captured in Initialize is written back after the base sync has run.
frame.Sprite.Alpha = this.savedFade;
this.accb(frame);
}

private float savedFade;
}
