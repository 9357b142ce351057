using System.Collections.Generic;
using osu.GameplayElements.Events;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>The editor's storyboard design: the selected event, the layer list, and the changes to events.</summary>
internal sealed class EditorDesign
{
    private readonly Editor editor;
    internal readonly LayerListPanel Panel = new LayerListPanel();
    internal Frame SelectedEvent;

    internal EditorDesign(Editor editor)
    {
        this.editor = editor;
    }

    /// <summary>Selects <paramref name="frame"/> (null: none); with <paramref name="showInList"/> its row is highlighted too.</summary>
    internal void SelectEvent(Frame frame, bool showInList)
    {
        SelectedEvent = frame;
        if (showInList)
            Panel.SelectEvent(frame);
    }

    /// <summary>Shows or hides a layer.</summary>
    internal void ToggleLayer(StoryLayer layer)
    {
        editor.Events.LayerVisible[(int)layer] ^= true;
        Panel.needsRebuild = true;
    }

    /// <summary>Moves an event to <paramref name="index"/> of <paramref name="layer"/> (-1: to its end).</summary>
    internal void MoveEvent(Frame frame, StoryLayer layer, int index)
    {
        foreach (List<Frame> events in editor.Events.EventsByLayer)
            events.Remove(frame);
        List<Frame> target = editor.Events.EventsByLayer[(int)layer];
        target.Insert(index < 0 || index > target.Count ? target.Count : index, frame);
        frame.Layer = layer;
        editor.MarkChanged(true);
    }

    /// <summary>Sets the fade of the selected event's fade transformations, as a step of the undo history.</summary>
    internal void SetFade(float from, float to)
    {
        editor.History.Record(UndoStepKind.EventFade, ContentDescriptor.Alpha, SelectedEvent);
        foreach (Transformation t in SelectedEvent.Sprite.Transformations.FindAll(t => t.Type == AnimationType.Fade))
        {
            t.StartFloat = from;
            t.EndFloat = to;
        }
    }

    /// <summary>Sets the colour of the selected event's sprite and colour transformations, as a step of the undo history.</summary>
    internal void SetColour(Color colour)
    {
        editor.History.Record(UndoStepKind.EventColour, ContentDescriptor.Default, SelectedEvent);
        SelectedEvent.Sprite.InitialColour = colour;
        foreach (Transformation t in SelectedEvent.Sprite.Transformations.FindAll(t => t.Type == AnimationType.Colour))
            t.StartColour = t.EndColour = colour;
    }
}
