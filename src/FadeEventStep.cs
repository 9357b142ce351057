/// <summary>
/// Records an undo step for a frame's fade animation. Initialize requires a target, resets the
/// buffers on the first read, saves the sprite's alpha and passes each fade transformation to
/// AddSample. SyncBuffers runs the base sync, then writes the saved alpha back to the sprite and
/// reports the frame as changed.
/// </summary>
internal sealed class FadeEventStep : SampleBufferBase
{
    internal FadeEventStep(ViewContext context, ContentDescriptor descriptor)
    : base(context, descriptor)
    {
this.SetKind(UndoStepKind.EventFade);
    }

    internal override bool Initialize()
{
if(!this.HasTarget())
throw new ComponentBase.StepException(StringTable.Get(-1423597176));

if(this.IsFirstRead())
this.ResetBuffers();

// Only the first entry of Targets is read, and it must be a Frame or the cast throws.
Frame frame = (Frame)this.Targets[0];

this.savedFade = frame.Sprite.Alpha;
this.Transformations = frame.Sprite.Transformations.FindAll(delegate(Transformation transformation) {
return transformation.Type == AnimationType.Fade;
});
this.Transformations.ForEach(this.AddSample);

return true;
}

internal override bool IsReady(){
return true;
}
internal override void SyncBuffers(RenderContext context)
{
base.SyncBuffers(context);
Frame frame = (Frame)this.Targets[0];

frame.Sprite.Alpha = this.savedFade;
this.NotifyChanged(frame);
}

private float savedFade;
}
