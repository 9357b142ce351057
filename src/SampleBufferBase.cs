/*
 * Keeps start and end values in lists that run alongside the base class's start and end times;
 * AddSample appends to all four together, and SyncBuffers matches each transformation to its
 * entries by position.
 */
using System.Collections.Generic;


internal abstract class SampleBufferBase : BufferSourceBase
{
    protected List<float> XValues;

    protected List<float> YValues;

    protected SampleBufferBase(ViewContext context, ContentDescriptor descriptor)
        : base(context, descriptor)
    {
    }

    /// <summary>
    /// XValues and YValues stay null until this runs, so call it before AddSample.
    /// </summary>
    protected void ResetBuffers()
    {
        ClearBuffers();
        XValues = new List<float>();
        YValues = new List<float>();
    }

    internal override void SyncBuffers(RenderContext context)
    {
        Frame frame = (Frame)this.Frames[0];
        int index = 0;
        // The i-th transformation pairs with the i-th entry of all four lists, so their order must
        // match.
        foreach (Transformation transformation in this.Transformations)
        {
            ListHelper.SyncElement<float>(this.XValues, index, ref transformation.StartValue);
            ListHelper.SyncElement<float>(this.YValues, index, ref transformation.EndValue);
            ListHelper.SyncElement<int>(this.StartTimes, index, ref transformation.StartTime);
            ListHelper.SyncElement<int>(this.EndTimes, index, ref transformation.EndTime);
            index++;
        }
    }

    /// <summary>
    /// Appending to all four lists at once keeps their lengths equal.
    /// </summary>
    protected void AddSample(Transformation transformation)
    {
        this.StartTimes.Add(transformation.StartTime);
        this.EndTimes.Add(transformation.EndTime);
        this.XValues.Add(transformation.StartValue);
        this.YValues.Add(transformation.EndValue);
    }
}
