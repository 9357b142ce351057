using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>A row of tabs, one selected; a click on a tab selects it and tells the listeners its value.</summary>
internal class TabBar
{
    protected const float TabWidth = 74, TabHeight = 16;

    protected readonly SpriteContainer container;
    protected readonly Vector2 position;
    protected readonly float depth;
    protected readonly Color colour;
    internal List<LabeledButton> Tabs = new List<LabeledButton>();
    internal readonly List<Sprite> Sprites = new List<Sprite>();
    internal LabeledButton Selected;
    protected int tabsPerRow = 8;
    private EventHandler selectionChanged;

    internal TabBar(SpriteContainer container, int tabsPerRow, Vector2 position, float depth, bool flip, Color colour, int rowOffset, bool compact)
        : this(container, tabsPerRow, position, depth, colour)
    {
    }

    protected TabBar(SpriteContainer container, int tabsPerRow, Vector2 position, float depth, Color colour)
    {
        this.container = container;
        this.tabsPerRow = tabsPerRow;
        this.position = position;
        this.depth = depth;
        this.colour = colour;
    }

    internal void AddSelectionChangedHandler(EventHandler handler) => selectionChanged += handler;

    /// <summary>Adds a tab for <paramref name="value"/> unless it has one; <paramref name="fixedTab"/> tabs cannot be closed.</summary>
    internal void Add(string text, object value, bool fixedTab)
    {
        if (Find(value) != null)
            return;
        LabeledButton tab = MakeTab(text, value, fixedTab);
        tab.AddClickHandler((sender, e) => Select(tab.Tag));
        Tabs.Add(tab);
        Sprites.AddRange(tab.children);
        container.Add(tab.children);
        Layout();
    }

    protected virtual LabeledButton MakeTab(string text, object value, bool fixedTab) => new LabeledButton(text, value, position, depth, false, false, new Transformation(colour, Color.White, 0, 100));

    protected LabeledButton Find(object value) => Tabs.Find(t => Equals(t.Tag, value));

    /// <summary>Selects the tab of <paramref name="value"/> and tells the listeners; null when there is none.</summary>
    internal object Select(object value)
    {
        LabeledButton tab = Find(value);
        if (tab == null)
            return null;
        Selected = tab;
        foreach (LabeledButton other in Tabs)
            other.Button.InitialColour = other == tab ? Color.White : colour;
        OnSelected(tab);
        selectionChanged?.Invoke(value, EventArgs.Empty);
        return value;
    }

    protected virtual void OnSelected(LabeledButton tab)
    {
    }

    /// <summary>Places the tabs in rows of <see cref="tabsPerRow"/>, further rows above the first.</summary>
    internal virtual void Layout()
    {
        for (int i = 0; i < Tabs.Count; i++)
            Place(Tabs[i], position + new Vector2(i % tabsPerRow * TabWidth, -(i / tabsPerRow) * TabHeight));
    }

    protected static void Place(LabeledButton tab, Vector2 at)
    {
        Vector2 move = at - tab.Button.InitialPosition;
        foreach (Sprite sprite in tab.children)
        {
            sprite.InitialPosition += move;
            sprite.Position += move;
        }
    }
}

/// <summary>A channel's tab: a tab with a button that closes it.</summary>
internal sealed class ChannelTab : LabeledButton
{
    internal readonly Sprite CloseButton;

    internal ChannelTab(string text, object value, Vector2 position, float depth, Transformation colours, bool fixedTab)
        : base(text, value, position, depth, false, false, colours)
    {
        if (fixedTab)
            return;
        CloseButton = new Sprite(DisplayInfo.WhitePixel, position + new Vector2(TabCloseOffset, 2), depth + 0.001f, true, Color.Crimson) { VectorScale = new Vector2(8, 8) * Drawable2.TextureDensity, HandleInput = true, HandleClicks = true };
        children.Add(CloseButton);
    }

    internal const float TabCloseOffset = 62;
}

/// <summary>The channel tabs: tabs that close, a button for a new channel, unread tabs marked.</summary>
internal sealed class ChannelTabBar : TabBar
{
    internal readonly Sprite NewTabButton;
    private readonly HashSet<object> unread = new HashSet<object>();
    private EventHandler newTab;
    private EventHandler closed;

    internal ChannelTabBar(SpriteContainer container, int tabsPerRow, Vector2 position, float depth, bool flip, Color colour)
        : base(container, tabsPerRow, position, depth, colour)
    {
        NewTabButton = new Sprite(DisplayInfo.WhitePixel, position, depth, true, Color.YellowGreen) { VectorScale = new Vector2(12, 12) * Drawable2.TextureDensity, HandleInput = true, HandleClicks = true };
        NewTabButton.AddClickHandler((sender, e) => newTab?.Invoke(this, EventArgs.Empty));
        Sprites.Add(NewTabButton);
        container.Add(NewTabButton);
    }

    internal void AddNewTabHandler(EventHandler handler) => newTab += handler;
    internal void AddCloseHandler(EventHandler handler) => closed += handler;

    protected override LabeledButton MakeTab(string text, object value, bool fixedTab)
    {
        ChannelTab tab = new ChannelTab(text, value, position, depth, new Transformation(colour, Color.White, 0, 100), fixedTab);
        tab.CloseButton?.AddClickHandler((sender, e) => Close(tab));
        return tab;
    }

    /// <summary>Asks the listeners to close the tab's channel.</summary>
    internal void Close(ChannelTab tab)
    {
        if (tab != null)
            closed?.Invoke(tab.Tag, EventArgs.Empty);
    }

    /// <summary>Drops the tab of <paramref name="value"/>.</summary>
    internal void Remove(object value)
    {
        LabeledButton tab = Find(value);
        if (tab == null)
            return;
        int index = Tabs.IndexOf(tab);
        Tabs.Remove(tab);
        unread.Remove(value);
        foreach (Sprite sprite in tab.children)
        {
            Sprites.Remove(sprite);
            container.Remove(sprite);
        }
        // The selection stays where the tab was, so moving on by one lands on its neighbour.
        if (Selected == tab)
            Selected = Tabs.Count > 0 ? Tabs[Math.Max(0, index - 1)] : null;
        Layout();
    }

    /// <summary>Marks the tab of <paramref name="value"/> as having new messages, unless it is the one shown.</summary>
    internal void MarkUnread(object value)
    {
        LabeledButton tab = Find(value);
        if (tab == null || tab == Selected)
            return;
        unread.Add(value);
        tab.Label.InitialColour = Color.Yellow;
    }

    protected override void OnSelected(LabeledButton tab)
    {
        unread.Remove(tab.Tag);
        tab.Label.InitialColour = Color.White;
    }

    /// <summary>Selects the tab <paramref name="step"/> along from the selected one, wrapping round.</summary>
    internal void MoveSelection(int step)
    {
        if (Tabs.Count == 0)
            return;
        int index = (Math.Max(0, Tabs.IndexOf(Selected)) + step + Tabs.Count) % Tabs.Count;
        Select(Tabs[index].Tag);
    }

    /// <summary>How much higher than one row the tabs stand.</summary>
    internal float ExtraRowsHeight() => (Math.Max(1, (Tabs.Count + tabsPerRow - 1) / tabsPerRow) - 1) * TabHeight;

    internal void SetTabsPerRow(int count)
    {
        tabsPerRow = Math.Max(1, count);
        Layout();
    }

    internal override void Layout()
    {
        base.Layout();
        NewTabButton.Position.X = NewTabButton.InitialPosition.X = position.X + Math.Min(Tabs.Count, tabsPerRow) * TabWidth;
    }
}

/// <summary>The input method's composition shown at the caret of a text line; this code has no input method, so it stays empty.</summary>
internal sealed class InputComposition
{
    private readonly TextSprite composition;
    internal bool Visible;
    internal Vector2 Position;

    internal InputComposition(SpriteContainer container, Vector2 position, ChatInputBox input)
    {
        Position = position;
        composition = new TextSprite(string.Empty, 12, position, 0.98f, true, Color.White);
        container.Add(composition);
    }

    internal void Update()
    {
        composition.Position = Position;
        composition.Alpha = Visible ? 1 : 0;
    }
}

/// <summary>The online users on a world map, a dot for each user whose stats tell where they are.</summary>
internal sealed class WorldMapPanel
{
    private static bool stale = true;
    internal readonly SpriteContainer Sprites = new SpriteContainer(true);
    private readonly Sprite map;

    internal WorldMapPanel(ScreenContext context)
    {
        map = new Sprite(DisplayInfo.WhitePixel, new Vector2(10, 60), 0.95f, true, new Color(20, 40, 90, 255)) { VectorScale = new Vector2(360, 180) * Drawable2.TextureDensity };
    }

    internal static void Invalidate() => stale = true;

    /// <summary>Places the dots again when stats came since.</summary>
    internal void Update()
    {
        if (!stale)
            return;
        stale = false;
        Sprites.Clear(true);
        Sprites.Add(map);
        lock (EventBus.Users)
            foreach (OnlineUser user in EventBus.Users)
                if (user.Online && user.HasStats)
                    Sprites.Add(new Sprite(DisplayInfo.WhitePixel, map.Position + new Vector2(180 + user.Longitude, 90 - user.Latitude), 0.96f, true, Color.Yellow) { VectorScale = new Vector2(3, 3) });
    }

    /// <summary>Draws the map.</summary>
    internal void Draw() => Sprites.Draw();
}

/// <summary>The dialog that picks a channel to join from those the server told of.</summary>
internal sealed class ChannelPicker : GameScreen
{
    internal ChannelPicker() : base(null, true)
    {
        int row = 0;
        foreach (ReportEntry channel in ChatOverlay.ChannelList.ToArray())
        {
            if (!channel.Name.StartsWith("#"))
                continue;
            LabeledButton button = new LabeledButton(channel.Name, channel, new Vector2(100 + row % 5 * 90, 60 + row / 5 * 30), 1, false, false, new Transformation(Color.White, Color.Pink, 0, 100));
            button.AddClickHandler((sender, e) =>
            {
                ChatOverlay.ShowChannel(ChatOverlay.AddChannel(channel.Name, false, true));
                Close(false);
            });
            button.children.ForEach(AddSprite);
            row++;
        }
    }
}
