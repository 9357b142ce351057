using System.Collections.Generic;

/// <summary>
/// The editor's undo history. A change opens a step of its kind; the items handed in then (targets and what the
/// step keeps of them) go to that step, which reads its targets when it gets the first. The step is closed when
/// the next change begins or on undo, and kept if it holds a change. Undo restores the last step and keeps it
/// for redo.
/// </summary>
internal sealed class UndoHistory
{
    private readonly ViewContext context;
    private readonly RenderContext render = new RenderContext();
    private readonly List<ComponentBase> undoSteps = new List<ComponentBase>();
    private readonly List<ComponentBase> redoSteps = new List<ComponentBase>();
    private ComponentBase open;
    private StepRefresh flags;

    internal UndoHistory(ViewContext context)
    {
        this.context = context;
    }

    /// <summary>Begins a change: closes the open step and, given a kind, opens a step of it. Every caller passes null as the last argument.</summary>
    internal void BeginChange(StepRefresh flags, UndoStepKind? kind = null, bool? unused = null)
    {
        Close();
        this.flags = flags;
        if (kind != null)
            open = Create(kind.Value, default(ContentDescriptor));
    }

    /// <summary>Opens a step of <paramref name="kind"/> about <paramref name="descriptor"/> in the change begun.</summary>
    internal void OpenStep(UndoStepKind kind, ContentDescriptor descriptor)
    {
        Close();
        open = Create(kind, descriptor);
    }

    internal void AddToStep(Frame frame, bool unused) => Add(frame, frame);

    /// <summary>Hands the control point <paramref name="index"/> of <paramref name="slider"/> to the open step.</summary>
    internal void AddToStep(Slider slider, int index) => Add(slider, new ViewContext.ControlPointHandle(slider, index));

    /// <summary>Hands the slider's curve kind from before the change to the open step.</summary>
    internal void AddToStep(CurveType kind) => Add(null, kind);

    /// <summary>Records a change of <paramref name="kind"/> over <paramref name="targets"/>, read as they are now.</summary>
    internal void Record(UndoStepKind kind, ContentDescriptor descriptor, params object[] targets)
    {
        BeginChange(StepRefresh.AlwaysRepaint);
        OpenStep(kind, descriptor);
        foreach (object target in targets)
            open?.AddTarget(target);
        foreach (object target in targets)
            Add(target, target);
    }

    private void Add(object target, object item)
    {
        if (open == null)
            return;
        if (target != null)
        {
            open.AddTarget(target);
            open.Read();
        }
        open.AddItem(item);
    }

    /// <summary>Closes the open step, keeping it if it holds a change.</summary>
    internal void Close()
    {
        ComponentBase step = open;
        open = null;
        if (step == null)
            return;
        step.RegisterLists();
        if (step.StateLists.Exists(l => l != null && l.Count > 0) && (step.IsReady() || step.HasChanged()))
        {
            undoSteps.Add(step);
            redoSteps.Clear();
        }
    }

    internal bool Undo() => Move(undoSteps, redoSteps);

    internal bool Redo() => Move(redoSteps, undoSteps);

    private bool Move(List<ComponentBase> from, List<ComponentBase> to)
    {
        Close();
        if (from.Count == 0)
            return false;
        ComponentBase step = from[from.Count - 1];
        from.RemoveAt(from.Count - 1);
        step.RestoreState(render);
        to.Add(step);
        context.Editor.MarkChanged((step.Flags & StepRefresh.AlwaysRepaint) != 0);
        return true;
    }

    private ComponentBase Create(UndoStepKind kind, ContentDescriptor descriptor)
    {
        ComponentBase step = NewStep(kind, descriptor);
        if (step != null)
            step.Flags = flags;
        return step;
    }

    private ComponentBase NewStep(UndoStepKind kind, ContentDescriptor descriptor)
    {
        switch (kind)
        {
            case UndoStepKind.EventFade:
                return new FadeEventStep(context, descriptor);
            case UndoStepKind.EventColour:
                return new ColourEventStep(context, descriptor);
            case UndoStepKind.ControlPointAdd:
                return new ControlPointInsert(context, descriptor);
            case UndoStepKind.ControlPointMove:
                return new SliderPointTracker(context, descriptor);
            case UndoStepKind.HitObjectChange:
                return new HitObjectStep(context, descriptor);
            case UndoStepKind.HitSounds:
                return new SampleSetSync(context, descriptor);
            default:
                return null;
        }
    }
}
