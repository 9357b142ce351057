/*
 * Builds a dropdown from sprites: a header with a chevron, plus a list in which each added entry
 * is a text item followed by its chevron marker, so `items` always holds item/marker pairs.
 * Clicking the header toggles Open and Close. Open registers high-priority input handlers and
 * animates the pairs out from the header. Close reverses the animation and hides the pairs once it
 * finishes. Select handles both header clicks and item choices, updates the selected fields and
 * header text, and raises `selectionChanged` with the chosen item's Tag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class DropdownControl
{
    /// <summary>
    /// Default background for items added without a colour; OnHoverLost also restores it on items
    /// whose Tag is not a Color.
    /// </summary>
    private static Color itemBackground = new Color(0, 0, 0, 240);

    private event EventHandler selectionChanged;
    private event EventHandler stateChanged;

    internal bool compact;
    internal int index;
    internal SpriteContainer host;
    internal List<Sprite> sprites = new List<Sprite>();
    internal List<TextSprite> items = new List<TextSprite>();
    private ChevronIcon chevron;
    internal TextSprite header;
    internal TextSprite Header => header;
    internal List<Sprite> Sprites => sprites;
    internal Color hoverColour = ColorPalette.Hover;
    private Vector2 position;
    private Vector2 nextItemPosition;
    private bool openUpwards;
    private bool enabled = true;
    private float width;
    private float depth;
    internal object selectedValue;
    internal string selectedText;
    internal object SelectedValue => selectedValue;
    internal string SelectedText => selectedText;
    internal int selectedTag;
    private bool isOpen;
    /// <summary>
    /// Set when a click outside closes the list, so Open does nothing until the following click-up
    /// runs ResetSuppressOpen.
    /// </summary>
    private bool suppressOpen;
    private TextSprite selectedItem;

    internal DropdownControl(SpriteContainer host, string text, Vector2 position)
        : this(host, text, position, 118f, 0.98f, false, false)
    {
    }

    internal DropdownControl(SpriteContainer host, string text, Vector2 position, bool openUpwards)
        : this(host, text, position, 118f, 0.98f, openUpwards, false)
    {
    }

    internal DropdownControl(SpriteContainer host, string text, Vector2 position, float width, float depth)
        : this(host, text, position, width, depth, false, false)
    {
    }

    /// <summary>
    /// Layers sprites by depth: header +0.001, header chevron +0.002, items +0.003, item markers
    /// +0.004. The shorter constructors default to width 118 and depth 0.98. A null host is
    /// allowed; sprites are then only kept in the local lists.
    /// </summary>
    internal DropdownControl(SpriteContainer host, string text, Vector2 position, float width, float depth, bool openUpwards, bool compact = false)
    {
        this.host = host;
        this.width = width;
        this.openUpwards = openUpwards;
        this.compact = compact;
        this.position = position;
        this.depth = depth;
        SetNextItemPosition(0);

        header = new TextSprite(text, 13f, position, new Vector2(width + 2f, 15f), depth + 0.001f, true, Color.White, false);
        header.SetBackgroundColour(new Color(0, 0, 0, 128));
        header.CornerRadius = Vector4.One * 5f;
        header.TextAlignment = compact ? ListAlignment.Centre : ListAlignment.Left;
        header.SetBorder(true);
        header.AddHoverHandler(new EventHandler(OnHover));
        header.OnHoverLost(new EventHandler(OnHoverLost));
        header.HandleInput = true;
        header.AddClickHandler(new EventHandler(OnClick));
        sprites.Add(header);

        chevron = new ChevronIcon(IconKind.chevron_down, 14f, new Vector2(position.X + width - 8f, position.Y + 8f));
        chevron.Depth = depth + 0.002f;
        sprites.Add(chevron);

        if (host != null)
            host.Add<Sprite>(sprites);
    }

    internal void AddSelectionChanged(EventHandler handler)
    {
        selectionChanged += handler;
    }

    internal void RemoveSelectionChanged(EventHandler handler)
    {
        selectionChanged -= handler;
    }

    internal void AddStateChanged(EventHandler handler)
    {
        stateChanged += handler;
    }

    internal void RemoveStateChanged(EventHandler handler)
    {
        stateChanged -= handler;
    }

    internal bool IsOpen()
    {
        return isOpen;
    }

    private void SetOpen(bool value)
    {
        isOpen = value;
    }

    /// <summary>
    /// Reads the chevron's bypass state alone; SetHidden keeps it equal to the header's, but item
    /// sprites are not changed by either.
    /// </summary>
    internal bool IsHidden()
    {
        return chevron.IsBypassed();
    }

    internal void SetHidden(bool value)
    {
        header.SetBypass(value);
        chevron.SetBypass(value);
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    /// <summary>
    /// Turning a control off while its list is open closes the list first. The enabled background
    /// is opaque black, not the half-transparent black set in the constructor.
    /// </summary>
    public void SetEnabled(bool value)
    {
        if (enabled == value)
            return;

        if (enabled)
            Close();

        enabled = value;

        if (!enabled)
            header.SetHovered(false);

        header.HandleInput = enabled;
        header.SetBackgroundColour(enabled ? Color.Black : Color.DarkGray);
        header.TextChanged = true;
    }

    /// <summary>
    /// Registered for OnClick while the list is open. It returns false, leaving the click to
    /// others, when no button is down or when the pointer is over an item or the header. Any other
    /// press closes the list and consumes the click.
    /// </summary>
    private bool HandleClickOutside(object sender, EventArgs e)
    {
        if (host != null && host.IsDisposed)
            ReleaseInput();

        if (!InputState.AnyButtonDown)
            return false;

        foreach (TextSprite item in items)
        {
            if (item.IsHovered())
                return false;
        }

        if (header.IsHovered())
            return false;

        Close();
        suppressOpen = true;
        // The one-shot click-up handler clears suppressOpen, so the press that closed the list
        // cannot reopen it before the button is released.
        InputManager.Register(InputLayer.OnClickUp, new InputHandler2(ResetSuppressOpen), osu.Input.InputTargetPriority.Highest, InputFlags.Once | InputFlags.Exclusive);
        return true;
    }

    private void Open()
    {
        if (IsOpen() || !enabled || suppressOpen)
            return;

        SetOpen(true);

        InputManager.Register(InputLayer.OnClick, new InputHandler2(HandleClickOutside), osu.Input.InputTargetPriority.Highest, InputFlags.Exclusive);
        // One-shot release handler: if the button is released while the list is open and another
        // sprite is hovered, that sprite receives the click.
        InputManager.Register(InputLayer.OnClickUp, new InputHandler2((sender, e) =>
        {
            if (!IsOpen())
                return false;

            if (host != null && host.HoveredSprite != null && host.HoveredSprite != header)
            {
                host.HoveredSprite.Click(true);
                return true;
            }

            return false;
        }), osu.Input.InputTargetPriority.Highest, InputFlags.Once | InputFlags.Exclusive);

        GameClock.PlaySound(null, StringTable.Get(-1423599897), 1f, false);

        // Any non-empty list holds at least one pair, so Count - 2 is never negative here. Which
        // CornerRadius components count as the outer edge flips with openUpwards.
        if (items.Count > 0)
        {
            // When opening upwards, the list's outer end is at the first item and its inner end at
            // the last text item, at index Count - 2. Opening downwards swaps these ends.
            if (openUpwards)
            {
                items[0].CornerRadius.X = 5f;
                items[0].CornerRadius.Y = 5f;
                items[items.Count - 2].CornerRadius.Z = 5f;
                items[items.Count - 2].CornerRadius.W = 5f;
            }
            else
            {
                items[0].CornerRadius.Z = 5f;
                items[0].CornerRadius.W = 5f;
                items[items.Count - 2].CornerRadius.X = 5f;
                items[items.Count - 2].CornerRadius.Y = 5f;
            }
        }

        int itemIndex = 0;
        // Gap between each sprite's start, clamped to 1..10 ms: 4 sprites give round(25) = 25,
        // clamped to 10; 40 sprites give 2.5, which rounds to 2; 300 sprites give 0, raised to 1.
        int stagger = (int)Math.Min(10d, Math.Max(1d, Math.Round(100d / items.Count)));
        Vector2 offset = new Vector2(0f, 0f);

        foreach (TextSprite item in items)
        {
            bool isChevron = item is ChevronIcon;

            // Only text items advance the offset, so each marker, which follows its item, gets
            // that item's offset. Moving down adds each item's text height minus 0.5, so
            // neighbours overlap by half a pixel.
            if (!isChevron)
                offset.Y += (openUpwards ? -1 : 1) * item.MeasureText().Y + (openUpwards ? 0.5f : -0.5f);

            int startTime = DisplayInfo.Time + itemIndex * stagger;

            item.SetBypass(false);
            item.Transformations.Clear();
            item.Position = header.Position + (isChevron ? new Vector2(6f, 9f) : Vector2.Zero);
            // The first sprite jumps into place at once; later ones glide over 200 ms plus their
            // staggered delay.
            item.MoveTo(item.Position + offset, (itemIndex > 0 ? 200 : 0) + itemIndex * stagger, EasingType.OutCirc);
            item.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, startTime, startTime + 200, EasingType.Out));
            itemIndex++;
        }

        if (stateChanged != null)
            stateChanged(this, null);
    }

    /// <summary>
    /// Markers vanish at once. Text items slide back into the header over 200 + 10·i ms and fade
    /// over 100 + 10·i ms, where i counts only text items.
    /// </summary>
    internal void Close()
    {
        if (!IsOpen())
            return;

        SetOpen(false);
        InputManager.Unregister(InputLayer.OnClick, new InputHandler2(HandleClickOutside), osu.Input.InputTargetPriority.Highest);

        int itemIndex = 0;
        foreach (Sprite item in items)
        {
            if (item is ChevronIcon)
            {
                item.FadeOut(0, EasingType.None, 0);
            }
            else
            {
                item.MoveTo(header.Position, 200 + itemIndex * 10, EasingType.In);
                item.FadeOut(100 + itemIndex++ * 10, EasingType.None, 0);
            }
        }

        if (stateChanged != null)
            stateChanged(this, null);

        // The hide delay equals the last text item's fade time. The IsOpen check leaves the
        // sprites visible if the list was reopened before the delay ran out.
        DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(() =>
        {
            if (!IsOpen())
                items.ForEach(item => item.SetBypass(true));
        }), 100 + itemIndex * 10, false);
    }

    internal Sprite AddItem(MenuSource source)
    {
        return AddItem(source.Text, source.Value, 0, itemBackground, true);
    }

    internal Sprite AddItem(string text, object value)
    {
        return AddItem(text, value, 0, itemBackground, true);
    }

    internal Sprite AddItem(string text, object value, Color colour)
    {
        return AddItem(text, value, 0, colour, true);
    }

    /// <summary>
    /// Every call adds two sprites, the text item and its marker, to items, sprites and the host.
    /// Both start hidden at nextItemPosition, and Open moves them to their places. A null value
    /// leaves the item without a click handler. Tag 400 keeps clicks but skips hover highlighting.
    /// </summary>
    internal Sprite AddItem(string text, object value, int tag, Color colour, bool clickable)
    {
        TextSprite item = new TextSprite(text, header.GetTextSize() - 1f, nextItemPosition, new Vector2(width + 2f, 17f), depth + 0.003f, true, Color.TransparentWhite, true);
        item.TextAlignment = compact ? ListAlignment.Centre : ListAlignment.Left;

        ChevronIcon marker = new ChevronIcon(IconKind.chevron_right, 10f, nextItemPosition + new Vector2(6f, 9f));
        marker.Depth = depth + 0.004f;
        marker.InitialColour = Color.TransparentBlack;
        marker.Alpha = 0f;
        marker.SetBorder(false);

        item.SetBackgroundColour(colour);
        item.Padding = new Vector2(12f, 3f);
        item.SetBypass(true);
        marker.SetBypass(true);

        if (clickable)
        {
            item.HandleInput = true;
            item.HandleClicks = true;

            if (value != null)
            {
                item.AddClickHandler(new EventHandler(OnClick));

                if (tag != 400)
                {
                    item.AddHoverHandler(new EventHandler(OnHover));
                    item.OnHoverLost(new EventHandler(OnHoverLost));
                }
            }

            item.Tag = value;
            item.TagNumeric = tag;
            item.adxb = -1000f;
        }

        items.Add(item);
        items.Add(marker);
        sprites.Add(item);
        sprites.Add(marker);

        if (host != null)
        {
            host.Add(item);
            host.Add(marker);
        }

        return item;
    }

    /// <summary>
    /// Removes and disposes every item and marker. It resets selectedTag to 0, whereas
    /// ClearSelection uses -1. The header text is left unchanged.
    /// </summary>
    internal void Clear()
    {
        while (items.Count > 0)
        {
            TextSprite item = items[0];
            items.Remove(item);
            sprites.Remove(item);

            if (host != null)
                host.Remove(item);

            item.Dispose();
        }

        SetNextItemPosition(0);
        selectedTag = 0;
        selectedValue = null;
        selectedText = null;
        selectedItem = null;
    }

    /// <summary>
    /// Opening downwards, items start 17 below the header: its height of 15 plus 2. Opening
    /// upwards, they start 2 below it. Column shifts the start sideways by whole widths.
    /// </summary>
    private void SetNextItemPosition(int column)
    {
        if (openUpwards)
        {
            nextItemPosition = position + new Vector2(width * column, 2f);
            return;
        }

        nextItemPosition = position + new Vector2(width * column, 17f);
    }

    private void OnClick(object sender, EventArgs e)
    {
        // The header always toggles the list; an item click counts only while the list is open.
        if (sender == header || IsOpen())
            Select(sender, false);
    }

    /// <summary>
    /// A null sender means the header, which toggles the list. For an item, the list closes, the
    /// bold mark moves to the item and its Tag is copied to the header. Selected fields and header
    /// text change only when the Tag is non-null.
    /// </summary>
    private void Select(object sender, bool silent)
    {
        if (sender == null)
            sender = header;

        TextSprite item = (TextSprite)sender;

        if (item == header)
        {
            if (IsOpen())
            {
                Close();
                return;
            }

            Open();
            return;
        }

        Close();

        if (item.GetText() != header.GetText())
            header.TextChanged = true;

        if (selectedItem != null && item != header)
        {
            selectedItem.SetBold(false);
            selectedItem.TextChanged = true;
        }

        if (item != null)
        {
            item.SetBold(true);
            header.Tag = item.Tag;
        }

        if (item.Tag == null)
            return;

        selectedValue = item.Tag;
        selectedText = item.GetText();
        selectedTag = item.TagNumeric;

        if (item != header)
            selectedItem = item;

        // Empty item text shows the same string-table placeholder that ClearSelection uses.
        header.SetText(string.IsNullOrEmpty(item.GetText()) ? StringTable.Get(-1423690172) : item.GetText());

        if (!silent)
            GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);

        // A colour tag with zero alpha gives a black header, not a transparent one.
        if (item.Tag is Color)
        {
            Color colour = (Color)item.Tag;
            if (colour.A < 1)
                header.SetBackgroundColour(Color.Black);
            else
                header.SetBackgroundColour(colour);
        }

        // Handlers receive the chosen Tag as sender. Silent selections, such as TrySelect(value,
        // true), play no sound and raise no event.
        if (item.Tag != null && item != header && !silent && selectionChanged != null)
            selectionChanged(item.Tag, null);
    }

    private void OnHoverLost(object sender, EventArgs e)
    {
        TextSprite item = sender as TextSprite;
        if (item != null)
        {
            // Colour-tagged items darken their current background by 0.1, which reverses the 0.1
            // lightening OnHover applies; other sprites get fixed colours back.
            if (item.Tag is Color)
                item.SetBackgroundColour(ColorUtility.Darken(item.GetBackgroundColour(), 0.1f));
            else if (item == header)
                item.SetBackgroundColour(new Color(0, 0, 0, 128));
            else
                item.SetBackgroundColour(itemBackground);

            item.TextChanged = true;
        }
    }

    private void OnHover(object sender, EventArgs e)
    {
        TextSprite item = sender as TextSprite;
        if (item != null)
        {
            if (item.Tag is Color)
                item.SetBackgroundColour(ColorUtility.Lighten(item.GetBackgroundColour(), 0.1f));
            else
                item.SetBackgroundColour(hoverColour);

            GameClock.PlaySound(null, StringTable.Get(-1423599516), 1f, false);
            item.TextChanged = true;
        }
    }

    public void ReleaseInput()
    {
        InputManager.Unregister(InputLayer.OnClick, new InputHandler2(HandleClickOutside), osu.Input.InputTargetPriority.Highest);
    }

    /// <summary>
    /// Selects the first sprite whose Tag equals value, going through the list in insertion order,
    /// and returns false when none matches.
    /// </summary>
    public bool TrySelect(object value, bool silent)
    {
        Sprite item = FindItem(value);
        if (item != null)
        {
            Select(item, silent);
            return true;
        }

        return false;
    }

    public Sprite FindItem(object value)
    {
        foreach (Sprite item in items)
        {
            if (item.Tag != null && item.Tag.Equals(value))
                return item;
        }

        return null;
    }

    /// <summary>
    /// The header shows the placeholder text. selectedItem keeps its reference, so a later Select
    /// still clears its bold.
    /// </summary>
    public void ClearSelection()
    {
        if (selectedItem != null)
        {
            selectedItem.SetBold(false);
            selectedItem.TextChanged = true;
        }

        header.SetText(StringTable.Get(-1423690172));
        selectedTag = -1;
        selectedValue = null;
        selectedText = null;
    }

    /// <summary>
    /// Returns false so the click-up still goes on to other handlers.
    /// </summary>
    private bool ResetSuppressOpen(object sender, EventArgs e)
    {
        suppressOpen = false;
        return false;
    }
}
