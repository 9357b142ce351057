/*
 * Shows an editor list of storyboard layers, each as a header row followed by one row per event in
 * that layer. Rows are tagged through TagNumeric: 1 for a header, 2 for an event. RefreshLayout
 * runs the base update, then drag tracking, then a rebuild, which recreates every row only when
 * needsRebuild is set. Dragging an event row moves it with the mouse and pushes lower rows down.
 * On drop, the rows left in place give the target layer and index for Design.MoveEvent, and a
 * rebuild is flagged. eventRows maps frames to rows so SelectEvent can highlight the right one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements.Events;

internal sealed class LayerListPanel : ScrollContainer
{
    /// <summary>
    /// The row being dragged; non-null means a drag is in progress.
    /// </summary>
    private Sprite draggedSprite;
    private TextSprite selectedRow;
    /// <summary>
    /// Row height in area units, measured once from the first header; zero means not yet measured.
    /// It is also the distance rows are pushed during a drag.
    /// </summary>
    private float layerRowHeight;
    private Vector2 dragStart;
    /// <summary>
    /// Result of the last press check, kept so hover stays handled while the left button is held
    /// after that press.
    /// </summary>
    private bool pressHandled;
    private readonly Dictionary<Frame, TextSprite> eventRows = new Dictionary<Frame, TextSprite>();
    /// <summary>
    /// Starts true so the first RefreshLayout builds the rows.
    /// </summary>
    internal bool needsRebuild = true;

    internal LayerListPanel()
        : base(new Rectangle(DisplayInfo.Area.GetWidth() - 66, 80, 66, 290), Vector2.Zero, true, 0f, osu.Input.InputTargetPriority.Default)
    {
        ScrollbarVisible = false;
    }

    private Editor CurrentEditor
    {
        get { return Editor.Instance; }
    }

    private EditorDesign Design
    {
        get { return CurrentEditor.Design; }
    }

    private SpriteContainer Rows
    {
        get { return ContentSprites; }
    }

    private StoryboardEvents Events
    {
        get { return CurrentEditor.Events; }
    }

    private void SetSelectedRow(TextSprite row)
    {
        if (selectedRow != null)
            selectedRow.SetBold(selectedRow.IsSelected = false);

        if (row != null)
            row.SetBold(row.IsSelected = true);

        selectedRow = row;
    }

    private bool IsHoveringEvent
    {
        // False when nothing is hovered, because the null-conditional comparison yields false.
        get { return Rows.HoveredSprite?.TagNumeric == 2; }
    }

    protected override bool IsPressHandled(object sender, EventArgs e)
    {
        // A press also counts as handled when it lands on any header or event row.
        pressHandled = base.IsPressHandled(sender, e) || Rows.HoveredSprite?.TagNumeric > 0;
        return pressHandled;
    }

    protected override bool IsHoverHandled(object sender, EventArgs e)
    {
        return base.IsHoverHandled(sender, e) || pressHandled && InputManager.LeftButtonDown;
    }

    protected override bool TryStartDrag(object sender, EventArgs e)
    {
        // Once a drag has started, further calls keep it going.
        if (draggedSprite != null)
            return true;

        if (!Scrolling && !ScrollbarDragging && MouseInside && IsHoveringEvent)
        {
            draggedSprite = Rows.HoveredSprite;
            // Depth 1 followed by a resort makes the dragged row draw above all others.
            draggedSprite.Depth = 1f;
            Rows.ResortDepth();
            dragStart = InputState.GetMousePosition();
            return true;
        }

        return base.TryStartDrag(sender, e);
    }

    protected override bool EndDrag(object sender, EventArgs e)
    {
        bool handled = base.EndDrag(sender, e);

        if (draggedSprite == null)
            return handled;

        draggedSprite.OriginPosition = Vector2.Zero;

        int layer = 0;
        int index = 0;

        foreach (Drawable2 row in Rows.SpriteList.FindAll(s => s.TagNumeric > 0))
        {
            if (row.Transformations.Count > 0)
            {
                // Any pending 80 ms move is finished at once by snapping to its target, so the
                // position comparison below sees the final layout.
                row.Position = row.Transformations[0].EndVector;
                row.Transformations.Clear();
            }

            // Rows that were not pushed down lie above the drop point. Counting them yields the
            // number of headers passed and the event index within the last one. The dragged row
            // has usually moved, so it is usually not counted.
            if (row.InitialPosition == row.Position)
            {
                if (row.TagNumeric == 1)
                {
                    layer++;
                    index = 0;
                }
                else
                    index++;
            }
        }

        // The counter is raised at the first header, so layer - 1 is the zero-based layer index. A
        // drop above the first header goes to the first layer.
        Design.MoveEvent((Frame)draggedSprite.Tag, (StoryLayer)Math.Max(0, layer - 1), index);
        draggedSprite = null;
        // The rows are rebuilt on the next RefreshLayout to show the new order.
        needsRebuild = true;
        return handled;
    }

    internal void SelectEvent(Frame frame)
    {
        if (frame == null)
        {
            SetSelectedRow(null);
            return;
        }

        TextSprite row;
        // TryGetValue leaves row null for a frame with no row (a hidden layer or no sprite), which
        // clears the selection.
        eventRows.TryGetValue(frame, out row);
        SetSelectedRow(row);
    }

    internal void RefreshLayout()
    {
        base.Update();
        UpdateDrag();
        RebuildRows();
    }

    private void UpdateDrag()
    {
        if (draggedSprite == null)
            return;

        // The row follows the mouse offset since the press, converted from screen pixels to area
        // units.
        draggedSprite.Position = draggedSprite.InitialPosition + (InputState.GetMousePosition() - dragStart) / DisplayInfo.Area.GetRatio();

        foreach (Drawable2 row in Rows.SpriteList.FindAll(s => s.TagNumeric > 0))
        {
            if (ReferenceEquals(row, draggedSprite))
                continue;

            TextSprite text = row as TextSprite;
            // A row whose text equals a fixed table string is never shifted.
            if (text != null && text.GetText() == StringTable.Get(-1423634680))
                continue;

            // With dragged Y = D and row height h, rows starting below D - h/2 are pushed down one
            // row, but only if at rest so their moves are not restarted. Displaced rows starting
            // above D return. Rows between D - h/2 and D stay as they are.
            if (row.InitialPosition.Y > draggedSprite.Position.Y - layerRowHeight / 2f)
            {
                if (row.Position == row.InitialPosition)
                    row.MoveTo(row.InitialPosition + new Vector2(0f, layerRowHeight), 80);
            }
            else if (row.InitialPosition.Y < draggedSprite.Position.Y && row.Position != row.InitialPosition)
                row.MoveTo(row.InitialPosition, 80);
        }
    }

    private void RebuildRows()
    {
        if (!needsRebuild)
            return;

        // Every row is removed and recreated, and the frame map is cleared to match.
        Clear(true, true);
        eventRows.Clear();

        float y = 0f;
        // Depth grows by 0.0001 per row, so later rows sort above earlier ones.
        float depth = 0.5f;

        List<Frame>[] layers = Events.EventsByLayer;
        bool[] layerVisible = Events.LayerVisible;

        // Scales text by DPI relative to 96; for example, 144 dpi gives 1.5, so the 8-point row
        // font becomes 12.
        float dpiScale = DpiHelper.GetDpi(DisplayInfo.GetWindowHandle(), false) / 96f;

        for (int i = 0; i < layers.Length; i++)
        {
            bool visible = layerVisible[i];

            TextSprite header = CreateLayerRow((StoryLayer)i, dpiScale, depth, y, visible);
            // Text height plus 4 scaled pixels of padding, converted to area units.
            if (layerRowHeight == 0f)
                layerRowHeight = (header.MeasureText().Y + 4f * dpiScale) / DisplayInfo.Area.GetRatio();

            y += layerRowHeight;
            depth += 0.0001f;
            Rows.Add(header);

            // Hidden layers show only their header.
            if (!visible)
                continue;

            foreach (Frame frame in layers[i])
            {
                // Frames without a sprite get no row and no map entry.
                if (frame.Sprite == null)
                    continue;

                TextSprite row = CreateEventRow(frame, dpiScale, depth, y);
                if (frame == Design.SelectedEvent)
                    SetSelectedRow(row);

                y += (row.MeasureText().Y + 4f * dpiScale) / DisplayInfo.Area.GetRatio();
                depth += 0.0001f;
                Rows.Add(row);
                eventRows.Add(frame, row);
            }
        }

        // The content height is the sum of all row heights, so scrolling covers every row.
        SetContentSize(new Vector2(66f, y));
        needsRebuild = false;
    }

    private TextSprite CreateLayerRow(StoryLayer layer, float scale, float depth, float y, bool visible)
    {
        // Orange marks a visible layer and light gray a hidden one.
        TextSprite row = new TextSprite(layer.ToString(), 8f * scale, new Vector2(0f, y), depth, true, visible ? Color.Orange : Color.LightGray)
        {
            TextSmooth = false,
            TextShadow = false
        };
        row.SetBorder(true);
        row.TagNumeric = 1;
        row.HandleInput = true;

        row.OnHover((sender, e) =>
        {
            // Bolding on hover only while an event is selected signals that a click will move that
            // event here.
            if (Design.SelectedEvent != null)
            {
                row.SetBold(true);
                row.TextChanged = true;
            }
        });
        row.OnHoverLost((sender, e) =>
        {
            row.SetBold(false);
            row.TextChanged = true;
        });
        row.OnClick((sender, e) =>
        {
            if (Design.SelectedEvent != null)
            {
                // With an event selected, a click moves it into this layer with index -1; with no
                // selection, a click toggles the layer's visibility.
                Design.MoveEvent(Design.SelectedEvent, layer, -1);
                return;
            }

            Design.ToggleLayer(layer);
        });

        return row;
    }

    private TextSprite CreateEventRow(Frame frame, float scale, float depth, float y)
    {
        // Drops the last four characters, the extension, from the filename. Names shorter than
        // four characters instead get a fixed suffix appended.
        string name = frame.Filename.Length >= 4 ? frame.Filename.Remove(frame.Filename.Length - 4) : frame.Filename + StringTable.Get(-1423690172);

        TextSprite row = new TextSprite(name, 8f * scale, new Vector2(2f, y), depth, true, Color.White)
        {
            TextSmooth = false,
            TextShadow = false
        };
        row.SetBorder(true);
        row.Tag = frame;
        row.TagNumeric = 2;
        row.HandleInput = true;

        row.OnHover((sender, e) =>
        {
            row.SetBackgroundColour(new Color(92, 92, 92));
            row.TextChanged = true;
        });
        row.OnHoverLost((sender, e) =>
        {
            row.SetBackgroundColour(Color.TransparentWhite);
            row.TextChanged = true;
        });
        row.OnClick((sender, e) =>
        {
            SetSelectedRow(row);

            // Clicking an event whose sprite is hidden, or clicking with Ctrl held, seeks to the
            // start time of its first transformation.
            if (!frame.Sprite.IsVisible || InputState.ControlPressed)
            {
                if (frame.Sprite.Transformations.Count > 0)
                    GameClock.Seek(frame.Sprite.Transformations[0].StartTime, false, false);
            }

            Design.SelectEvent(frame, false);
        });

        return row;
    }
}
