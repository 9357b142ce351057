using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using HitObject = osu_common.HitObject;

/// <summary>
/// The editor as sliders and breaks reach it: its beatmap's cursor-mode manager, the tab shown, the selection of
/// the compose tab, snap and beat divisor, and the places between objects that breaks fit into. In the compose tab a
/// press on a control point of the selected slider drags the point (with Ctrl held it inserts a point after the
/// nearest one), a press on an object shown now selects and moves it, a press elsewhere selects nothing; W, E and R
/// turn the selection's whistle, finish and clap on or off, Ctrl+G reverses the selected slider.
/// </summary>
internal sealed partial class Editor
{
    private Slider pointSlider;
    private int pointIndex = -1;
    private HitObjectBase moving;
    private Vector2 moveOffset;
    private bool moved;
    private bool wasDown;

    private void UpdateCompose()
    {
        bool down = InputState.LeftButton == ButtonState.Pressed;
        Vector2 mouse = DisplayInfo.Playfield.ToPlayfield(InputState.GetMousePosition());
        if (down && !wasDown && !Design.Panel.MouseInside)
            Press(mouse);
        else if (down && pointIndex >= 0)
            DragPoint(pointSlider, pointIndex, mouse);
        else if (down && moving != null && moving.Position != mouse - moveOffset)
        {
            // The first move of the press records the step: a press that only selects leaves none.
            if (moved)
                moving.SetPosition(mouse - moveOffset, false);
            else
                MoveObject(moving, mouse - moveOffset);
            moved = true;
        }
        else if (!down)
        {
            pointIndex = -1;
            moving = null;
        }
        wasDown = down;
    }

    private void Press(Vector2 mouse)
    {
        Slider slider = ComposeTab.Selection.Count == 1 ? ComposeTab.Selection[0] as Slider : null;
        List<float> distances = slider?.ControlPoints.ConvertAll(p => Vector2.Distance(p, mouse));
        if (slider != null && InputState.ControlPressed)
            slider.InsertControlPoint(distances.IndexOf(distances.Min()) + 1, mouse);
        else if (slider != null && distances.Min() < 8)
            BeginPointDrag(pointSlider = slider, pointIndex = distances.IndexOf(distances.Min()));
        else
        {
            moving = HitObjectManager.HitObjects.OfType<HitObjectBase>().LastOrDefault(h => h.IsVisible() && Vector2.Distance(h.Position, mouse) < HitObjectManager.CircleRadius);
            if (moving == null)
            {
                ComposeTab.SelectNone();
                return;
            }
            ComposeTab.Select(new[] { moving });
            moveOffset = mouse - moving.Position;
            moved = false;
        }
    }

    /// <summary>The compose tab's keys; true when the key was one of them.</summary>
    private bool HandleComposeKey(Keys key)
    {
        HitSoundSet sound = key == Keys.W ? HitSoundSet.Whistle : key == Keys.E ? HitSoundSet.Finish : key == Keys.R ? HitSoundSet.Clap : HitSoundSet.None;
        if (sound != HitSoundSet.None)
            foreach (HitObjectBase h in ComposeTab.Selection)
                ApplyHitSound(h, sound, (h.HitSoundFlags & sound) == 0);
        else if (key == Keys.G && InputState.ControlPressed && ComposeTab.Selection.Count == 1 && ComposeTab.Selection[0] is Slider slider)
            ReverseSlider(slider);
        else
            return false;
        return true;
    }

    /// <summary>The beatmap's objects as the cursor mode makes them.</summary>
    internal ItemSettings HitObjectManager;
    internal EditorTab CurrentTab = EditorTab.Compose;
    internal readonly EditorCompose ComposeTab = new EditorCompose();
    internal static bool SnapEnabled = true;
    internal double BeatDivisor = 4;


    internal List<Frame> Breaks => Beatmap.Breaks;

    /// <summary>The end of the last object before <paramref name="frame"/> and the start of the first after it.</summary>
    internal bool FindGap(Frame frame, out int previousEnd, out int nextStart)
    {
        HitObject before = HitObjectManager.HitObjects.FindLast(h => h.EndTime <= frame.StartTime);
        HitObject after = HitObjectManager.HitObjects.Find(h => h.StartTime >= frame.EndTime);
        previousEnd = before?.EndTime ?? 0;
        nextStart = after?.StartTime ?? 0;
        return before != null && after != null;
    }

    /// <summary>Whether a break fits between <paramref name="start"/> and <paramref name="end"/>: its gaps and 50 ms between.</summary>
    internal bool BreakFits(int start, int end, bool near) => end - start >= 200 + HitObjectManager.PreEmpt + 50;

    /// <summary>Drops a break that does not fit.</summary>
    internal void RemoveBreak(Frame frame, bool updateDisplay) => Breaks.Remove(frame);

    /// <summary>Moves an object (a slider with its whole path), as a step of the undo history.</summary>
    internal void MoveObject(HitObjectBase h, Vector2 position)
    {
        History.Record(UndoStepKind.HitObjectChange, ContentDescriptor.Default, h);
        h.SetPosition(position, false);
    }

    /// <summary>Begins dragging a slider's control point: the drag is one step of the undo history, closed by the next change.</summary>
    internal void BeginPointDrag(Slider slider, int index)
    {
        History.BeginChange(StepRefresh.AlwaysRepaint, UndoStepKind.ControlPointMove);
        History.AddToStep(slider, index);
    }

    internal void DragPoint(Slider slider, int index, Vector2 position)
    {
        slider.MoveControlPoint(position, index);
        History.AddToStep(slider, index);
    }

    /// <summary>Reverses a slider's path, as a step of the undo history.</summary>
    internal void ReverseSlider(Slider slider)
    {
        History.Record(UndoStepKind.HitObjectChange, ContentDescriptor.Default, slider);
        slider.ReverseCurve();
    }

    /// <summary>Gives a slider the repeats that reach <paramref name="endTime"/>, as a step of the undo history.</summary>
    internal void FitRepeats(Slider slider, int endTime)
    {
        History.Record(UndoStepKind.HitObjectChange, ContentDescriptor.Default, slider);
        slider.FitRepeatsToEnd(endTime);
    }

    /// <summary>Adds (or with <paramref name="add"/> false toggles) a hit sound on an object, as a step of the undo history.</summary>
    internal void ApplyHitSound(HitObjectBase h, HitSoundSet sound, bool add)
    {
        History.Record(UndoStepKind.HitSounds, ContentDescriptor.Default, h);
        h.ApplySamples(sound, add, false);
    }
}

/// <summary>The compose tab: the objects selected.</summary>
internal sealed class EditorCompose
{
    internal IList Selection = new ArrayList();

    /// <summary>Selects the objects of <paramref name="objects"/>.</summary>
    internal void Select(IList objects) => Selection = objects;

    /// <summary>Selects nothing.</summary>
    internal void SelectNone() => Selection = new ArrayList();
}

/// <summary>The editor's tabs.</summary>
internal enum EditorTab
{
    Compose
}
