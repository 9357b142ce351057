/*
 * Shows a dialog of beatmap sets, narrowed by a collection dropdown and a search box, as up to 250
 * clickable panels in a scroll container. RefreshList clears the panels, calls FilterBeatmaps to
 * rebuild filteredBeatmaps, and adds one panel per entry in the same order, so panel indices match
 * filteredBeatmaps indices. Each frame OnUpdate calls UpdatePanelStates to keep SelectedBeatmap
 * and the app's current beatmap in step, and runs any refresh the search handler has scheduled. Up
 * and Down move the selection through MoveSelection, which pushes the choice to the app and may
 * play a preview.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Input;
using osu_common.Helpers;

internal sealed class CollectionScreen : GameScreen
{
    private DropdownControl collectionDropdown;
    private TextSprite headerText;
    private readonly ScrollContainer scrollContainer;
    private ItemList searchInput;
    private SpriteContainer panelContainer;
    private SpriteContainer dropdownContainer;
    /// <summary>
    /// Time on DisplayInfo.Time at which OnUpdate should rebuild the list; -1 means none is
    /// pending.
    /// </summary>
    private int searchRefreshTime;
    public bool IsPreviewEnabled;
    /// <summary>
    /// Screen-side selection, compared by reference with the app's current beatmap to detect
    /// outside changes.
    /// </summary>
    public BeatmapSet SelectedBeatmap;
    private List<BeatmapSet> filteredBeatmaps = new List<BeatmapSet>();
    private List<BeatmapPanel> panels = new List<BeatmapPanel>();

    public CollectionScreen()
        : base(Localization.GetString(OsuString.JumpToDialog_Title), true)
    {
        spriteManager.Add(new DividerLine(new Vector2(10f, 79f), new Vector2(DisplayInfo.Area.GetWidth() - 20, 1f), 1f, Color.White));
        spriteManager.Add(new DividerLine(new Vector2(10f, 440f), new Vector2(DisplayInfo.Area.GetWidth() - 20, 1f), 1f, Color.White));

        // Viewport of 360 units, which is 12 panel rows of 30.
        Rectangle scrollArea = new Rectangle(10, 80, (int)(640f * DisplayInfo.Area.GetWidthScale()) - 20, 360);
        scrollContainer = new ScrollContainer(scrollArea, Vector2.Zero, true, 0f, InputTargetPriority.Dialog);

        panelContainer = new SpriteContainer(true);
        dropdownContainer = new SpriteContainer(true);
        panelContainer.SetScale(DisplayInfo.Area.GetSpriteScale(), null);

        headerText = new TextSprite(Localization.GetString(OsuString.SongSelection_Collections) + StringTable.Get(-1423683497), 20f,
            new Vector2(10f, 30f), 2f, true, new Color(254, 220, 97));
        collectionDropdown = new DropdownControl(dropdownContainer, StringTable.Get(-1423636196), new Vector2(10f, 55f), 140f, 3f);
        searchInput = new ItemList(20, new Vector2(10f, 50f), 20, ListAlignment.TopLeft);
        searchRefreshTime = -1;

        spriteManager.Add<Sprite>(searchInput.Sprites);
        spriteManager.Add(headerText);
        scrollContainer.AddContent(panelContainer);

        // Text changes only schedule a refresh. A single entry with text refreshes on the next
        // update after the current time, and cleared text waits 300 more on DisplayInfo.Time;
        // other states schedule nothing.
        searchInput.AddSelectionHandler(new SelectableItem.SelectionChangedHandler((item, changed) =>
        {
            if (!changed)
                return;

            if (searchInput.HasInput() && searchInput.Entries.Length == 1)
            {
                searchRefreshTime = DisplayInfo.Time;
                return;
            }

            if (!searchInput.HasInput())
                searchRefreshTime = DisplayInfo.Time + 300;
        }));

        AddClosingHandler((sender, e) => PreviewPlayer.ClearQueue());

        collectionDropdown.AddItem(StringTable.Get(-1423636196), StringTable.Get(-1423636196));
        // The entry added first stands for no collection filter; FilterBeatmaps compares
        // SelectedValue against it.
        collectionDropdown.TrySelect(StringTable.Get(-1423636196), true);
        foreach (string collectionName in CollectionManager.GetCollections().Keys)
            collectionDropdown.AddItem(collectionName, collectionName);
        collectionDropdown.AddSelectionChanged(new EventHandler(OnCollectionChanged));

        SelectedBeatmap = AppState.GetCurrentBeatmap();
        // Builds the first list, which also highlights and scrolls to the current beatmap.
        RefreshList();
    }

    internal override void OnSuspending()
    {
        base.OnSuspending();
        scrollContainer.ReleaseFocus();
        dropdownContainer.ClearInput();
        PreviewPlayer.Reset();
    }

    public override void OnUpdate()
    {
        UpdatePanelStates(false, false);
        base.OnUpdate();
        scrollContainer.OnUpdate();
        PreviewPlayer.Track.Volume = 1f;

        // Keeps keyboard text going to the search box every frame.
        if (!searchInput.IsFocused() || !searchInput.TextBox.IsActive())
            searchInput.Focus(true);

        // The > 0 test skips the -1 idle marker; the marker is reset before the refresh runs.
        if (searchRefreshTime > 0 && searchRefreshTime < DisplayInfo.Time)
        {
            searchRefreshTime = -1;
            RefreshList();
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        panelContainer.Dispose();
        searchInput.Dispose();
        scrollContainer.Dispose();
        dropdownContainer.Dispose();
        collectionDropdown?.ReleaseInput();
    }

    private void RefreshList()
    {
        ClearPanels();

        // Stops at 250 panels. count equals the number of panels added, so the content height is
        // 30 per panel: 250 panels give 7500.
        int count = 0;
        foreach (BeatmapSet beatmap in filteredBeatmaps)
        {
            if (panels.Count == 250)
                break;
            AddPanel(beatmap, count);
            count++;
        }

        int shown = Math.Min(count, 250);
        scrollContainer.SetContentDimensions(new Vector2(640f * DisplayInfo.Area.GetWidthScale(), shown * 30));
        // refresh forces the highlight and scroll pass even when the selection has not changed.
        UpdatePanelStates(false, true);
    }

    private void AddPanel(BeatmapSet beatmap, int index)
    {
        BeatmapPanel panel = new BeatmapPanel(this, beatmap, index);
        panel.Background.AddClickHandler(new EventHandler(OnPanelClicked));
        AddPanel(panel);
    }

    private void AddPanel(BeatmapPanel panel)
    {
        // Every panel's beatmap is queued for preview, and ClearPanels empties that queue first so
        // it matches the panel list.
        panels.Add(panel);
        panelContainer.Add(panel.Text);
        panelContainer.Add(panel.Background);
        PreviewPlayer.Enqueue(panel.Beatmap);
    }

    private void ClearPanels()
    {
        PreviewPlayer.ClearQueue();
        // Filtering happens here, so every RefreshList works from current search text and
        // collection.
        FilterBeatmaps();
        panelContainer.Clear(true);
        panels.Clear();
    }

    private void FilterBeatmaps()
    {
        filteredBeatmaps.Clear();
        string searchText = searchInput.GetText();

        List<BeatmapSet> matches;
        // For a named collection, a set is kept when its checksum is in the collection looked up
        // by the dropdown's selected text.
        if (collectionDropdown.SelectedValue != (object)StringTable.Get(-1423636196))
            matches = AppState.Beatmaps.FindAll(b => CollectionManager.GetCollections()[collectionDropdown.SelectedText].Contains(b.BeatmapChecksum));
        else
            matches = new List<BeatmapSet>(AppState.Beatmaps);

        // Case-insensitive substring match on SearchableText.
        if (!string.IsNullOrEmpty(searchText))
            matches = matches.FindAll(b => b.SearchableText.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);

        // With no matches, filteredBeatmaps stays empty and no panels are built.
        if (matches.Count == 0)
            return;

        // After the default sort only consecutive entries with equal BeatmapSetId are merged, so a
        // set appears once only if the sort groups its entries together.
        matches.Sort();
        filteredBeatmaps.Add(matches[0]);
        for (int i = 1; i < matches.Count; i++)
        {
            if (matches[i].BeatmapSetId != matches[i - 1].BeatmapSetId)
                filteredBeatmaps.Add(matches[i]);
        }

        // Newest DateModified first; this order sets the panel order.
        filteredBeatmaps.Sort((x, y) => y.DateModified.CompareTo(x.DateModified));
    }

    private void OnCollectionChanged(object sender, EventArgs e)
    {
        RefreshList();
    }

    private void OnPanelClicked(object sender, EventArgs e)
    {
        // A click closes the dialog only when IsPreviewEnabled is set.
        if (IsPreviewEnabled)
            Close(false);
    }

    internal void UpdatePanelStates(bool fromKeyboard, bool refresh)
    {
        // Runs when the app's current beatmap has changed by reference, on a keyboard move, or on
        // a refresh.
        if (!ReferenceEquals(AppState.GetCurrentBeatmap(), SelectedBeatmap) || fromKeyboard || refresh)
        {
            // Chooses which way the selection flows. Outside a keyboard move the screen adopts the
            // app's beatmap when there is one. On a keyboard move the screen's choice is pushed to
            // the app, unless it is null.
            if ((!fromKeyboard && AppState.GetCurrentBeatmap() != null) || (fromKeyboard && SelectedBeatmap == null))
                SelectedBeatmap = AppState.GetCurrentBeatmap();
            else
                AppState.SetCurrentBeatmap(SelectedBeatmap);

            foreach (BeatmapPanel panel in panels)
            {
                // Every panel of the selected set is highlighted; the others fade out.
                if (SelectedBeatmap?.BeatmapSetId == panel.Beatmap.BeatmapSetId)
                {
                    panel.Background.FadeTo(0.6f, 100, EasingType.None);
                    panel.Background.FadeColour(Color.CornflowerBlue, 100, false, EasingType.None);

                    if (!fromKeyboard)
                    {
                        // Twelve rows fill the 360-unit viewport, so short lists are not scrolled.
                        if (panels.Count <= 12)
                        {
                            scrollContainer.SetContentDimensions(new Vector2(0f, 0f));
                        }
                        else
                        {
                            int panelOffset = panels.IndexOf(panel) * 30;
                            // Brings the panel to the top, but never past the last full screen.
                            // With 100 panels (3000 high), index 99 wants 2970 and is clamped to
                            // 2640.
                            scrollContainer.ScrollTo(new Vector2(0f, Math.Min(scrollContainer.ContentDimensions.Y - 360f, panelOffset)), 0f);
                        }
                    }
                }
                else if (panel.Background.Alpha > 0.001f)
                {
                    panel.Background.FadeTo(0.001f, 20, EasingType.None);
                    panel.Background.FadeColour(Color.White, 20, false, EasingType.None);
                }
            }
        }

        // Keyboard moves play a preview of the new beatmap only while IsPreviewEnabled is off.
        if (fromKeyboard && !IsPreviewEnabled)
        {
            PreviewPlayer.Stop(false, false);
            PreviewPlayer.Play(AppState.GetCurrentBeatmap());
        }
    }

    private void MoveSelection(bool down)
    {
        // Finds the panel of the selected set, or the first panel when nothing is selected.
        foreach (BeatmapPanel panel in panels)
        {
            if (SelectedBeatmap != null && SelectedBeatmap.BeatmapSetId != panel.Beatmap.BeatmapSetId)
                continue;

            int index = panels.IndexOf(panel);
            int nextIndex = index + (down ? 1 : -1);
            // Moving past either end does nothing.
            if (!IsValidIndex(down, nextIndex))
                return;

            int scrollStep = down ? 10 : 1;
            // Indexing filteredBeatmaps with a panel index relies on both lists sharing order.
            SelectedBeatmap = filteredBeatmaps[nextIndex];
            UpdatePanelStates(true, false);

            // Scrolling is judged from the old panel's offset. Down scrolls once that panel is 300
            // or more below the scroll position, placing it 10 rows from the top: index 20 at
            // scroll 270 gives 570 <= 600, so the view scrolls to 300. Up scrolls once the panel
            // reaches the top, moving to one row above it.
            int panelOffset = index * 30;
            float scrollPosition = scrollContainer.ScrollPosition.Y;
            bool needsScroll = down ? scrollPosition + 300f <= panelOffset : scrollPosition >= panelOffset;
            if (!needsScroll)
                break;

            scrollContainer.ScrollTo(new Vector2(0f, 30 * (index - scrollStep)), 0f);
            return;
        }
    }

    private bool IsValidIndex(bool down, int index)
    {
        if (!down)
            return index >= 0;
        return index < panels.Count;
    }

    internal override bool OnKeyDown(Keys key)
    {
        // Global keys take priority over list navigation.
        if (DisplayInfo.Input.HandleGlobalKey(null, key))
            return true;

        if (key == Keys.Up)
        {
            MoveSelection(false);
            return true;
        }

        if (key == Keys.Down)
        {
            MoveSelection(true);
            return true;
        }

        return base.OnKeyDown(key);
    }
}
