using System;
using System.Collections;
using System.Collections.Generic;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// One step of the editor's undo history: a change of a kind over its targets (hit objects or storyboard events),
/// holding what they were before it. <see cref="RestoreState"/> swaps the held state with the targets', so the
/// same call undoes the change and, called again, redoes it.
/// </summary>
public abstract class ComponentBase
{
    internal readonly ViewContext Context;

    /// <summary>How the editor is refreshed when the step is undone or redone.</summary>
    internal StepRefresh Flags;

    /// <summary>The targets, in the order they were handed in.</summary>
    internal readonly IList Targets = new ArrayList();

    /// <summary>The lists that hold the step's state; a step whose lists are all empty holds no change.</summary>
    internal readonly List<IList> StateLists = new List<IList>();

    private bool read;

    internal ComponentBase(ViewContext context, ContentDescriptor descriptor)
    {
        Context = context;
    }

    internal void SetKind(UndoStepKind kind) { }

    /// <summary>Whether the step has a target to read.</summary>
    internal bool HasTarget() => Targets.Count > 0;

    /// <summary>Whether the targets are read for the first time, so the step's lists are still to be made.</summary>
    internal bool IsFirstRead() => !read;

    /// <summary>The index of the first target.</summary>
    internal int FirstTargetIndex() => 0;

    /// <summary>Reads the targets as they are before the change.</summary>
    internal virtual bool Initialize() => true;

    /// <summary>Whether the step is kept without asking <see cref="HasChanged"/>.</summary>
    internal virtual bool IsReady() => false;

    internal virtual bool HasChanged() => true;

    internal virtual void RestoreState(RenderContext context)
    {
    }

    internal virtual void RegisterLists() => StateLists.Add(Targets);

    /// <summary>False: an item handed in again goes to <see cref="OnItemChanged"/> rather than being ignored.</summary>
    protected virtual bool ShouldTrackChanges() => true;

    protected virtual void OnItemAdded(object item)
    {
    }

    protected virtual void OnItemChanged(object item)
    {
    }

    internal void AddTarget(object target)
    {
        if (!Targets.Contains(target))
            Targets.Add(target);
    }

    /// <summary>Reads the targets handed in so far, once.</summary>
    internal void Read()
    {
        if (read)
            return;
        Initialize();
        read = true;
    }

    private readonly List<object> items = new List<object>();

    /// <summary>Hands an item of the change (a target, a control point, a curve kind) to the step; one handed in again is the one first handed in.</summary>
    internal void AddItem(object item)
    {
        int index = items.IndexOf(item);
        if (index < 0)
        {
            items.Add(item);
            OnItemAdded(item);
        }
        else if (!ShouldTrackChanges())
            OnItemChanged(items[index]);
    }

    public class StepException : Exception
    {
        public StepException(string message) : base(message)
        {
        }
    }
}

/// <summary>An undo step over a storyboard event's transformations: their start and end times beside them.</summary>
internal abstract class BufferSourceBase : ComponentBase
{
    internal List<Transformation> Transformations;
    internal List<int> StartTimes;
    internal List<int> EndTimes;

    internal BufferSourceBase(ViewContext context, ContentDescriptor descriptor) : base(context, descriptor)
    {
    }

    internal IList Frames => Targets;

    /// <summary>New lists for the times read next.</summary>
    internal void ClearBuffers()
    {
        StartTimes = new List<int>();
        EndTimes = new List<int>();
    }

    internal override void RegisterLists()
    {
        StateLists.Add(StartTimes);
        base.RegisterLists();
    }

    /// <summary>Tells the editor that the event changed.</summary>
    internal void NotifyChanged(Frame frame) => Context.Editor.MarkChanged(true);

    internal override void RestoreState(RenderContext context) => SyncBuffers(context);

    internal virtual void SyncBuffers(RenderContext context)
    {
    }
}

/// <summary>The colour counterpart of SampleBufferBase: start and end colours beside the times.</summary>
internal abstract class ColourBufferBase : BufferSourceBase
{
    internal List<Color> StartColours;
    internal List<Color> EndColours;

    protected ColourBufferBase(ViewContext context, ContentDescriptor descriptor) : base(context, descriptor)
    {
    }

    /// <summary>New lists for what is read next.</summary>
    internal void ResetColourBuffers()
    {
        ClearBuffers();
        StartColours = new List<Color>();
        EndColours = new List<Color>();
    }

    internal override void RestoreState(RenderContext context)
    {
        int i = 0;
        foreach (Transformation t in Transformations)
        {
            ListHelper.SyncElement(StartTimes, i, ref t.StartTime);
            ListHelper.SyncElement(EndTimes, i, ref t.EndTime);
            ListHelper.SyncElement(StartColours, i, ref t.StartColour);
            ListHelper.SyncElement(EndColours, i, ref t.EndColour);
            i++;
        }
    }
}

internal static class ListHelper
{
    /// <summary>Swaps element <paramref name="index"/> of <paramref name="list"/> (if it has one) with <paramref name="value"/>.</summary>
    internal static void SyncElement<T>(List<T> list, int index, ref T value)
    {
        if (index >= list.Count)
            return;
        T held = list[index];
        list[index] = value;
        value = held;
    }
}

/// <summary>What an undone or redone step is shown with; the renderer stand-in needs nothing from it.</summary>
internal sealed class RenderContext
{
}

/// <summary>What part of its targets a step is about.</summary>
internal enum ContentDescriptor
{
    Default,
    Alpha
}

/// <summary>The kinds of undo steps.</summary>
internal enum UndoStepKind
{
    IncludeChildren = 1,
    HitObjectChange = 2,
    HitSounds = 3,
    ControlPointAdd = 10,
    ControlPointMove = 12,
    EventFade = 27,
    EventColour = 29
}

/// <summary>How the editor is refreshed after a step of a change is undone or redone.</summary>
[Flags]
internal enum StepRefresh
{
    AlwaysRepaint = 1
}
