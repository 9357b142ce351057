/*
 * Holds several separate helpers: a per-side counter widget whose instances share one static
 * running total, a dictionary wrapper guarded by a single lock object, a tooltip that follows the
 * cursor and fades in after a hover delay, a report entry with throttled submission, a debug
 * overlay that turns Debug output into sliding text lines, a JSON path filter that selects array
 * indices, and a converter that reads JSON into ExpandoObject trees. The counter draws itself as
 * up to seven stars or as a "count / max" text, depending on its limit, and mouse clicks step it
 * up or down. The tooltip and debug overlay work through per-frame Update calls. The JSON pieces
 * are driven by Newtonsoft.Json's filter and converter calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Keeps currentValue between 0 and ComputeMaxValue(); a left click on this selector's half of the
/// screen raises it and a right click lowers it. Star mode is used when the maximum is 7 or less,
/// and the count/separator/max texts are used otherwise.
/// </summary>
internal sealed class CountSelector
{
    /// <summary>
    /// Written only by SetValueText; it is separate from currentValue, which the stars and count
    /// text show.
    /// </summary>
    private int displayedValue;

    private int currentValue;

    /// <summary>
    /// With the default 1, ComputeMaxValue() is ceil(1/2) = 1, so a new selector starts in star
    /// mode with one star.
    /// </summary>
    private int maxLimit = 1;

    private bool active = true;

    private bool mouseEnabled = true;

    /// <summary>
    /// Shared by every instance. Increment stops once it equals this instance's maxLimit, so two
    /// selectors with maxLimit 4 (max 2 each) can reach 2 + 2 = 4 together and no more.
    /// </summary>
    private static int totalCount;

    private Side side;

    private List<TextSprite> counterTexts = new List<TextSprite>();

    private TextSprite valueText;

    private TextSprite countText;

    private TextSprite separatorText;

    private TextSprite maxText;

    private TextSprite titleText;

    private Sprite titleImage;

    private List<ChevronIcon> emptyStars = new List<ChevronIcon>();

    private List<ChevronIcon> filledStars = new List<ChevronIcon>();

    internal CountSelector(SpriteContainer container, Vector2 position, Side screenSide)
    {
        side = screenSide;
        // The base coordinates are divided by TextureDensity times the area ratio; the title text
        // and image use the same scaling.
        valueText = new TextSprite(string.Empty, 20f, new Vector2(480f, 946f) / (Drawable2.TextureDensity * DisplayInfo.Area.GetRatio()), 1.01f, true, Color.White)
        {
            Field = (screenSide == Side.Right ? Anchor.TopRight : Anchor.TopLeft),
            Origin = osu.Graphics.Sprites.Origins.Centre
        };
        valueText.SetTypeface(AnchorMode.Normal);
        valueText.SetFixedWidth(true);
        valueText.SetBorder(false);
        container.Add(valueText);
        titleText = new TextSprite(string.Empty, 16f, new Vector2(110f, 78f) / (Drawable2.TextureDensity * DisplayInfo.Area.GetRatio()), 1.01f, true, Color.White)
        {
            Field = (screenSide == Side.Right ? Anchor.TopRight : Anchor.TopLeft),
            Origin = ((screenSide == Side.Right) ? osu.Graphics.Sprites.Origins.BottomRight : osu.Graphics.Sprites.Origins.BottomLeft)
        };
        titleText.SetTypeface(AnchorMode.Bold);
        titleText.SetBold(true);
        titleText.SetBorder(false);
        container.Add(titleText);
        Sprite image = (titleImage = new Sprite(null, new Vector2(57f, 78f) / (Drawable2.TextureDensity * DisplayInfo.Area.GetRatio()), 1.01f, true, Color.White)
        {
            Field = (screenSide == Side.Right ? Anchor.TopRight : Anchor.TopLeft),
            Origin = osu.Graphics.Sprites.Origins.Centre,
            Scale = 0.3f
        });
        container.Add(image);
        // The count text sits 6 units above position. The separator and max texts are placed next
        // to it by SetMaxLimit.
        counterTexts.Add(countText = new TextSprite(StringTable.Get(-1423699155), 60f / Drawable2.TextureDensity / 1.6f, position - new Vector2(0f, 6f), 1.01f, true, Color.White)
        {
            Origin = osu.Graphics.Sprites.Origins.Centre
        });
        countText.SetTypeface(AnchorMode.Large);
        countText.SetBorder(false);
        counterTexts.Add(separatorText = new TextSprite(StringTable.Get(-1423577750), 20f / Drawable2.TextureDensity / 1.6f, position, 1.01f, true, Color.White)
        {
            Origin = osu.Graphics.Sprites.Origins.TopLeft
        });
        separatorText.SetTypeface(AnchorMode.Normal);
        // Separator and max texts start transparent; UpdateVisibility fades all three counter
        // texts in only when star mode is off.
        separatorText.Alpha = 0f;
        separatorText.SetBorder(false);
        counterTexts.Add(maxText = new TextSprite(StringTable.Get(-1423699155), 20f / Drawable2.TextureDensity / 1.6f, position, 1.01f, true, Color.White)
        {
            Origin = osu.Graphics.Sprites.Origins.TopLeft
        });
        maxText.SetTypeface(AnchorMode.Normal);
        maxText.Alpha = 0f;
        maxText.SetBold(true);
        maxText.SetBorder(false);
        // The three counter texts are kept in one list so they are always faded together.
        container.Add(counterTexts);
        // Builds seven empty/filled star pairs at the same spot, with the filled star starting
        // transparent over its empty twin; the origins are mirrored per side so the row grows away
        // from the screen edge.
        for (int i = 0; i < 7; i++)
        {
            ChevronIcon emptyStar = new ChevronIcon(IconKind.star_o, 25f, position) { Depth = 1.01f, Origin = ((screenSide == Side.Left) ? osu.Graphics.Sprites.Origins.BottomRight : osu.Graphics.Sprites.Origins.BottomLeft), Alpha = 1f };
            emptyStar.SetBorder(false);
            ChevronIcon filledStar = new ChevronIcon(IconKind.star, 25f, position) { Depth = 1.01f, Origin = ((screenSide == Side.Left) ? osu.Graphics.Sprites.Origins.BottomRight : osu.Graphics.Sprites.Origins.BottomLeft), Alpha = 0f };
            filledStar.SetBorder(false);
            emptyStars.Add(emptyStar);
            container.Add(emptyStar);
            filledStars.Add(filledStar);
            container.Add(filledStar);
            // Each later star is shifted from the previous one by its measured width / 1.5 + 4, to
            // the right for Side.Right and to the left for Side.Left.
            if (i != 0)
            {
                emptyStars[i].Position.X = emptyStars[i - 1].Position.X + (float)(((screenSide == Side.Right) ? 1 : (-1)) * ((emptyStars[i].MeasureText().X / 1.5f) + 4f));
                filledStars[i].Position.X = filledStars[i - 1].Position.X + (float)(((screenSide == Side.Right) ? 1 : (-1)) * ((filledStars[i].MeasureText().X / 1.5f) + 4f));
            }
        }
        // Sets the initial fades; with maxLimit 1 this shows star 1 as a dim outline.
        UpdateVisibility();
        // Mouse clicks reach OnClick through the overlay input layer at the highest priority.
        InputManager.Register(InputLayer.Overlay, OnClick, osu.Input.InputTargetPriority.Highest, InputFlags.Mouse);
    }

    /// <summary>
    /// Half the limit rounded up and floored at 0: 5 gives 3, 4 gives 2, 0 gives 0, and -3 gives
    /// max(0, ceil(-1.5)) = 0.
    /// </summary>
    internal int ComputeMaxValue()
    {
        return (int)Math.Max(0.0, Math.Ceiling((double)maxLimit / 2.0));
    }

    internal bool IsAtMaxValue()
    {
        return GetCurrentValue() == ComputeMaxValue();
    }

    internal int GetDisplayedValue()
    {
        return displayedValue;
    }

    private void SetDisplayedValue(int value)
    {
        displayedValue = value;
    }

    internal int GetCurrentValue()
    {
        return currentValue;
    }

    private void SetCurrentValue(int value)
    {
        currentValue = value;
    }

    internal int GetMaxLimit()
    {
        return maxLimit;
    }

    /// <summary>
    /// Does nothing when the limit is unchanged. Otherwise it rewrites the max text and lays out
    /// the counter again, and UpdateVisibility lowers currentValue with Decrement calls if it is
    /// above the new maximum.
    /// </summary>
    internal void SetMaxLimit(int limit)
    {
        if (maxLimit != limit)
        {
            maxLimit = limit;
            maxText.SetText(ComputeMaxValue().ToString());
            // Width of the "separator + max" group in layout units, plus a 4-unit gap; the group
            // is centred under the count by subtracting half of this.
            float width = ((separatorText.MeasureText().X + maxText.MeasureText().X) / 1.6f) + 4f;
            float top = countText.Position.Y + (countText.MeasureText().Y / 1.6f / 2f);
            // Centres the count over the first star by moving half a star width away from the edge
            // side.
            countText.Position.X = emptyStars[0].Position.X + (float)(((side == Side.Right) ? 1 : (-1)) * (emptyStars[0].MeasureText().X / 2f));
            separatorText.Position.X = countText.Position.X - (width / 2f) - 2f;
            maxText.Position.X = separatorText.Position.X + 4f + (separatorText.MeasureText().X / 1.6f);
            separatorText.Position.Y = (maxText.Position.Y = top);
            UpdateVisibility();
        }
    }

    internal bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// Only a real change triggers UpdateVisibility; going inactive fades every star and counter
    /// text out and blocks Increment, Decrement and Reset.
    /// </summary>
    internal void SetActive(bool value)
    {
        if (active != value)
        {
            active = value;
            UpdateVisibility();
        }
    }

    internal bool IsMouseEnabled()
    {
        return mouseEnabled;
    }

    /// <summary>
    /// Only the value text's fade follows this flag, over 100 ms in either direction.
    /// </summary>
    internal void SetMouseEnabled(bool value)
    {
        if (mouseEnabled != value)
        {
            mouseEnabled = value;
            if (!mouseEnabled)
            {
                valueText.FadeOut(100, EasingType.None, 0);
            }
            else
            {
                valueText.FadeIn(100, EasingType.None, 0);
            }
        }
    }

    /// <summary>
    /// The limit of 7 matches the seven star pairs built in the constructor.
    /// </summary>
    private bool ShowsStars()
    {
        return ComputeMaxValue() <= 7;
    }

    /// <summary>
    /// The title is set before the texture load, so it still shows when the load throws; the
    /// exception is logged and the call returns normally.
    /// </summary>
    internal void LoadImage(string name)
    {
        titleText.SetText(name);
        try
        {
            // The file name is the given name passed through ByteEncoder.EncodeFileName, inside
            // the image directory.
            titleImage.SetTexture(TextureLoader.Load(Path.Combine(StoragePaths.GetImageDirectory(), ByteEncoder.EncodeFileName(name)), TextureKind.External, null));
        }
        catch (Exception ex)
        {
            Logger.Log(string.Format(StringTable.Get(-1423577757), name, ex), LogTarget.Runtime, LogLevel.Important);
        }
        // Runs after success or failure, scaling the image so its drawn width is 74 /
        // TextureDensity.
        titleImage.Scale = 74f / Drawable2.TextureDensity / titleImage.DrawWidth;
    }

    /// <summary>
    /// Marks the text as changed only when the bounds really differ, so an unchanged value causes
    /// no re-layout.
    /// </summary>
    internal void SetTitlePosition(Vector2 offset)
    {
        if (!(offset == titleText.TextBounds))
        {
            titleText.TextBounds = offset;
            titleText.TextChanged = true;
        }
    }

    /// <summary>
    /// A null or 0 value shows empty text, and null is stored as a displayed value of 0.
    /// Highlighted values are bold at size 25, others normal at size 20.
    /// </summary>
    internal void SetValueText(int? value, bool highlighted)
    {
        valueText.SetText((value.HasValue && value != 0) ? value.Value.ToString(StringTable.Get(-1423577686), DisplayInfo.Culture) : string.Empty);
        SetDisplayedValue(value.GetValueOrDefault());
        valueText.SetTypeface((!highlighted) ? AnchorMode.Normal : AnchorMode.Bold);
        valueText.SetBold(highlighted);
        valueText.SetTextSize(highlighted ? 25 : 20);
    }

    /// <summary>
    /// Three guards: the selector must be active, below its own maximum, and the shared totalCount
    /// must not have reached this instance's maxLimit.
    /// </summary>
    internal void Increment()
    {
        if (IsActive() && GetCurrentValue() != ComputeMaxValue() && totalCount != GetMaxLimit())
        {
            SetCurrentValue(GetCurrentValue() + 1);
            totalCount++;
            countText.SetText(GetCurrentValue().ToString());
            // Any running scale animation is removed first, so quick repeated clicks restart the
            // 1.5 to 1 pop over 100 ms instead of stacking.
            countText.Transformations.RemoveAll((Transformation transformation) => transformation.Type == AnimationType.Scale);
            countText.Transformations.Add(new Transformation(AnimationType.Scale, 1.5f, 1f, DisplayInfo.Time, DisplayInfo.Time + 100, EasingType.None));
            // After the step, currentValue N maps to star index N - 1; going from 2 to 3 fades in
            // filledStars[2].
            if (ShowsStars() && GetCurrentValue() <= 7)
            {
                filledStars[GetCurrentValue() - 1].FadeIn(200, EasingType.None, 0);
            }
        }
    }

    /// <summary>
    /// Lowers both this instance's value and the shared total; a value of 0 is the only floor
    /// checked.
    /// </summary>
    internal void Decrement()
    {
        if (IsActive() && GetCurrentValue() != 0)
        {
            SetCurrentValue(GetCurrentValue() - 1);
            totalCount--;
            countText.SetText(GetCurrentValue().ToString());
            // After the step, the star to clear has index currentValue; going from 3 to 2 fades
            // out filledStars[2]. The < 7 test keeps the index within 0..6.
            if (ShowsStars() && GetCurrentValue() < 7)
            {
                filledStars[GetCurrentValue()].FadeOut(200, EasingType.None, 0);
            }
        }
    }

    /// <summary>
    /// Steps down through Decrement so totalCount falls by the same amount; when inactive the loop
    /// does not run, but the value text is still cleared.
    /// </summary>
    internal void Reset()
    {
        while (GetCurrentValue() > 0 && IsActive())
        {
            Decrement();
        }
        valueText.SetText(string.Empty);
    }

    /// <summary>
    /// First clamps currentValue to the maximum, then fades parts in or out. In star mode with
    /// maximum 3 and value 1, star 1 is filled, stars 2 and 3 show outlines at 0.25 alpha, and
    /// stars 4 to 7 are hidden.
    /// </summary>
    private void UpdateVisibility()
    {
        // Clamping happens only while active, because Decrement refuses to run otherwise.
        while (GetCurrentValue() > ComputeMaxValue() && IsActive())
        {
            Decrement();
        }
        if (IsActive())
        {
            if (!ShowsStars())
            {
                counterTexts.ForEach(delegate (TextSprite text)
                {
                    text.FadeIn(200, EasingType.None, 0);
                });
                emptyStars.ForEach(delegate (ChevronIcon star)
                {
                    star.FadeOut(200, EasingType.None, 0);
                });
                filledStars.ForEach(delegate (ChevronIcon star)
                {
                    star.FadeOut(200, EasingType.None, 0);
                });
            }
            else
            {
                counterTexts.ForEach(delegate (TextSprite text)
                {
                    text.FadeOut(200, EasingType.None, 0);
                });
                // Stars are numbered from 1 here, so index star - 1 addresses the lists.
                for (int star = 1; star <= 7; star++)
                {
                    if (star > ComputeMaxValue())
                    {
                        emptyStars[star - 1].FadeOut(200, EasingType.None, 0);
                        filledStars[star - 1].FadeOut(200, EasingType.None, 0);
                        continue;
                    }
                    if (star > GetCurrentValue())
                    {
                        filledStars[star - 1].FadeOut(200, EasingType.None, 0);
                    }
                    else
                    {
                        filledStars[star - 1].FadeIn(200, EasingType.None, 0);
                    }
                    emptyStars[star - 1].FadeTo(0.25f, 200, EasingType.None);
                }
            }
        }
        else
        {
            counterTexts.ForEach(delegate (TextSprite text)
            {
                text.FadeOut(200, EasingType.None, 0);
            });
            emptyStars.ForEach(delegate (ChevronIcon star)
            {
                star.FadeOut(200, EasingType.None, 0);
            });
            filledStars.ForEach(delegate (ChevronIcon star)
            {
                star.FadeOut(200, EasingType.None, 0);
            });
        }
    }

    private bool OnClick(object sender, EventArgs e)
    {
        // Returning false leaves the click to other handlers. That happens for clicks below the
        // first entry of Metrics.BandCorners, and for clicks on the other half of the screen.
        if (InputState.GetMousePosition().Y > Metrics.BandCorners[0].Y)
        {
            return false;
        }
        if (side == Side.Left && InputState.GetMousePosition().X > Metrics.WindowPixels.X / 2f)
        {
            return false;
        }
        if (side == Side.Right && InputState.GetMousePosition().X <= Metrics.WindowPixels.X / 2f)
        {
            return false;
        }
        // The left button wins when both are pressed; the click counts as handled even if neither
        // button is down or the step is refused.
        if (InputState.GetLeftButton() == ButtonState.Pressed)
        {
            Increment();
        }
        else if (InputState.GetRightButton() == ButtonState.Pressed)
        {
            Decrement();
        }
        return true;
    }
}

/// <summary>
/// Carries no message or data of its own.
/// </summary>
internal sealed class CancelException : Exception
{
    public CancelException()
    {
    }
}

/// <summary>
/// Wraps a Dictionary; the indexer, ContainsKey, RemoveEntry, GetKeys, GetValues and ClearEntries
/// take the syncRoot lock, while GetCount reads without it. GetSyncRoot exposes the same lock
/// object.
/// </summary>
internal sealed class SyncDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> entries;

    private readonly object syncRoot;

    public SyncDictionary()
    {
        syncRoot = new object();
        entries = new Dictionary<TKey, TValue>();
    }

    public int GetCount()
    {
        return entries.Count;
    }

    public bool ContainsKey(TKey key)
    {
        lock (syncRoot)
        {
            return entries.ContainsKey(key);
        }
    }

    /// <summary>
    /// Removing a key that is not present leaves the dictionary unchanged.
    /// </summary>
    public void RemoveEntry(TKey key)
    {
        lock (syncRoot)
        {
            entries.Remove(key);
        }
    }

    public object GetSyncRoot()
    {
        return syncRoot;
    }

    public TValue this[TKey key]
    {
        get
        {
            lock (syncRoot)
            {
                // A missing key throws KeyNotFoundException from the inner Dictionary; the setter
                // adds the key or overwrites its value.
                return entries[key];
            }
        }
        set
        {
            lock (syncRoot)
            {
                entries[key] = value;
            }
        }
    }

    /// <summary>
    /// Returns the dictionary's live key collection, so enumerating it happens after this lock has
    /// been released.
    /// </summary>
    public Dictionary<TKey, TValue>.KeyCollection GetKeys()
    {
        lock (syncRoot)
        {
            return entries.Keys;
        }
    }

    public Dictionary<TKey, TValue>.ValueCollection GetValues()
    {
        lock (syncRoot)
        {
            return entries.Values;
        }
    }

    public void ClearEntries()
    {
        lock (syncRoot)
        {
            entries.Clear();
        }
    }
}

/// <summary>
/// A tooltip that trails the cursor. SetText turns hovering on or off, Update accumulates hover
/// time and fades in after hoverDelay, and the text is cleared only once the fade-out has finished.
/// </summary>
internal sealed class FadingTooltip : TextSprite
{
    internal int showDuration = 200;

    internal int hideDuration = 200;

    /// <summary>
    /// Set by SetText: true for non-empty text while the window has focus or the mouse is inside
    /// it.
    /// </summary>
    internal bool isHovered;

    internal double hoverDelay = 120.0;

    private TransitionMode transition = TransitionMode.None;

    /// <summary>
    /// Gap between the cursor and the tooltip's top-left corner, before the ratio scaling.
    /// </summary>
    private static readonly Vector2 cursorOffset = new Vector2(10f, 10f);

    private bool visible;

    private double hoverTime;

    private bool clearPending;

    internal FadingTooltip(string text, float textSize, Vector2 position, Vector2 bounds, float depth, bool alwaysDraw, Color colour, bool shadow = true)
        : base(text, textSize, position, bounds, depth, alwaysDraw, colour, shadow)
    {
        Origin = osu.Graphics.Sprites.Origins.TopLeft;
        Alpha = 0f;
        CornerRadius = new Vector4(4f, 4f, 4f, 4f);
        Field = Anchor.TopLeft;
        SetBackgroundColour(new Color(10, 10, 10, 230));
        SetBorderColour(new Color(80, 80, 80, 255));
    }

    internal bool IsVisible()
    {
        return visible;
    }

    private void SetVisible(bool value)
    {
        visible = value;
    }

    internal override string GetText()
    {
        return base.GetText();
    }

    /// <summary>
    /// Non-empty text that equals the current text returns early, leaving the bounds as they are.
    /// </summary>
    internal override void SetText(string text)
    {
        isHovered = !string.IsNullOrEmpty(text) && (InputState.WindowFocused || InputState.MouseInWindow);
        // Clearing while the tooltip is still visible is deferred. The text stays during the fade,
        // and the update clears it once Alpha reaches 0.
        if (string.IsNullOrEmpty(text) && Alpha > 0f)
        {
            clearPending = true;
        }
        else
        {
            if (!(GetText() != text))
            {
                return;
            }
            clearPending = false;
            base.SetText(text);
            TextBounds = Vector2.Zero;
            // Bounds are first reset to zero so the measurement is unconstrained; text wider than
            // 400 is then wrapped at a width of 400.
            if (MeasureText().X > 400f)
            {
                TextBounds = new Vector2(400f, 0f);
            }
        }
    }

    public override bool Draw()
    {
        return base.Draw();
    }

    /// <summary>
    /// The transition field keeps Show and Hide from restarting the same fade on every frame.
    /// </summary>
    internal void Show()
    {
        if (transition != TransitionMode.Visible)
        {
            FadeIn(showDuration, EasingType.None, 0);
            transition = TransitionMode.Visible;
            SetVisible(true);
        }
    }

    internal void Hide()
    {
        if (transition != TransitionMode.Hidden)
        {
            FadeOut(hideDuration, EasingType.None, 0);
            transition = TransitionMode.Hidden;
            SetVisible(false);
        }
    }

    /// <summary>
    /// While the tooltip is visible or hovered, it is resized and placed each frame; otherwise a
    /// pending clear is applied and the hover timer resets.
    /// </summary>
    public override UpdateResult Update()
    {
        if (Alpha > 0f || isHovered)
        {
            // Text size follows screen height: 1024 px gives 9, 1280 gives 8, and 768 gives 10.
            SetTextSize(9f - ((float)(DisplayInfo.Area.HeightPixels - 1024) / 256f));
            Vector2 size = MeasureText() * DisplayInfo.Area.GetRatio();
            // Pixels by which the tooltip, plus twice the cursor offset, would extend past the
            // right and bottom edges; positive means it overflows.
            Vector2 overflow = InputState.GetMousePosition() + size - new Vector2(DisplayInfo.Area.WidthPixels, DisplayInfo.Area.HeightPixels) + cursorOffset * DisplayInfo.Area.GetRatio() * 2f;
            Vector2 target = (InputState.GetMousePosition() + cursorOffset) / DisplayInfo.Area.GetRatio();
            // Within 120 px of the right edge, a tooltip narrower than that zone flips to the left
            // of the cursor by its width plus 20. Otherwise it is pushed back by the overflow. The
            // vertical check below does the same with an 80 px zone.
            if (target.X > (float)(DisplayInfo.Area.WidthPixels - 120) && size.X < (float)(DisplayInfo.Area.WidthPixels - 120))
            {
                target.X -= (size.X + 20f) / DisplayInfo.Area.GetRatio();
            }
            else if (overflow.X > 0f)
            {
                target.X -= overflow.X / DisplayInfo.Area.GetRatio();
            }
            if (target.Y > (float)(DisplayInfo.Area.HeightPixels - 80) && size.Y < (float)(DisplayInfo.Area.HeightPixels - 80))
            {
                target.Y -= (size.Y + 20f) / DisplayInfo.Area.GetRatio();
            }
            else if (overflow.Y > 0f)
            {
                target.Y -= overflow.Y / DisplayInfo.Area.GetRatio();
            }
            Position = target;
        }
        else
        {
            // SetText(null) at Alpha 0 takes the non-deferred branch and clears the text for real.
            if (clearPending && Alpha == 0f)
            {
                SetText(null);
            }
            hoverTime = 0.0;
        }
        // Show fires only after hoverTime exceeds hoverDelay; hovering that ends early resets the
        // timer in the branch above once Alpha is 0.
        if (isHovered && !IsVisible())
        {
            hoverTime += DisplayInfo.ElapsedTime;
            if (hoverTime > hoverDelay)
            {
                Show();
            }
        }
        else if (!isHovered && IsVisible())
        {
            Hide();
        }
        return base.Update();
    }
}

/// <summary>
/// Tracks one report through isPending (sent, awaiting MarkReported) and isReported; a locked entry
/// counts as reported and is not cleared by ResetIfUnlocked.
/// </summary>
internal sealed class ReportEntry : ReportBase
{
    internal bool isReported;

    public bool IsTemporary;

    public bool IsPinned;

    private int lastReportTime;

    internal bool isPending;

    private bool locked;

    internal List<NotificationMessage> messages = new List<NotificationMessage>();

    internal string statusText = string.Empty;

    internal ReportEntry(string name, bool temporary)
    {
        Name = name;
        IsTemporary = temporary;
    }

    public ReportEntry(BinaryReaderBase reader)
        : base(reader)
    {
    }

    /// <summary>
    /// True when Name lacks the StringTable prefix.
    /// </summary>
    public bool IsRemote()
    {
        return !Name.StartsWith(StringTable.Get(-1423699491));
    }

    public bool IsLocked()
    {
        return locked;
    }

    public void SetLocked(bool value)
    {
        locked = value;
        if (value)
        {
            isReported = true;
        }
    }

    /// <summary>
    /// Returns true when the entry is already reported or a new report was sent, and false when one
    /// is pending or throttled.
    /// </summary>
    public bool TryReport(bool force)
    {
        // One specific name always bypasses the throttle.
        force |= Name == StringTable.Get(-1423598176);
        if (isReported)
        {
            return true;
        }
        if (isPending)
        {
            return false;
        }
        // lastReportTime 0 means never sent. Otherwise a report is throttled for 10000 time units;
        // last 5000 and now 12000 gives 7000, which is under the limit, so false is returned.
        if (!force && lastReportTime > 0 && DisplayInfo.Time - lastReportTime < 10000)
        {
            return false;
        }
        lastReportTime = DisplayInfo.Time;
        EventBus.Send(EventKind.ReportSubmit, new ReportPayload(Name));
        messages.Add(new NotificationMessage(StringTable.Get(-1423553001), string.Empty, Color.LightCoral));
        isPending = true;
        return true;
    }

    /// <summary>
    /// Sends a retract event only for a reported entry, then clears both flags and the status text.
    /// </summary>
    public void Retract()
    {
        if (isReported)
        {
            EventBus.Send(EventKind.ReportRetract, new ReportPayload(Name));
            isReported = false;
            isPending = false;
            statusText = string.Empty;
        }
    }

    internal void MarkReported()
    {
        if (!isReported)
        {
            isReported = true;
            isPending = false;
            statusText = string.Empty;
            messages.Add(new NotificationMessage(StringTable.Get(-1423552909) + Name + StringTable.Get(-1423683389), string.Empty, Color.YellowGreen));
        }
    }

    /// <summary>
    /// Locked entries keep their reported state; others return to unreported with no pending
    /// submission.
    /// </summary>
    internal void ResetIfUnlocked()
    {
        if (!locked)
        {
            isReported = false;
            isPending = false;
            statusText = string.Empty;
        }
    }
}

/// <summary>
/// Shows lines written to System.Diagnostics Debug as a stack of text sprites that fade and slide
/// away after a delay based on their length.
/// </summary>
internal sealed class DebugOverlay : OverlayScreen
{
    private DebugLogListener listener;

    private bool shown;

    private static Vector2 lineOffset = new Vector2(0f, 0f);

    private static Color fadedColour = new Color(0, 0, 0, 180);

    private static Color highlightColour = new Color(50, 176, 255, 180);

    internal DebugOverlay()
        : base(true)
    {
        SetShown(true);
        listener = new DebugLogListener();
        // A listener registered under a StringTable name is removed before this overlay's own
        // listener is added.
        Debug.Listeners.Remove(StringTable.Get(-1423629237));
        Debug.Listeners.Add(listener);
    }

    internal bool IsShown()
    {
        return shown;
    }

    internal void SetShown(bool value)
    {
        shown = value;
    }

    internal void ToggleShown()
    {
        SetShown(!IsShown());
        DebugConsole.ShowMessage(StringTable.Get(-1423560213) + ((!IsShown()) ? StringTable.Get(-1423669497) : StringTable.Get(-1423560243)) + StringTable.Get(-1423560225));
    }

    /// <summary>
    /// Sprite alpha follows the shown flag each frame; drained lines are still logged and added
    /// while hidden.
    /// </summary>
    internal override void Update()
    {
        base.Update();
        if (spriteManager != null)
        {
            spriteManager.Alpha = IsShown() ? 1 : 0;
        }
        // Empty lines are skipped; each other line is logged at Verbose and gets its own sprite.
        foreach (string item in listener.DrainLines())
        {
            if (string.IsNullOrEmpty(item))
            {
                continue;
            }
            Logger.Log(item, LogTarget.Debug, LogLevel.Verbose);
            TextSprite sprite = new TextSprite(item, 9f, lineOffset, 1f, true, Color.White)
            {
                Field = Anchor.Debug,
                Origin = osu.Graphics.Sprites.Origins.BottomLeft,
                TextSmooth = false
            };
            sprite.SetBackgroundColour(highlightColour);
            sprite.TextShadow = false;
            sprite.SetBorder(true);
            // Every existing line moves down by the new line's height / 0.625 / ratio before the
            // new sprite is added, so the newest sits at lineOffset.
            spriteManager.SpriteList.ForEach(delegate (Drawable2 line)
            {
                line.Position.Y += lineOffset.Y + sprite.MeasureText().Y / 0.625f / DisplayInfo.Area.GetRatio();
            });
            // At most one sprite is removed per new line: the first in SpriteList, once it is
            // below Y 480.
            if (spriteManager.SpriteList.Count > 0 && spriteManager.SpriteList[0].Position.Y > 480f)
            {
                spriteManager.Remove(spriteManager.SpriteList[0]);
            }
            spriteManager.Add(sprite);
            // Dismissal waits 100 ms per character (a 20-character line stays 2000 ms), then fades
            // out and slides left by its own width. The highlight background switches to the faded
            // colour after 320 ms.
            DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(delegate
            {
                sprite.AlwaysDraw = false;
                sprite.FadeOut(200, EasingType.OutQuad, 0);
                sprite.MoveToX(0f - sprite.MeasureText().X, 200, EasingType.OutQuad);
            }), sprite.GetText().Length * 100, false);
            DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(delegate
            {
                sprite.SetBackgroundColour(fadedColour);
            }), 320, false);
        }
    }
}

/// <summary>
/// Selects array elements by position from every token in the current set.
/// </summary>
internal sealed class IndexFilter : PathFilter
{
    internal List<int> indices;

    public IndexFilter(List<int> indexList)
    {
        indices = indexList;
    }

    /// <summary>
    /// Output is token-major: indices [0, 2] over arrays a and b yield a[0], a[2], b[0], b[2], with
    /// null results skipped.
    /// </summary>
    public override IEnumerable<JToken> ExecuteFilter(JToken root, IEnumerable<JToken> current, bool errorWhenNoMatch)
    {
        foreach (JToken token in current)
        {
            foreach (int index in indices)
            {
                JToken match = PathFilter.GetTokenIndex(token, errorWhenNoMatch, index);
                if (match != null)
                {
                    yield return match;
                }
            }
        }
    }
}

/// <summary>
/// Reads JSON into ExpandoObject graphs: objects become ExpandoObject, arrays become
/// List&lt;object&gt;, and primitives keep reader.Value. CanWrite is false, so the serializer does
/// not route writing through WriteJson.
/// </summary>
[ComVisible(false)]
public sealed class ExpandoObjectConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        return ReadValue(reader);
    }

    /// <summary>
    /// Non-primitive tokens other than object and array starts throw, with the token type in the
    /// message.
    /// </summary>
    private object ReadValue(JsonReader reader)
    {
        if (!reader.MoveToContent())
        {
            throw JsonExceptions.Create(reader, StringTable.Get(-1423680876));
        }
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                return ReadObject(reader);
            case JsonToken.StartArray:
                return ReadList(reader);
            default:
                if (JsonTokens.IsPrimitiveToken(reader.TokenType))
                {
                    return reader.Value;
                }
                throw JsonExceptions.Create(reader, StringUtils.FormatWith(StringTable.Get(-1423680827), CultureInfo.InvariantCulture, reader.TokenType));
        }
    }

    /// <summary>
    /// Comment tokens inside the array are skipped; reaching the end of input before EndArray
    /// throws.
    /// </summary>
    private object ReadList(JsonReader reader)
    {
        IList<object> list = new List<object>();
        while (reader.Read())
        {
            switch (reader.TokenType)
            {
                case JsonToken.EndArray:
                    return list;
                default:
                    {
                        object item = ReadValue(reader);
                        list.Add(item);
                        break;
                    }
                case JsonToken.Comment:
                    break;
            }
        }
        throw JsonExceptions.Create(reader, StringTable.Get(-1423680876));
    }

    /// <summary>
    /// Tokens other than property names, EndObject and comments are passed over. A property name
    /// with no following token throws, as does input ending before EndObject.
    /// </summary>
    private object ReadObject(JsonReader reader)
    {
        IDictionary<string, object> dictionary = new ExpandoObject();
        while (reader.Read())
        {
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        string key = reader.Value.ToString();
                        if (!reader.Read())
                        {
                            throw JsonExceptions.Create(reader, StringTable.Get(-1423680876));
                        }
                        object value = ReadValue(reader);
                        // A repeated key overwrites the earlier value, so the last occurrence
                        // wins.
                        dictionary[key] = value;
                        break;
                    }
                case JsonToken.EndObject:
                    return dictionary;
                case JsonToken.Comment:
                    break;
            }
        }
        throw JsonExceptions.Create(reader, StringTable.Get(-1423680876));
    }

    /// <summary>
    /// Only ExpandoObject itself is accepted, not subclasses or interfaces.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ExpandoObject);
    }

    public override bool CanWrite => false;
}
