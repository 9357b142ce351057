/// <summary>
/// Records an undo step for a frame's colour animation. Initialize requires a target, resets the
/// colour buffers on the first read, saves the sprite's initial colour, and copies the start and
/// end times and colours of each colour transformation into four parallel buffers. RestoreState
/// runs the base restore, then writes the saved initial colour back to the sprite and reports the
/// frame as changed.
/// </summary>
internal sealed class ColourEventStep : ColourBufferBase
{
    internal ColourEventStep(ViewContext context, ContentDescriptor descriptor)
    : base(context, descriptor)
    {
this.SetKind(UndoStepKind.EventColour);
    }

    internal override bool Initialize()
{
if(!this.HasTarget())
throw new ComponentBase.StepException(StringTable.Get(-1423597176));

if(this.IsFirstRead())
this.ResetColourBuffers();

Frame frame = (Frame)this.Targets[0];

this.savedColour = frame.Sprite.InitialColour;
this.Transformations = frame.Sprite.Transformations.FindAll(delegate(Transformation transformation) {
return transformation.Type == AnimationType.Colour;
});
this.Transformations.ForEach(delegate(Transformation transformation) {
    this.StartTimes.Add(transformation.StartTime);
    this.EndTimes.Add(transformation.EndTime);
    this.StartColours.Add(transformation.StartColour);
    this.EndColours.Add(transformation.EndColour);
});

return true;
}

internal override bool IsReady(){
return true;
}
internal override void RestoreState(RenderContext context)
{
base.RestoreState(context);
Frame frame = (Frame)this.Targets[0];

frame.Sprite.InitialColour = this.savedColour;
this.NotifyChanged(frame);
}

private Microsoft.Xna.Framework.Graphics.Color savedColour;
}
