/*
 * Runs the multiplayer room screen: Initialize builds every sprite once, and Update redraws them
 * from the static CurrentMatch whenever the playersDirty flag is set. The static entry points
 * UpdateMatch, EnterMatch, LeaveMatch and PromoteToHost need no live screen. They change shared
 * state and raise the static dirty flags (playersDirty, beatmapChanged, hostStateDirty), which the
 * next Update consumes in a fixed order: slot rows, then the beatmap panel, then the host layout,
 * then the mod icons. Local edits by the host change fields of CurrentMatch directly and then send
 * a MatchChangeSettings, MatchChangeMods or MatchChangePassword event through EventBus, which
 * takes the match object or an IntPayload. Initialize needs CurrentMatch set beforehand; without
 * it the screen sends the player back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using osu.Graphics.Sprites;
using osu.Input;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Helpers;

internal sealed class MatchSetup : ScreenBase
{
    /// <summary>
    /// True only after updateBeatmap finds a library beatmap that passes ProcessHeaders and whose
    /// checksum equals the match checksum. It is static so that EnterMatch can read it and leave
    /// the match instead of starting play without the map.
    /// </summary>
    private static bool beatmapAvailable;
    /// <summary>
    /// Set when the local host role may have changed. Update then calls applyHostLayout(false),
    /// which clears the flag again.
    /// </summary>
    private static bool hostStateDirty;
    /// <summary>
    /// Recomputed on every slot refresh in Update from CurrentMatch.hostId and the slot ids.
    /// PromoteToHost also sets it to true directly.
    /// </summary>
    public static bool IsHost;
    /// <summary>
    /// Replaced as a whole by UpdateMatch and EnterMatch. While it is null, Initialize returns to
    /// the lobby and Update returns to the menu.
    /// </summary>
    public static MatchState CurrentMatch;
    /// <summary>
    /// Raised when the match checksum or play mode changes, or when an update download finishes.
    /// updateBeatmap rebuilds the panel and clears it.
    /// </summary>
    private static bool beatmapChanged;
    /// <summary>
    /// Gates the whole refresh block in Update. Nothing in the slot rows, labels or mod icons is
    /// redrawn until some path sets it.
    /// </summary>
    private static bool playersDirty;

    /// <summary>
    /// The last observed result of "every used slot is ready". It is compared each refresh so that
    /// the all-ready sample plays only when that result turns true, not on every frame.
    /// </summary>
    private bool allReady;
    private Layer tbSetPassword;
    private Layer tbChangeBeatmap;
    private Layer tbLeaveMatch;
    private Layer tbMods;
    private Layer tbReady;
    private SelectableItem tbGameName;
    private DropdownControl tcScoringType;
    private DropdownControl tcTeamMode;
    private DropdownControl ddComboColour;
    private TextSprite comboColourLabel;
    private TextSprite tbHostStatus;

    /// <summary>
    /// Snapshot of ModUtils.ModStatus taken before the mod dialog opens. modSelect_OnClose compares
    /// against it so that an unchanged selection sends nothing.
    /// </summary>
    private Mods lastMods;
    /// <summary>
    /// The password text shown when the dialog opened. passwordSet sends a change only when the
    /// dialog text differs from it.
    /// </summary>
    private string lastPassword;
    /// <summary>
    /// Stops Update from retrying the audio load each frame. It is set after a load failure and
    /// while paused, and cleared when updateBeatmap installs an available map.
    /// </summary>
    private bool audioSuppressed;
    /// <summary>
    /// Set by the download callbacks. The next Update rescans the beatmap library and skips the
    /// rest of that frame.
    /// </summary>
    private bool reloadBeatmapsPending;
    /// <summary>
    /// Disposed and recreated on every updateBeatmap call. It stays null until the first call, so
    /// every user checks for null first.
    /// </summary>
    private BeatmapPanel beatmapPanel;
    /// <summary>
    /// Cached CurrentMatch.IsTeamMode() for the slot loop. It is refreshed at the start of each
    /// refresh.
    /// </summary>
    private bool teamMode;

    /// <summary>
    /// One-shot request, consumed by loadUserPanel, to refresh the local user panel on the next
    /// Initialize.
    /// </summary>
    internal static bool ResetUserPanel;
    /// <summary>
    /// Arms the two-step leave in OnLeaveRequested: the first request only warns, the second
    /// changes to the lobby. Initialize resets it.
    /// </summary>
    private static bool leaveRequested;
    /// <summary>
    /// Set by the constructor and cleared by Dispose, so that static EnterMatch can reapply mods on
    /// a live screen.
    /// </summary>
    private static MatchSetup instance;

    private Checkbox cbFreeMods;
    private TextSprite playersHeader;
    /// <summary>
    /// Kept in a field because passwordSet reads the typed text from it after the dialog closes.
    /// </summary>
    private PasswordDialog password;

    /// <summary>
    /// Every mod icon currently drawn, whether in the header or in a player row. Each icon's Tag
    /// holds the key it was created with, so updateModsSprite can find and remove one group at a
    /// time.
    /// </summary>
    private readonly List<Sprite> modSprites = new List<Sprite>();
    /// <summary>
    /// The slot arrays below all have bMatch.MaxSlots() entries, indexed by slot number, and are
    /// filled once by Initialize.
    /// </summary>
    private readonly Sprite[] playerSlots = new Sprite[bMatch.MaxSlots()];
    private readonly Sprite[] playerLocks = new Sprite[bMatch.MaxSlots()];
    private readonly Sprite[] playerBars = new Sprite[bMatch.MaxSlots()];
    private readonly TextSprite[] playerNames = new TextSprite[bMatch.MaxSlots()];
    private readonly TextSprite[] playerInfo = new TextSprite[bMatch.MaxSlots()];

    /// <summary>
    /// Holds the header, the buttons, the dropdowns, the beatmap panel, the match-wide mod icons
    /// and the user panel. The slot rows live in playerScroll instead.
    /// </summary>
    private readonly SpriteContainer spriteManager = new SpriteContainer(true);
    /// <summary>
    /// Scrollable slot list. Its content rows sit at y = slot * 25, and Update sets its content
    /// height to MaxSlots * 25.
    /// </summary>
    private readonly ScrollContainer playerScroll = new ScrollContainer(new Rectangle(2, 85, (int)(285 * DisplayInfo.Area.GetWidthScale()), 200), Vector2.Zero, true, 0, InputTargetPriority.Default);
    /// <summary>
    /// Maps each mod-icon key to the mods last drawn for it. Unchanged keys are skipped, so icons
    /// are not recreated on every refresh.
    /// </summary>
    private Dictionary<string, Mods> currentRenderedModState = new Dictionary<string, Mods>();

    /// <summary>
    ///     ctor
    /// </summary>
    public MatchSetup(ScreenContext context)
        : base(context)
    {
        // Lets the static members reach the live screen.
        instance = this;
    }

    /// <summary>
    /// Colour picked in the combo colour dropdown. TransparentWhite stands for the Default entry.
    /// It is static, so the choice survives the screen being rebuilt, and Initialize preselects it.
    /// </summary>
    internal static Color TeamColourOverride = Color.TransparentWhite;

    /// <summary>
    ///     Load the interface.
    /// </summary>
    public override void Initialize()
    {
        // Halves the scroll speed of the slot list.
        playerScroll.ScrollSpeed = 0.5f;

        // Resets the beatmap panel's shared state before this screen creates its own panels.
        BeatmapPanel.ResetState();

        // Without a match there is nothing to show, so the screen returns to the lobby before any
        // sprite or handler is set up.
        if (CurrentMatch == null)
        {
            DisplayInfo.SetGameMode(OsuModes.Lobby, false, 0);
            return;
        }

        // A fresh visit starts with the leave request disarmed, so the first Escape only warns.
        leaveRequested = false;

        // Turns replay input off while holding the input sync lock, so input handling does not see
        // a half-updated replay state.
        lock (InputSync.SyncRoot)
        {
            InputManager.SetReplayMode(false);
            InputManager.ReplayActive = false;
        }

        // Dispose unregisters this handler, along with the two connection handlers below.
        KeyboardHandler.Register(InputManager_OnKeyDown);

        // A disconnect or a completed login both rebuild the beatmap panel through updateBeatmap.
        ApiConstants.Disconnected.Add(banchoClient_Disconnect);
        ApiConstants.LoggedIn.Add(banchoClient_LoginComplete);

        // On return from play the session drops back to Waiting. Dispose and LeaveMatch treat
        // Playing as "still in a game".
        if (MatchSession.State == SessionState.Playing)
            MatchSession.State = SessionState.Waiting;

        #region Match Settings

        // The labels are right-aligned at width - 115, with their dropdowns starting 5 pixels to
        // the right at width - 110. The team mode, win condition and combo colour rows sit 20
        // pixels apart, at y = 220, 240 and 260.
        TextSprite label = new TextSprite(Localization.GetString(OsuString.MatchSetup_TeamMode), 12,
            new Vector2(DisplayInfo.Area.GetWidth() - 115, 220), 0.955f, true, Color.White);
        label.SetShadow(true);
        label.Origin = Origins.TopRight;
        spriteManager.Add(label);

        tcTeamMode = new DropdownControl(spriteManager, string.Empty, new Vector2(DisplayInfo.Area.GetWidth() - 110, 220), 90, 0.98f);
        // Each item carries its position in Enum.GetValues order, cast back to MatchTeamTypes.
        // teamMode_Changed receives that value as its sender.
        int index = 0;
        foreach (Enum value in Enum.GetValues(typeof(MatchTeamTypes)))
            tcTeamMode.AddItem(ByteEncoder.GetDescription(value), (MatchTeamTypes)index++);
        // Team mode changes go through teamMode_Changed. That method is also called from Update to
        // mirror server state.
        tcTeamMode.AddSelectionChanged(teamMode_Changed);

        label = new TextSprite(Localization.GetString(OsuString.MatchSetup_WinCondition), 12,
            new Vector2(DisplayInfo.Area.GetWidth() - 115, 240), 0.955f, true, Color.White);
        label.SetShadow(true);
        label.Origin = Origins.TopRight;
        spriteManager.Add(label);

        tcScoringType = new DropdownControl(spriteManager, string.Empty, new Vector2(DisplayInfo.Area.GetWidth() - 110, 240), 90, 0.98f);
        index = 0;
        foreach (Enum value in Enum.GetValues(typeof(MatchScoringTypes)))
            tcScoringType.AddItem(ByteEncoder.GetDescription(value), (MatchScoringTypes)index++);
        // The sender is the selected MatchScoringTypes value. It is written into the match and
        // sent to the server at once.
        tcScoringType.AddSelectionChanged(delegate(object sender, EventArgs e)
        {
            CurrentMatch.matchScoringType = (MatchScoringTypes)sender;
            EventBus.Send(EventKind.MatchChangeSettings, CurrentMatch);
        });

        comboColourLabel = new TextSprite(Localization.GetString(OsuString.MatchSetup_ComboColour), 12,
            new Vector2(DisplayInfo.Area.GetWidth() - 115, 260), 0.955f, true, Color.TransparentWhite);
        comboColourLabel.Origin = Origins.TopRight;
        comboColourLabel.SetShadow(true);
        spriteManager.Add(comboColourLabel);

        // Narrower than the other two dropdowns (60 pixels instead of 90). It stays hidden until
        // teamMode_Changed shows it for a tag mode.
        ddComboColour = new DropdownControl(spriteManager, string.Empty, new Vector2(DisplayInfo.Area.GetWidth() - 110, 260), 60, 0.98f, true, false);
        ddComboColour.Header.ToolTip = Localization.GetString(OsuString.MatchSetup_ComboColour_Tooltip);
        // The Default entry carries TransparentWhite, the same value TeamColourOverride starts
        // with. Each colour entry also carries a 10% lightened variant.
        ddComboColour.AddItem(Localization.GetString(OsuString.General_Default), Color.TransparentWhite);
        ddComboColour.AddItem(StringTable.Get(-1423690172), Color.OrangeRed, ColorUtility.Lighten(Color.OrangeRed, 0.1f));
        ddComboColour.AddItem(StringTable.Get(-1423690172), Color.BlueViolet, ColorUtility.Lighten(Color.BlueViolet, 0.1f));
        ddComboColour.AddItem(StringTable.Get(-1423690172), Color.YellowGreen, ColorUtility.Lighten(Color.YellowGreen, 0.1f));
        ddComboColour.AddItem(StringTable.Get(-1423690172), Color.Yellow, ColorUtility.Lighten(Color.Yellow, 0.1f));
        ddComboColour.AddItem(StringTable.Get(-1423690172), Color.LightPink, ColorUtility.Lighten(Color.LightPink, 0.1f));
        // Preselects the colour kept from an earlier visit.
        ddComboColour.TrySelect(TeamColourOverride, true);
        ddComboColour.AddSelectionChanged(comboColour_Changed);
        // Hidden at start, because only the tag modes show the colour choice.
        ddComboColour.Sprites.ForEach(delegate(Sprite s) { s.Hide(); });

        #endregion

        #region Game Info

        TextSprite header = new TextSprite(Localization.GetString(OsuString.MatchSetup_Header), 30,
            new Vector2(0, 0), 0.955f, true, Color.White);
        header.SetBold(true);
        spriteManager.Add(header);

        // The starting text. applyHostLayout rewrites it whenever the role flips.
        tbHostStatus = new TextSprite(IsHost ? Localization.GetString(OsuString.MatchSetup_YouAreTheHost) : Localization.GetString(OsuString.MatchSetup_YouAreAPlayer), 16,
            new Vector2(4, 26), 0.955f, true, Color.White);
        spriteManager.Add(tbHostStatus);

        // A one-pixel white texture stretched to the screen width by 52, then scaled by 1.6, acts
        // as the dark header band.
        Sprite headerBackground = new Sprite(DisplayInfo.WhitePixel, Anchor.Absolute, Origins.TopLeft, Alignment.Default, new Vector2(0, 0),
            0.68f, true, Color.TransparentBlack, null);
        headerBackground.Alpha = 1;
        headerBackground.VectorScale.X = DisplayInfo.Area.GetWidth();
        headerBackground.VectorScale.Y = 52;
        headerBackground.Scale = 1.6f;
        spriteManager.Add(headerBackground);

        #endregion

        #region Ready

        // Ready and Leave are 300 scaled pixels wide at y = 285. Ready starts 10 pixels right of
        // the centre; Leave starts 310 pixels left of it, leaving a 20 pixel gap between them.
        tbReady = new Layer(Localization.GetString(OsuString.MatchSetup_Ready),
            new Vector2(DisplayInfo.Area.GetWidth() / 2 + 10 * DisplayInfo.Area.GetWidthScale(), 285),
            new Vector2(300 * DisplayInfo.Area.GetWidthScale(), 30), 0.92f, new Color(99, 139, 228), onReadyClicked, true, false, null, true);
        spriteManager.Add(tbReady.Sprites);

        #endregion

        #region Leave

        tbLeaveMatch = new Layer(Localization.GetString(OsuString.MatchSetup_LeaveMatch),
            new Vector2(DisplayInfo.Area.GetWidth() / 2 - 310 * DisplayInfo.Area.GetWidthScale(), 285),
            new Vector2(300 * DisplayInfo.Area.GetWidthScale(), 30), 0.92f, new Color(235, 160, 62), onLeaveMatchClicked, true, false, null, true);
        spriteManager.Add(tbLeaveMatch.Sprites);

        #endregion

        #region Match Options

        TextSprite gameNameHeader = new TextSprite(Localization.GetString(OsuString.MatchSetup_GameName), 18,
            new Vector2(DisplayInfo.Area.GetWidth() - 335, 62), 0.9f, true, Color.White);
        gameNameHeader.SetShadow(true);
        spriteManager.Add(gameNameHeader);

        // Hidden for non-hosts by applyHostLayout.
        tbSetPassword = new Layer(Localization.GetString(OsuString.MatchSetup_ChangePassword),
            new Vector2(DisplayInfo.Area.GetWidth() - 226, 62), new Vector2(80, 18), 0.9f, Color.YellowGreen, passwordClick, true, false, null, true);
        spriteManager.Add(tbSetPassword.Sprites);

        TextSprite beatmapHeader = new TextSprite(Localization.GetString(OsuString.MatchSetup_Beatmap), 18,
            new Vector2(DisplayInfo.Area.GetWidth() - 335, 112), 0.9f, true, Color.White);
        beatmapHeader.SetShadow(true);
        spriteManager.Add(beatmapHeader);

        // Shown only to the host by applyHostLayout. Its click handler also serves the F5 key.
        tbChangeBeatmap = new Layer(Localization.GetString(OsuString.MatchSetup_ChangeBeatmap),
            new Vector2(DisplayInfo.Area.GetWidth() - 256, 112), new Vector2(80, 18), 0.9f, Color.YellowGreen, changeBeatmap_OnClick, true, false, null, true);
        spriteManager.Add(tbChangeBeatmap.Sprites);

        TextSprite modsHeader = new TextSprite(Localization.GetString(OsuString.MatchSetup_Mods), 18,
            new Vector2(DisplayInfo.Area.GetWidth() - 335, 196), 0.9f, true, Color.White);
        modsHeader.SetShadow(true);
        spriteManager.Add(modsHeader);

        // Opens the mod dialog. Update shows it to the host, or to everyone when free mod is on.
        tbMods = new Layer(Localization.GetString(OsuString.MatchSetup_ChangeBeatmap),
            new Vector2(DisplayInfo.Area.GetWidth() - 288, 196), new Vector2(80, 18), 0.9f, Color.YellowGreen, changeMods_OnClick, true, false, null, true);
        spriteManager.Add(tbMods.Sprites);

        // The checkbox is always created and wired, but its sprites are added only when
        // FeatureFlags.Level is at least 17, so below that it is never drawn.
        cbFreeMods = new Checkbox(Localization.GetString(OsuString.MatchSetup_FreeMods), new Vector2(DisplayInfo.Area.GetWidth() - 200, 196), 1, false);
        cbFreeMods.AddCheckedChanged(freeMods_Changed);
        if (FeatureFlags.Level >= 17)
            spriteManager.Add(cbFreeMods.Sprites);

        #endregion

        #region Slots

        playersHeader = new TextSprite(Localization.GetString(OsuString.MatchSetup_CurrentPlayers), 18,
            new Vector2(21 * DisplayInfo.Area.GetWidthScale(), 60), 0.9f, true, Color.White);
        playersHeader.SetShadow(true);
        spriteManager.Add(playersHeader);

        // Builds one row per slot: name, info text, team bar, clickable slot background and lock
        // icon. Row i sits at y = i * 25, so slot 3 is at 75. Each clickable sprite stores i in
        // TagNumeric, which lets one shared click handler know which slot was hit.
        for (int i = 0; i < bMatch.MaxSlots(); i++)
        {
            playerNames[i] = new TextSprite(string.Empty, 18, new Vector2(42 * DisplayInfo.Area.GetWidthScale(), i * 25), 1, true, Color.White);
            playerScroll.Content.Add(playerNames[i]);

            // Right-aligned inside a 77 pixel box starting at x = 194 scaled. It holds the rank
            // text written in Update.
            playerInfo[i] = new TextSprite(string.Empty, 12, new Vector2(194 * DisplayInfo.Area.GetWidthScale(), 3 + i * 25), new Vector2(77, 0),
                1, true, Color.White, false);
            playerInfo[i].TextAlignment = ListAlignment.Right;
            playerScroll.Content.Add(playerInfo[i]);

            #region Team Indicators

            // A narrow 5 by 20 bar, scaled by 1.6. Update colours it by status or team and enables
            // its input only on the local player's own row in team mode.
            Sprite team = new Sprite(DisplayInfo.WhitePixel, Anchor.Absolute, Origins.TopLeft, Alignment.Default, new Vector2(33 * DisplayInfo.Area.GetWidthScale(), i * 25),
                0.974f, true, Color.White, null);
            team.HandleInput = true;
            team.AddClickHandler(onPlayerTeam_Clicked);
            team.Hoverable = true;
            team.VectorScale = new Vector2(5, 20);
            team.TagNumeric = i;
            team.Scale = 1.6f;
            team.ToolTip = Localization.GetString(OsuString.MatchSetup_ChangeTeam);
            playerScroll.Content.Add(team);
            playerBars[i] = team;

            #endregion

            #region Buttons

            // The translucent row background is the main click target. onSlot_Clicked decides
            // between moving, the host menu and the profile.
            Sprite slot = new Sprite(DisplayInfo.WhitePixel, Anchor.Absolute, Origins.TopLeft, Alignment.Default, new Vector2(41 * DisplayInfo.Area.GetWidthScale(), i * 25),
                0.974f, true, new Color(255, 255, 255, 50), null);
            slot.HandleInput = true;
            slot.VectorScale = new Vector2(230 * DisplayInfo.Area.GetWidthScale(), 20);
            slot.Scale = 1.6f;
            slot.ToolTip = Localization.GetString(OsuString.MatchSetup_MoveToThisSlot);
            slot.HoverEffect = new Transformation(AnimationType.Fade, 0.2f, 0.4f, 0, 60, EasingType.None);
            slot.AddClickHandler(onSlot_Clicked);
            slot.Hoverable = true;
            slot.TagNumeric = i;
            playerSlots[i] = slot;
            playerScroll.Content.Add(slot);

            #endregion

            #region Host Controls

            // Lock icons start light grey. applyHostLayout enables their input and whitens them
            // only for the host.
            Sprite lockIcon = new Sprite(TextureLoader.Load(StringTable.Get(-1423598108), TextureKind.Skin, null), Origins.Centre,
                new Vector2(21 * DisplayInfo.Area.GetWidthScale(), 10 + i * 25), 1, true, Color.LightGray);
            playerLocks[i] = lockIcon;
            lockIcon.AddClickHandler(onLock_Clicked);
            lockIcon.HoverEffect = new Transformation(AnimationType.Rotation, 0, 0.1f, 0, 100, EasingType.None);
            lockIcon.ClickEffect = new Transformation(AnimationType.Scale, 2, 1, 0, 200, EasingType.None);
            lockIcon.ToolTip = Localization.GetString(OsuString.MatchSetup_LockThisSlot);
            lockIcon.Hoverable = true;
            lockIcon.TagNumeric = i;
            playerScroll.Content.Add(lockIcon);

            #endregion
        }

        #endregion

        // Read-only until applyHostLayout gives the host edit rights.
        tbGameName = new SelectableItem(CurrentMatch.gameName, 16, new Vector2(DisplayInfo.Area.GetWidth() - 330, 85), 320, 1, false);
        // gameName_Changed recomputes this highlight from the name on every edit.
        tbGameName.Highlighted = true;
        tbGameName.AddChangedHandler(gameName_Changed);
        tbGameName.ReadOnly = true;
        tbGameName.MaxLength = 50;
        spriteManager.Add(tbGameName.Sprites);

        #region Pause

        // Both effects scale the pause button up to 1.2 over 100 ms with an ease-out curve. A
        // click starts from 1.1.
        Transformation pauseHover = new Transformation(AnimationType.Scale, 1, 1.2f, 0, 100, EasingType.None);
        pauseHover.Easing = EasingType.Out;

        Transformation pauseClick = new Transformation(AnimationType.Scale, 1.1f, 1.2f, 0, 100, EasingType.None);
        pauseClick.Easing = EasingType.Out;

        Sprite pauseButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423638015), TextureKind.Skin, null), Anchor.Relative, Origins.Centre, Alignment.Default,
            new Vector2(80, 12), 0.96f, true, Color.White, StringTable.Get(-1423631683));
        pauseButton.HandleInput = true;
        pauseButton.ToolTip = Localization.GetString(OsuString.MatchSetup_Pause);
        pauseButton.ClickEffect = pauseClick;
        pauseButton.HoverEffect = pauseHover;
        pauseButton.AddClickHandler(pauseButton_Clicked);
        spriteManager.Add(pauseButton);

        #endregion

        // All dirty flags are set so the first Update fills every row and the beatmap panel.
        // applyHostLayout(true) then applies the host or player layout once.
        playersDirty = true;
        beatmapChanged = true;
        hostStateDirty = true;

        applyHostLayout(true);

        // Installs the match mods before the first refresh, so the star rating and tooltip use
        // them.
        applyMatchMods();

        loadUserPanel();

        base.Initialize();
    }

    /// <summary>
    /// Combines the host-chosen activeMods with the local player's own slot mods, masked to
    /// Mods.FreeModAllowed, into ModUtils.ModStatus. When the local user is in no slot, only
    /// activeMods apply. It then refreshes the difficulty display.
    /// </summary>
    private void applyMatchMods()
    {
        Mods freeMod = Mods.None;

        for (int i = 0; i < bMatch.MaxSlots(); i++)
        {
            // Users entries can be null for empty slots, so null is checked before reading Id.
            if (CurrentMatch.Users[i] != null && CurrentMatch.Users[i].Id == DisplayInfo.LocalUser.Id)
            {
                freeMod = CurrentMatch.slotMods[i] & Mods.FreeModAllowed;
                break;
            }
        }
        ModUtils.ModStatus = CurrentMatch.activeMods | freeMod;

        updateBeatmapInfoSprite();
    }

    /// <summary>
    /// The sender is the Color carried by the chosen item. The choice is stored locally only; no
    /// event is sent.
    /// </summary>
    private void comboColour_Changed(object sender, EventArgs e)
    {
        TeamColourOverride = (Color)sender;
    }

    /// <summary>
    /// Places the local user panel at the top, 100 pixels left of the centre, and adds its sprites
    /// to this screen's container.
    /// </summary>
    private void loadUserPanel()
    {
        DisplayInfo.LocalUser.ShowPanel(new Vector2(DisplayInfo.Area.GetWidth() / 2 - 100, 1), false, 0);
        spriteManager.Add(DisplayInfo.LocalUser.Sprites);

        // Honours a refresh request raised elsewhere once, then clears it.
        if (ResetUserPanel)
        {
            DisplayInfo.LocalUser.Refresh();
            ResetUserPanel = false;
        }
    }

    /// <summary>
    /// Mirrors the team mode into the match and shows or hides the combo colour controls. The
    /// sender is the MatchTeamTypes value, whether it comes from the dropdown or from Update.
    /// </summary>
    private void teamMode_Changed(object sender, EventArgs e)
    {
        CurrentMatch.matchTeamType = (MatchTeamTypes)sender;

        // Both tag modes force the standard play mode and show the colour choice. TagCoop also
        // forces Score scoring, which is why applyHostLayout disables the scoring dropdown in that
        // mode.
        if (CurrentMatch.matchTeamType == MatchTeamTypes.TagCoop || CurrentMatch.matchTeamType == MatchTeamTypes.TagTeamVs)
        {
            CurrentMatch.playMode = PlayModes.Osu;
            comboColourLabel.FadeIn(50, EasingType.None, 0);
            ddComboColour.Header.FadeIn(50, EasingType.None, 0);

            if (CurrentMatch.matchTeamType == MatchTeamTypes.TagCoop)
                CurrentMatch.matchScoringType = MatchScoringTypes.Score;
        }
        else
        {
            comboColourLabel.Hide();
            ddComboColour.Sprites.ForEach(delegate(Sprite s) { s.FadeOut(50, EasingType.None, 0); });
        }

        // Sends settings only when the args are null. Update passes EventArgs.Empty, so mirroring
        // server state back into the dropdown never echoes the settings to the server.
        if (e == null)
            EventBus.Send(EventKind.MatchChangeSettings, CurrentMatch);
    }

    /// <summary>
    /// The toast text and the new audioSuppressed value are both read before TogglePause. Pausing
    /// sets audioSuppressed, so Update does not reload the stopped track; resuming clears it.
    /// </summary>
    private void pauseButton_Clicked(object sender, EventArgs e)
    {
        DebugConsole.ShowToast(GameClock.IsPaused() ? StringTable.Get(-1423599420) : Localization.GetString(OsuString.MatchSetup_Pause), 1000, ToastKind.Normal);
        audioSuppressed = !GameClock.IsPaused();
        GameClock.TogglePause();
    }

    /// <summary>
    /// Two-step leave: the first call warns and arms, the second goes to the lobby. The part
    /// message itself is sent later by Dispose's call to LeaveMatch(false) when its mode check
    /// passes.
    /// </summary>
    internal static void OnLeaveRequested()
    {
        if (leaveRequested)
        {
            DisplayInfo.ChangeMode(OsuModes.Lobby, false);
            return;
        }

        DebugConsole.ShowToast(Localization.GetString(OsuString.MatchSetup_HitEscapeToLeave), 1500, ToastKind.Normal);
        leaveRequested = true;
    }

    /// <summary>
    /// A local user who is in no slot is reported as Open, so callers never index slotStatus with
    /// -1.
    /// </summary>
    private SlotStatus getUserSlotStatus()
    {
        int slotId = CurrentMatch.FindSlot(DisplayInfo.LocalUser.Id);
        if (slotId < 0)
            return SlotStatus.Open;
        return CurrentMatch.slotStatus[slotId];
    }

    /// <summary>
    /// Returns true when the key was consumed. In mania with a modifier held, plus/minus or the
    /// speed bindings change the scroll speed. F5 opens song select for the host; for a player
    /// whose slot shows NoMap, and only while no transition runs, it rescans the library.
    /// </summary>
    private bool InputManager_OnKeyDown(object sender, Keys k)
    {
        if (AppState.GetCurrentBeatmap() != null && AppState.GetCurrentBeatmap().GetPlayMode() == PlayModes.OsuMania && KeyboardHandler.ModifierHeld)
        {
            if (k == Keys.OemPlus || k == BindingLocalizer.GetKey(Bindings.IncreaseSpeed))
            {
                ManiaSpeed.Change(1);
                return true;
            }
            if (k == Keys.OemMinus || k == BindingLocalizer.GetKey(Bindings.DecreaseSpeed))
            {
                ManiaSpeed.Change(-1);
                return true;
            }
        }

        if (k == Keys.F5)
        {
            if (IsHost)
            {
                changeBeatmap_OnClick(null, null);
                return true;
            }
            if (DisplayInfo.Transition == TransitionMode.Idle && getUserSlotStatus() == SlotStatus.NoMap)
            {
                SettingsStore.ReloadBeatmaps(true, null);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reconnecting rebuilds the beatmap panel from the current match.
    /// </summary>
    private void banchoClient_LoginComplete(object sender, EventArgs e)
    {
        updateBeatmap();
    }

    /// <summary>
    /// A disconnect also rebuilds the panel. Update then sends the player to the menu while the
    /// connection is missing.
    /// </summary>
    private void banchoClient_Disconnect(object sender, EventArgs e)
    {
        updateBeatmap();
    }

    /// <summary>
    /// Fires on every edit by the host. Empty text keeps the previous name, so the match name is
    /// never blank. The highlight reflects whether the name contains a fixed substring.
    /// </summary>
    private void gameName_Changed(SelectableItem sender, bool changed)
    {
        if (CurrentMatch == null)
            return;

        if (tbGameName.InputText.GetText().Length > 0)
            CurrentMatch.gameName = tbGameName.InputText.GetText();

        tbGameName.Highlighted = CurrentMatch.gameName.Contains(StringTable.Get(-1423598093));
        EventBus.Send(EventKind.MatchChangeSettings, CurrentMatch);
    }

    /// <summary>
    /// playerLocks[0].HandleInput records which layout is applied: true means host controls are on.
    /// The non-short-circuit | with force makes Initialize apply the layout even when that record
    /// already matches. The enable states and, for the host, updateMatchBeatmap(false) run on every
    /// call.
    /// </summary>
    private void applyHostLayout(bool force)
    {
        if (IsHost)
        {
            // Example: a player just promoted has lock input still off, so this block runs. On a
            // second call with force false it is skipped.
            if (!playerLocks[0].HandleInput | force)
            {
                tbGameName.ReadOnly = false;

                // The panel may not exist yet on the forced first call from Initialize.
                if (beatmapPanel != null)
                    beatmapPanel.Background.HoverEffect = new Transformation(beatmapPanel.BaseColour, Color.Orange, 0, 100);

                tbChangeBeatmap.Show();
                tbSetPassword.Show();

                foreach (Sprite s in playerLocks)
                {
                    s.HandleInput = true;
                    s.FadeColour(Color.White, 100, false, EasingType.None);
                }

                tbHostStatus.SetText(Localization.GetString(OsuString.MatchSetup_YouAreTheHost));
                // Rebuilds the rows, because lock tooltips and textures depend on IsHost.
                playersDirty = true;
            }

            // Disabled in TagCoop, since teamMode_Changed fixes the scoring to Score there.
            tcScoringType.SetEnabled(CurrentMatch.matchTeamType != MatchTeamTypes.TagCoop);
            tcTeamMode.SetEnabled(true);
            cbFreeMods.SetEnabled(true);

            // Pushes the host's currently selected beatmap into the match if its checksum differs,
            // and always sends the settings.
            updateMatchBeatmap(false);
        }
        else
        {
            cbFreeMods.SetEnabled(false);

            if (playerLocks[0].HandleInput | force)
            {
                tbGameName.ReadOnly = true;

                if (beatmapPanel != null)
                {
                    // Clears any hover state still showing before the hover effect is removed.
                    beatmapPanel.Background.SetHovered(false);
                    beatmapPanel.Background.HoverEffect = null;
                }

                tbChangeBeatmap.Hide();
                tbSetPassword.Hide();

                foreach (Sprite s in playerLocks)
                {
                    s.HandleInput = false;
                    s.FadeColour(Color.LightGray, 100, false, EasingType.None);
                }

                tbHostStatus.SetText(Localization.GetString(OsuString.MatchSetup_YouAreAPlayer));
                playersDirty = true;
            }

            tcScoringType.SetEnabled(false);
            tcTeamMode.SetEnabled(false);
        }

        // Cleared here, so Update calls this method again only after a new host change.
        hostStateDirty = false;
    }

    /// <summary>
    /// F5 calls this with null sender and args. A right click with a current beatmap opens the
    /// options dialog instead. Non-hosts can only download the match map, and only when its online
    /// id is known.
    /// </summary>
    private void changeBeatmap_OnClick(object sender, EventArgs e)
    {
        if (InputManager.RightButton == ButtonState.Pressed && AppState.GetCurrentBeatmap() != null)
        {
            DisplayInfo.ShowDialog(new BeatmapOptionsDialog(null));
            return;
        }

        if (!IsHost)
        {
            if (CurrentMatch.beatmapId > 0)
                BeatmapDownloader.Download(DownloadKind.Beatmap, CurrentMatch.beatmapId, onBeatmapDownloaded, null, false);
            return;
        }

        // Slides the panel 400 pixels right over 600 ms as the screen leaves.
        if (beatmapPanel != null)
            beatmapPanel.Background.MoveToRelative(new Vector2(400, 0), 600, EasingType.Out);

        // Blanks the match beatmap and sends it, so other players see the host changing the map
        // until a new checksum arrives.
        updateMatchBeatmap(true);

        GameContext2.SetPlayMode(CurrentMatch.playMode);
        // Song select may switch play mode only outside the tag modes, which force the standard
        // mode.
        SongSelectOptions.AllowModeChange = CurrentMatch.matchTeamType != MatchTeamTypes.TagCoop && CurrentMatch.matchTeamType != MatchTeamTypes.TagTeamVs;

        DisplayInfo.ChangeMode(OsuModes.SelectMulti, false);
    }

    /// <summary>
    /// Returns false when the local user is in no slot, or with a message when their slot is Ready.
    /// Mods cannot change while ready.
    /// </summary>
    private bool canChangeMods()
    {
        int slotId = CurrentMatch.FindSlot(DisplayInfo.LocalUser.Id);
        if (slotId < 0)
            return false;

        if (CurrentMatch.slotStatus[slotId] == SlotStatus.Ready)
        {
            DebugConsole.ShowMessage(Localization.GetString(OsuString.MatchSetup_CantChangeMod), Color.Red, 1500, null);
            return false;
        }

        return true;
    }

    private void changeMods_OnClick(object sender, EventArgs e)
    {
        if (!canChangeMods())
            return;

        // Snapshot taken before the dialog opens, for the comparison on close.
        lastMods = ModUtils.ModStatus;

        // The dialog mode always includes Multiplayer, adds Host for the host and FreeMod when the
        // match allows free mods.
        ModSelectMode selectModes = ModSelectMode.Multiplayer;
        if (IsHost)
            selectModes |= ModSelectMode.Host;

        if ((CurrentMatch.specialModes & MultiSpecialModes.FreeMod) > 0)
            selectModes |= ModSelectMode.FreeMod;

        ModSelectDialog modSelect = new ModSelectDialog(selectModes);
        modSelect.AddCloseHandler(modSelect_OnClose);

        DisplayInfo.ShowDialog(modSelect);
    }

    /// <summary>
    /// Sends the whole mod selection as an int payload, and only when it differs from the snapshot.
    /// </summary>
    private void modSelect_OnClose(object sender, EventArgs e)
    {
        if (ModUtils.ModStatus != lastMods)
            EventBus.Send(EventKind.MatchChangeMods, new IntPayload((int)ModUtils.ModStatus));
    }

    private void passwordClick(object sender, EventArgs e)
    {
        // A null password becomes empty. A fixed substring is removed before the text is shown and
        // remembered.
        lastPassword = CurrentMatch.gamePassword?.Replace(StringTable.Get(-1423598613), string.Empty) ?? string.Empty;
        password = new PasswordDialog(lastPassword);
        password.AddCloseHandler(passwordSet);

        DisplayInfo.ShowDialog(password);
    }

    /// <summary>
    /// Compares against the stripped text that was shown, so only a real edit sends a password
    /// change.
    /// </summary>
    private void passwordSet(object sender, EventArgs e)
    {
        if (password.InputText != lastPassword)
        {
            CurrentMatch.gamePassword = password.InputText;
            EventBus.Send(EventKind.MatchChangePassword, CurrentMatch);
        }
    }

    /// <summary>
    /// TagNumeric holds the slot index set in Initialize.
    /// </summary>
    private void onLock_Clicked(object sender, EventArgs e)
    {
        sendLockSlot(((Sprite)sender).TagNumeric);
    }

    /// <summary>
    /// Ignored during screen transitions. Taiko and mania maps are refused in the tag modes. Then
    /// one click does one of three things: NotReady becomes Ready; a ready host with more than one
    /// player ready and valid teams starts the match; otherwise a Ready slot goes back to NotReady.
    /// Example: with only the host ready, CountReady is 1, so the host's click unreadies instead of
    /// starting.
    /// </summary>
    private void onReadyClicked(object sender, EventArgs e)
    {
        if (DisplayInfo.Transition != TransitionMode.Idle)
            return;

        if (AppState.GetCurrentBeatmap().GetActivePlayMode() == PlayModes.Taiko || AppState.GetCurrentBeatmap().GetActivePlayMode() == PlayModes.OsuMania)
        {
            if (CurrentMatch.matchTeamType == MatchTeamTypes.TagCoop || CurrentMatch.matchTeamType == MatchTeamTypes.TagTeamVs)
            {
                DebugConsole.ShowToast(Localization.GetString(OsuString.MatchSetup_NoTaikoCoop), 3000, ToastKind.Normal);
                return;
            }
        }

        int slotId = CurrentMatch.FindSlot(DisplayInfo.LocalUser.Id);
        if (slotId < 0)
            return;

        if (CurrentMatch.slotStatus[slotId] == SlotStatus.NotReady)
        {
            EventBus.Send(EventKind.MatchReady, null);
            return;
        }

        // Starting hides the Leave button so the host cannot leave while the start is pending.
        if (IsHost && CurrentMatch.CountReady() > 1 && CurrentMatch.TeamsValid())
        {
            EventBus.Send(EventKind.MatchStart, null);
            tbLeaveMatch.Hide();
            return;
        }

        if (CurrentMatch.slotStatus[slotId] == SlotStatus.Ready)
            EventBus.Send(EventKind.MatchNotReady, null);
    }

    /// <summary>
    /// Sends no slot index. Update enables only the local player's own bar, so the request always
    /// concerns that player.
    /// </summary>
    private void onPlayerTeam_Clicked(object sender, EventArgs e)
    {
        sendTeamSwitch();
    }

    /// <summary>
    /// Locked slots ignore clicks, and open slots move the local player there. A host clicking
    /// another player's row gets a menu with host transfer, kick, profile and cancel; any other
    /// occupied row opens the profile. The local functions capture slotID for the menu callbacks.
    /// </summary>
    private void onSlot_Clicked(object sender, EventArgs e)
    {
        int slotID = ((Sprite)sender).TagNumeric;

        if (CurrentMatch.slotStatus[slotID] == SlotStatus.Locked)
            return;

        if (CurrentMatch.slotStatus[slotID] == SlotStatus.Open)
        {
            sendSwitchSlot(slotID);
            return;
        }

        // The host's own row falls through to the profile view.
        if (IsHost && CurrentMatch.slotId[slotID] != DisplayInfo.LocalUser.Id)
        {
            GameScreen p = new GameScreen(string.Format(Localization.GetString(OsuString.MatchSetup_UserActionsHeader), playerNames[slotID].GetText()), true);
            p.AddOption(Localization.GetString(OsuString.MatchSetup_TransferHostPrivileges), Color.YellowGreen, tb_OnHostTransfer, true, false, true);
            p.AddOption(Localization.GetString(OsuString.MatchSetup_Kick), Color.Red, tb_OnKick, true, false, true);
            p.AddOption(Localization.GetString(OsuString.MatchSetup_UserOptions), new Color(58, 110, 165), tbStatistic_OnClick, true, false, true);
            p.AddOption(Localization.GetString(OsuString.General_Cancel), Color.Gray, null, true, false, true);
            DisplayInfo.ShowDialog(p);
            return;
        }

        OnlineUser user = EventBus.GetUser(CurrentMatch.slotId[slotID], true);

        if (user != null)
            UserProfile.Show(user, true);

        void tb_OnHostTransfer(object senderTB, EventArgs eTB)
        {
            EventBus.Send(EventKind.MatchTransferHost, new IntPayload(slotID));
        }

        // The kick is confirmed first. tb_ReallyKick then performs it by locking the slot.
        void tb_OnKick(object senderTB, EventArgs eTB)
        {
            DisplayInfo.ShowDialog(new ConfirmDialog(StringTable.Get(-1423598192) + playerNames[slotID].GetText() + StringTable.Get(-1423683381), tb_ReallyKick, null, true));
        }

        void tb_ReallyKick(object senderTB, EventArgs eTB)
        {
            sendLockSlot(slotID);
        }

        void tbStatistic_OnClick(object senderTB, EventArgs eTB)
        {
            OnlineUser slotUser = EventBus.GetUser(CurrentMatch.slotId[slotID], true);
            if (slotUser != null)
                UserProfile.Show(slotUser, true);
        }
    }

    private void sendLockSlot(int slotId)
    {
        EventBus.Send(EventKind.MatchLock, new IntPayload(slotId));
    }

    /// <summary>
    /// Clicking the slot the local player already holds sends nothing.
    /// </summary>
    private void sendSwitchSlot(int slotId)
    {
        if (slotId == CurrentMatch.FindSlot(DisplayInfo.LocalUser.Id))
            return;

        EventBus.Send(EventKind.MatchChangeSlot, new IntPayload(slotId));
    }

    private void sendTeamSwitch()
    {
        EventBus.Send(EventKind.MatchChangeTeam, null);
    }

    /// <summary>
    /// Only the host creates seeds: the current time goes into GameContext2 and the match, so the
    /// next settings send shares it. Non-hosts copy it in UpdateMatch.
    /// </summary>
    private void updateSeed()
    {
        if (IsHost)
        {
            GameContext2.Seed = DisplayInfo.Time;
            CurrentMatch.Seed = GameContext2.Seed;
        }
    }

    /// <summary>
    /// With clear set, it empties the name and checksum and sets the id to -1. Otherwise the match
    /// takes the current beatmap only when its checksum differs, flags beatmapChanged and picks a
    /// new seed. With the Random mod active, a matching map gets another seed on every call. The
    /// settings are sent in every case.
    /// </summary>
    private void updateMatchBeatmap(bool clear)
    {
        BeatmapSet beatmap = AppState.GetCurrentBeatmap();

        if (clear)
        {
            CurrentMatch.beatmapName = string.Empty;
            CurrentMatch.beatmapChecksum = string.Empty;
            CurrentMatch.beatmapId = -1;
        }
        else if (beatmap != null && CurrentMatch.beatmapChecksum != beatmap.Checksum)
        {
            beatmapChanged = true;
            CurrentMatch.beatmapName = beatmap.DisplayTitle;
            CurrentMatch.beatmapChecksum = beatmap.Checksum;
            CurrentMatch.beatmapId = beatmap.BeatmapId;
            CurrentMatch.playMode = beatmap.GetPlayMode();
            updateSeed();
        }

        // Reached after the branch above too, so a freshly picked map under Random gets its seed
        // twice.
        if ((CurrentMatch.activeMods & Mods.Random) > 0 && beatmap != null && CurrentMatch.beatmapChecksum == beatmap.Checksum)
            updateSeed();

        EventBus.Send(EventKind.MatchChangeSettings, CurrentMatch);
    }

    private void onLeaveMatchClicked(object sender, EventArgs e)
    {
        LeaveMatch(true);
    }

    /// <summary>
    /// Undoes the registrations made in Initialize and releases the input held by the dropdowns.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        instance = null;

        KeyboardHandler.Unregister(InputManager_OnKeyDown);

        ApiConstants.Disconnected.Remove(banchoClient_Disconnect);
        ApiConstants.LoggedIn.Remove(banchoClient_LoginComplete);

        tcTeamMode?.ReleaseInput();
        tcScoringType?.ReleaseInput();
        ddComboColour?.ReleaseInput();

        // Staying in song select, beatmap import or play keeps the match. Any other destination
        // leaves it without switching mode again.
        if (DisplayInfo.CurrentMode != OsuModes.MatchSetup && DisplayInfo.CurrentMode != OsuModes.SelectMulti && DisplayInfo.CurrentMode != OsuModes.BeatmapImport && MatchSession.State != SessionState.Playing)
            LeaveMatch(false);

        // The chat is reset only outside shutdown while a game is Playing or Waiting.
        if (!MatchSession.IsShuttingDown)
            if (MatchSession.State == SessionState.Playing || MatchSession.State == SessionState.Waiting)
                ChatOverlay.Reset();

        if (spriteManager != null)
            spriteManager.Dispose();
        if (tbGameName != null)
            tbGameName.Dispose();

        playerScroll.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Stores the panel's on-screen position in StoredPosition before moving the panel to the
    /// origin. Hover states are cleared so nothing stays highlighted after returning.
    /// </summary>
    public override void Suspend()
    {
        if (beatmapPanel != null)
        {
            beatmapPanel.StoredPosition = new OpenTK.Vector2d(beatmapPanel.Background.Position.X, beatmapPanel.Background.Position.Y);
            beatmapPanel.MoveTo(OpenTK.Vector2d.Zero);
        }

        spriteManager.ResetHover();
        playerScroll.ResetHover();

        base.Suspend();
    }

    /// <summary>
    /// The checks run in order: lost connection, missing match, fade-out, pending rescan, audio,
    /// then the refresh block. Each of the early ones can end the frame before the slot rows are
    /// touched.
    /// </summary>
    public override void Update()
    {
        // A lost connection sends the player to the menu with a message, once the screen is idle.
        if (!EventBus.IsConnected && DisplayInfo.Transition == TransitionMode.Idle)
        {
            DisplayInfo.ChangeMode(OsuModes.Menu, false);
            DebugConsole.ShowMessage(Localization.GetString(OsuString.MatchSetup_NeedsBancho));
        }

        if (CurrentMatch == null)
        {
            if (DisplayInfo.Transition == TransitionMode.Idle)
                DisplayInfo.ChangeMode(OsuModes.Menu, false);
            return;
        }

        if (DisplayInfo.Transition == TransitionMode.FadeOut)
            return;

        // The library rescan takes the whole frame. base.Update is skipped for it too.
        if (reloadBeatmapsPending)
        {
            SettingsStore.ReloadBeatmaps(false, null);
            reloadBeatmapsPending = false;
            return;
        }

        playerScroll.Update();

        // Loads the current beatmap audio when playback is stopped. A failure sets audioSuppressed
        // so the load is not retried every frame.
        if (!audioSuppressed && GameClock.State == PlaybackState.Stopped && DisplayInfo.Transition == TransitionMode.Idle && AppState.GetCurrentBeatmap() != null)
        {
            try
            {
                GameClock.LoadBeatmapAudio(AppState.GetCurrentBeatmap(), true, false, true);
            }
            catch
            {
                audioSuppressed = true;
            }
        }

        // Redraws everything that depends on the match, then handles the beatmap and host flags in
        // the same pass.
        if (playersDirty)
        {
            playerScroll.SetContentSize(new Vector2(280, bMatch.MaxSlots() * 25));
            // The header appends the used and open slot counts through a format string.
            playersHeader.SetText(Localization.GetString(OsuString.MatchSetup_CurrentPlayers) + string.Format(StringTable.Get(-1423598139), CurrentMatch.CountUsed(), CurrentMatch.CountOpen()));

            int slot = CurrentMatch.FindSlot(DisplayInfo.LocalUser.Id);
            // The local user missing from every slot means the player is no longer in the match,
            // so the screen leaves to the lobby.
            if (slot < 0)
            {
                LeaveMatch(true);
                return;
            }

            tbGameName.InputText.SetText(CurrentMatch.gameName);
            teamMode = CurrentMatch.IsTeamMode();

            // Mirrors the host's play mode locally and flags a panel rebuild, since the panel
            // depends on the mode.
            if (GameContext2.GetPlayMode() != CurrentMatch.playMode)
            {
                GameContext2.SetPlayMode(CurrentMatch.playMode);
                beatmapChanged = true;
            }

            tcScoringType.TrySelect(CurrentMatch.matchScoringType, true);
            tcTeamMode.TrySelect(CurrentMatch.matchTeamType, true);
            // Passes EventArgs.Empty, so the mirrored change is not sent back to the server.
            teamMode_Changed(CurrentMatch.matchTeamType, EventArgs.Empty);

            if (IsHost || (CurrentMatch.specialModes & MultiSpecialModes.FreeMod) > 0)
                tbMods.Show();
            else
                tbMods.Hide();

            if (IsHost)
            {
                cbFreeMods.Show();
                cbFreeMods.SetChecked((CurrentMatch.specialModes & MultiSpecialModes.FreeMod) > 0);
            }
            else
                cbFreeMods.Hide();

            // Plays the sample only on the change to everyone ready, not when readiness drops.
            if ((CurrentMatch.CountReady() == CurrentMatch.CountUsed()) != allReady)
            {
                allReady = CurrentMatch.CountReady() == CurrentMatch.CountUsed();
                if (allReady)
                    GameClock.PlaySample(StringTable.Get(-1423598126), 100, TextureKind.Any);
            }

            // The label names the action a click would take. A ready host who can start sees Start
            // when everyone is ready; otherwise it sees Force start plus counts. Example: 3 of 5
            // ready gives the force text with 3 and 5 formatted in. A NotReady slot sees Ready,
            // and anything else sees Not Ready. Each sample plays only when the label text
            // actually changes.
            if (CurrentMatch.slotStatus[slot] == SlotStatus.Ready && IsHost && CurrentMatch.CountReady() > 1 && CurrentMatch.TeamsValid())
            {
                if (allReady)
                    tbReady.Label.SetText(Localization.GetString(OsuString.MatchSetup_StartGame));
                else
                    tbReady.Label.SetText(Localization.GetString(OsuString.MatchSetup_ForceStartGame) + string.Format(StringTable.Get(-1423598139), CurrentMatch.CountReady(), CurrentMatch.CountUsed()));
            }
            else if (CurrentMatch.slotStatus[slot] == SlotStatus.NotReady)
            {
                if (tbReady.Label.GetText() != Localization.GetString(OsuString.MatchSetup_Ready))
                {
                    tbReady.Label.SetText(Localization.GetString(OsuString.MatchSetup_Ready));
                    GameClock.PlaySample(StringTable.Get(-1423598530), 100, TextureKind.Any);
                }
            }
            else if (tbReady.Label.GetText() != Localization.GetString(OsuString.MatchSetup_NotReady))
            {
                tbReady.Label.SetText(Localization.GetString(OsuString.MatchSetup_NotReady));
                GameClock.PlaySample(StringTable.Get(-1423598581), 100, TextureKind.Any);
            }

            // Refreshes each slot row from the match. Locals p and isSelf feed the team and host
            // checks further down.
            for (int i = 0; i < bMatch.MaxSlots(); i++)
            {
                OnlineUser p = CurrentMatch.Users[i];
                bool isSelf = false;

                // HasPlayer is a flag mask over the slot status. A slot flagged as occupied but
                // with no user object is skipped entirely this refresh, keeping its previous look.
                if ((CurrentMatch.slotStatus[i] & SlotStatus.HasPlayer) > 0)
                {
                    if (p == null)
                        continue;

                    isSelf = p.Id == DisplayInfo.LocalUser.Id;

                    playerNames[i].SetText(p.GetDisplayName());

                    // The rank is written only outside play and for a positive rank; in other
                    // cases the previous text stays.
                    if (CurrentMatch.slotStatus[i] != SlotStatus.Playing && p.Rank > 0)
                        playerInfo[i].SetText(string.Format(StringTable.Get(-1423598567), p.Rank));

                    playerLocks[i].ToolTip = string.Empty;
                    // Occupied slots show a different lock texture to the host than to players.
                    // The host's own slot gets its texture later in this loop.
                    playerLocks[i].SetTexture(TextureLoader.Load(IsHost ? StringTable.Get(-1423598484) : StringTable.Get(-1423598108), TextureKind.Skin, null));

                    if (isSelf)
                        playerLocks[i].ToolTip = Localization.GetString(OsuString.MatchSetup_YouAreTheHost);
                    else
                        playerLocks[i].ToolTip = Localization.GetString(OsuString.MatchSetup_KickAndLock);

                    playerSlots[i].ToolTip = string.Format(Localization.GetString(OsuString.MatchSetup_Player_Tooltip), p.Country, p.Accuracy, p.PlayCount);
                }
                else
                {
                    playerInfo[i].SetText(string.Empty);
                    playerSlots[i].ToolTip = Localization.GetString(OsuString.MatchSetup_MoveToThisSlot);
                }

                // Bar input is switched off on every refresh and re-enabled below only for the
                // player's own row in team mode.
                playerBars[i].HandleInput = false;

                // Matches the exact status value. NotReady and Ready keep the player name; NoMap
                // and Playing append a label after a separator. A status not listed keeps the
                // colours from the last refresh.
                switch (CurrentMatch.slotStatus[i])
                {
                    case SlotStatus.Open:
                        playerNames[i].SetText(Localization.GetString(OsuString.MatchSetup_SlotOpen));
                        playerLocks[i].SetTexture(TextureLoader.Load(StringTable.Get(-1423598108), TextureKind.Skin, null));
                        playerLocks[i].ToolTip = Localization.GetString(OsuString.MatchSetup_LockThisSlot);
                        playerBars[i].InitialColour = Color.White;
                        playerSlots[i].InitialColour = Color.White;
                        break;
                    case SlotStatus.Locked:
                        playerNames[i].SetText(Localization.GetString(OsuString.MatchSetup_Locked));
                        playerLocks[i].SetTexture(TextureLoader.Load(StringTable.Get(-1423598467), TextureKind.Skin, null));
                        playerLocks[i].ToolTip = Localization.GetString(OsuString.MatchSetup_UnlockThisSlot);
                        playerBars[i].InitialColour = Color.Black;
                        playerSlots[i].InitialColour = Color.Black;
                        break;
                    case SlotStatus.NotReady:
                        playerBars[i].InitialColour = Color.White;
                        playerSlots[i].InitialColour = new Color(214, 255, 151);
                        break;
                    case SlotStatus.Ready:
                        playerBars[i].InitialColour = Color.YellowGreen;
                        playerSlots[i].InitialColour = Color.YellowGreen;
                        break;
                    case SlotStatus.NoMap:
                        playerBars[i].InitialColour = Color.OrangeRed;
                        playerSlots[i].InitialColour = Color.OrangeRed;
                        playerNames[i].SetText(playerNames[i].GetText() + StringTable.Get(-1423690172) + Localization.GetString(OsuString.MatchSetup_NoMap));
                        break;
                    case SlotStatus.Playing:
                        playerBars[i].InitialColour = Color.LightBlue;
                        playerSlots[i].InitialColour = Color.LightBlue;
                        playerNames[i].SetText(playerNames[i].GetText() + StringTable.Get(-1423690172) + Localization.GetString(OsuString.MatchSetup_Playing));
                        break;
                }

                // In team mode, occupied rows colour the bar by team, blue or red, and only the
                // local player's bar takes clicks for switching teams.
                if (teamMode)
                {
                    SlotStatus status = CurrentMatch.slotStatus[i];
                    if (status != SlotStatus.Open && status != SlotStatus.Locked)
                    {
                        playerBars[i].InitialColour = CurrentMatch.slotTeam[i] == SlotTeams.Blue ? Color.Blue : Color.Red;
                        playerBars[i].HandleInput = isSelf;
                    }
                }

                // A hostId of -1 means nobody is host. If the local player thought it was host,
                // the layout is flagged for change.
                if (CurrentMatch.hostId == -1)
                {
                    hostStateDirty |= IsHost;
                    IsHost = false;
                }
                else if (CurrentMatch.hostId == CurrentMatch.slotId[i])
                {
                    if (p != null)
                    {
                        // Marks the layout dirty only when the local host flag actually flips, so
                        // applyHostLayout does not run on every refresh.
                        hostStateDirty |= !(IsHost == (p.Id == DisplayInfo.LocalUser.Id));
                        IsHost = p.Id == DisplayInfo.LocalUser.Id;
                    }
                    // The host's slot gets its own lock texture, replacing the one set earlier.
                    playerLocks[i].SetTexture(TextureLoader.Load(StringTable.Get(-1423598518), TextureKind.Skin, null));
                }
            }

            // Cleared before updateBeatmap and applyHostLayout run, because applyHostLayout sets playersDirty
            // again when the host layout flips, which rebuilds the rows on the next frame.
            playersDirty = false;

            // Runs after the flag has been cleared, so a rebuild requested during this refresh
            // waits for the next one.
            if (beatmapChanged)
                updateBeatmap();

            if (hostStateDirty)
                applyHostLayout(false);

            // Called on every refresh. Icons whose mods did not change are skipped inside
            // updateModsSprite.
            updateModsSprites();
        }

        base.Update();
    }

    #region Beatmaps

    /// <summary>
    /// Always disposes the old panel and builds a new one in one of three states. An empty checksum
    /// shows a grey "host is changing the map" placeholder. A missing or outdated map shows an
    /// orange panel and tells the server MatchNoBeatmap. An available map becomes current, and the
    /// server hears MatchHasBeatmap if this slot was NoMap. Ready is shown only in the last case.
    /// </summary>
    private void updateBeatmap()
    {
        if (beatmapPanel != null)
        {
            beatmapPanel.RemoveFromContainer(spriteManager);
            beatmapPanel.Dispose();
            beatmapPanel = null;
        }

        if (string.IsNullOrEmpty(CurrentMatch.beatmapChecksum))
        {
            tbReady.Hide();

            BeatmapSet placeholder = new BeatmapSet();
            // The placeholder has a null ToolTip, so updateBeatmapInfoSprite never fills one in.
            placeholder.IsValid = true;
            placeholder.Title = Localization.GetString(OsuString.MatchSetup_HostIsChangingTheMap);
            placeholder.Subtitle = Localization.GetString(OsuString.MatchSetup_PleaseWait);

            beatmapPanel = new BeatmapPanel(placeholder, null, CurrentMatch.playMode);
            beatmapPanel.Fixed = true;
            beatmapPanel.SetMultiplayer(true);
            beatmapPanel.SetState(PanelState.Unavailable);
            beatmapPanel.Background.FadeColour(Color.DarkGray, 0, false, EasingType.None);
            beatmapPanel.Background.HoverEffect = null;
            beatmapPanel.Background.ToolTip = null;
        }
        else
        {
            BeatmapSet beatmap = AppState.GetBeatmapByChecksum(CurrentMatch.beatmapChecksum);

            if (beatmap != null)
            {
                beatmap.ProcessHeaders();
                // A map that fails header processing is dropped from the library and treated as
                // missing.
                if (!beatmap.IsValid)
                {
                    AppState.RemoveBeatmap(beatmap);
                    beatmap = null;
                }
            }

            beatmapAvailable = beatmap != null && beatmap.Checksum == CurrentMatch.beatmapChecksum;

            if (!beatmapAvailable)
            {
                tbReady.Hide();

                // Selects any local map with the same online id, possibly an older version. The
                // subtitle below relies on it: a match means "update", otherwise "download" when
                // the id is known, else "you don't have it".
                AppState.SetCurrentBeatmap(AppState.GetBeatmapById(CurrentMatch.beatmapId));
                GameClock.Stop();

                BeatmapSet missing = new BeatmapSet();
                missing.Title = CurrentMatch.beatmapName;
                missing.IsValid = true;
                missing.Subtitle = AppState.GetCurrentBeatmap() != null
                    ? Localization.GetString(OsuString.MatchSetup_UpdateToLatest)
                    : CurrentMatch.beatmapId > 0
                        ? Localization.GetString(OsuString.MatchSetup_DownloadThisMap)
                        : Localization.GetString(OsuString.MatchSetup_YouDontHaveThisMap);

                beatmapPanel = new BeatmapPanel(missing, null, CurrentMatch.playMode);
                beatmapPanel.Fixed = true;
                beatmapPanel.SetMultiplayer(true);
                beatmapPanel.SetState(PanelState.Unavailable);
                beatmapPanel.Background.FadeColour(Color.OrangeRed, 0, false, EasingType.None);

                // Without a positive id there is nothing to download, so the panel ignores clicks.
                if (CurrentMatch.beatmapId > 0)
                {
                    beatmapPanel.Background.HandleInput = true;
                    beatmapPanel.Background.AddClickHandler(beatmapInfoClick);
                    beatmapPanel.Background.HoverEffect = new Transformation(beatmapPanel.BaseColour, Color.YellowGreen, 0, 100);
                }
                else
                    beatmapPanel.Background.HandleInput = false;

                // Sent on every rebuild that finds the map missing.
                EventBus.Send(EventKind.MatchNoBeatmap, null);
                beatmapPanel.Title.SetShadow(true);
            }
            else
            {
                if (getUserSlotStatus() == SlotStatus.NoMap)
                    EventBus.Send(EventKind.MatchHasBeatmap, null);

                tbReady.Show();

                AppState.SetCurrentBeatmap(beatmap);

                beatmapPanel = new BeatmapPanel(beatmap, null, CurrentMatch.playMode);
                beatmapPanel.Fixed = true;
                beatmapPanel.SetMultiplayer(true);
                beatmapPanel.SetState(PanelState.Available);
                beatmapPanel.Background.AddClickHandler(changeBeatmap_OnClick);
                beatmapPanel.Background.HoverEffect = new Transformation(beatmapPanel.BaseColour, Color.Orange, 0, 100);
                // An empty ToolTip, rather than null, lets updateBeatmapInfoSprite write the
                // difficulty tooltip.
                beatmapPanel.Background.ToolTip = string.Empty;

                // A new available map allows audio loading again, even after an earlier failure.
                audioSuppressed = false;

                updateBeatmapInfoSprite();

                try
                {
                    GameClock.LoadBeatmapAudio(AppState.GetCurrentBeatmap(), true, false, true);
                }
                catch
                {
                    DebugConsole.ShowMessage(Localization.GetString(OsuString.SongSelection_AudioError));
                    audioSuppressed = true;
                }
            }
        }

        // Every new panel slides in from width - 40 to width - 340 at y = 165 over 500 ms, with
        // its background at 0.6 alpha.
        if (beatmapPanel != null)
        {
            beatmapPanel.SetBackgroundAlpha(0.6f);
            beatmapPanel.Background.Position = new Vector2(DisplayInfo.Area.GetWidth() - 40, 165);
            beatmapPanel.Background.MoveTo(new Vector2(DisplayInfo.Area.GetWidth() - 340, 165), 500, EasingType.Out);
            beatmapPanel.AddToContainer(spriteManager);
        }

        // Cleared last, so a rebuild stays flagged if any step above throws.
        beatmapChanged = false;
    }

    /// <summary>
    /// Does nothing without a current beatmap or panel. The tooltip is rewritten only on panels
    /// whose ToolTip is not null.
    /// </summary>
    private void updateBeatmapInfoSprite()
    {
        if (AppState.GetCurrentBeatmap() == null || beatmapPanel == null)
            return;

        applyModsToBeatmap();

        if (beatmapPanel.Background.ToolTip != null)
            updateBeatmapTooltipText();
    }

    /// <summary>
    /// Recomputes difficulty only when the beatmap reports it is stale, then refreshes the panel's
    /// star display.
    /// </summary>
    private void applyModsToBeatmap()
    {
        BeatmapSet beatmap = AppState.GetCurrentBeatmap();

        if (beatmap.NeedsDifficultyUpdate())
            beatmap.UpdateDifficulty();

        beatmapPanel.UpdateStars(false);
    }

    /// <summary>
    /// Scales the difficulty vector by 1.5 under DoubleTime or 0.75 under HalfTime, with DoubleTime
    /// taking precedence. The length is adjusted for rate, in milliseconds. Example: 185000 ms
    /// gives 3 minutes and 5 seconds. A LastPlayed date before a fixed cutoff shows "never played".
    /// </summary>
    private void updateBeatmapTooltipText()
    {
        BeatmapSet beatmap = AppState.GetCurrentBeatmap();
        Vector3 difficulty = beatmap.GetDifficulty();
        double length = ItemSettings.AdjustForRate(beatmap.TotalLength);

        if ((ModUtils.ModStatus & Mods.DoubleTime) > 0)
            difficulty *= 1.5f;
        else if ((ModUtils.ModStatus & Mods.HalfTime) > 0)
            difficulty *= 0.75f;

        int minutes = (int)length / 60000;
        int seconds = (int)(length % 60000) / 1000;

        beatmapPanel.Background.ToolTip = string.Format(Localization.GetString(OsuString.MatchSetup_BeatmapInfo) + StringTable.Get(-1423699163) + beatmap.GetInfoText(),
            BeatmapSet.GetDifficultyText(difficulty), minutes, seconds,
            beatmap.LastPlayed > new DateTime(2000, 1, 1) ? beatmap.LastPlayed.ToShortDateString() : Localization.GetString(OsuString.MatchSetup_NeverPlayed));
    }

    /// <summary>
    /// Reapplies the match mods, then draws one icon group per key. The match-wide mods use one key
    /// at full scale in the header. Each slot uses a fixed prefix plus its index, drawn at half
    /// scale in its row at y = 10 + i * 25, showing only the FreeModAllowed part of that slot's
    /// mods.
    /// </summary>
    private void updateModsSprites()
    {
        applyMatchMods();

        updateModsSprite(CurrentMatch.activeMods, new Vector2(DisplayInfo.Area.GetWidth() - 310, 235), 1, StringTable.Get(-1423598504));

        for (int i = 0; i < bMatch.MaxSlots(); i++)
            updateModsSprite(CurrentMatch.slotMods[i] & Mods.FreeModAllowed, new Vector2(170 * DisplayInfo.Area.GetWidthScale(), 10 + i * 25), 0.5f, StringTable.Get(-1423598417) + i);
    }

    /// <summary>
    /// Skips the work when this key last drew the same mods. Otherwise the old icons of the key
    /// fade out and slide 20 pixels down over 400 ms and are dropped from the list. Fresh icons
    /// from ModUtils go into the header container for the match key and into the slot list for
    /// every other key.
    /// </summary>
    private void updateModsSprite(Mods mods, Vector2 position, float spriteScale, string spriteKey)
    {
        Mods renderedMods;
        if (currentRenderedModState.TryGetValue(spriteKey, out renderedMods) && renderedMods == mods)
            return;
        currentRenderedModState[spriteKey] = mods;

        modSprites.FindAll(delegate(Sprite s) { return (string)s.Tag == spriteKey; }).ForEach(delegate(Sprite s)
        {
            s.FadeOut(400, EasingType.None, 0);
            s.MoveToRelative(new Vector2(0, 20), 400, EasingType.In);
            s.AlwaysDraw = false;
            modSprites.Remove(s);
        });

        List<Sprite> sprites = ModUtils.CreateModSprites(mods, position, spriteScale, spriteKey);
        modSprites.AddRange(sprites);

        if (spriteKey == StringTable.Get(-1423598504))
        {
            spriteManager.Add(sprites);
            return;
        }

        playerScroll.Content.Add(sprites);
    }

    /// <summary>
    /// Clicked on the orange panel of a missing map. A local older version is updated in place when
    /// packaged. Otherwise the file is downloaded into the temp folder with the file watcher
    /// paused, and the panel's input is switched off so a second click cannot start another
    /// download. Without any local version, the map is fetched by its online id.
    /// </summary>
    private void beatmapInfoClick(object sender, EventArgs e)
    {
        if (AppState.GetCurrentBeatmap() != null)
        {
            if (AppState.GetCurrentBeatmap().IsPackaged)
            {
                AppState.GetCurrentBeatmap().UpdatePackage();
                return;
            }

            AppState.Watcher.EnableRaisingEvents = false;

            FileDownload download = new FileDownload(Path.GetTempPath() + Path.GetFileName(AppState.GetCurrentBeatmap().Filename),
                AppState.GetCurrentBeatmap().GetOnlineUrl() + StringTable.Get(-1423690164));
            download.AddFinishedHandler(onBeatmapUpdateFinished);
            download.Start();

            ((Sprite)sender).HandleInput = false;

            DebugConsole.ShowMessage(Localization.GetString(OsuString.MatchSetup_DownloadingUpdate), Color.YellowGreen, 2000, null);
            return;
        }

        BeatmapDownloader.Download(DownloadKind.Beatmap, CurrentMatch.beatmapId, onBeatmapUpdateDownloaded, null, false);
    }

    /// <summary>
    /// The reload and flag changes are queued on DisplayInfo.Scheduler rather than run inside the
    /// download callback. They re-enable the watcher and force both a row refresh and a panel
    /// rebuild.
    /// </summary>
    private void onBeatmapUpdateFinished(HttpRequest sender, Exception e)
    {
        DisplayInfo.Scheduler.Add(delegate
        {
            AppState.GetCurrentBeatmap().Reload();
            AppState.Watcher.EnableRaisingEvents = true;
            playersDirty = true;
            beatmapChanged = true;
        }, false);
    }

    #endregion

    #region static methods

    /// <summary>
    /// Applies a new match state from the server and needs CurrentMatch to be non-null. During play
    /// it only removes players whose slots emptied. Otherwise it compares slots to announce joins
    /// and leaves, flags a beatmap rebuild on a checksum change, copies the host's seed for
    /// non-hosts, keeps the existing password and flags a refresh.
    /// </summary>
    public static void UpdateMatch(MatchState match)
    {
        if (match.inProgress && MultiplayerPlay.CurrentMatch != null)
        {
            for (int i = 0; i < bMatch.MaxSlots(); i++)
            {
                if (CurrentMatch.slotId[i] >= 0 && match.slotId[i] < 0)
                    MultiplayerPlay.RemovePlayer(i);
            }
        }
        else
        {
            // A player who moves between slots shows up as a change in two slots. The whole-array
            // searches below stop such moves from being announced. Example: user 7 moves from slot
            // 1 to slot 4. Slot 1 turning -1 finds 7 in the new state, so isOld is false; slot 4
            // finds 7 in the old state, so isNew is false.
            for (int s = 0; s < bMatch.MaxSlots(); s++)
            {
                if (match.slotId[s] != CurrentMatch.slotId[s])
                {
                    if (match.slotId[s] == -1)
                    {
                        //Player left
                        int id = CurrentMatch.slotId[s];
                        bool isOld = true;
                        for (int j = 0; j < bMatch.MaxSlots(); j++)
                            if (match.slotId[j] == id)
                            {
                                isOld = false;
                                break;
                            }

                        if (isOld)
                        {
                            DebugConsole.ShowMessage(CurrentMatch.Users[s].GetDisplayName() + StringTable.Get(-1423598430), Color.OrangeRed, 3000, null);
                            GameClock.PlaySample(StringTable.Get(-1423598155), 100, TextureKind.Any);
                        }
                    }
                    else
                    {
                        int id = match.slotId[s];
                        bool isNew = true;
                        for (int j = 0; j < bMatch.MaxSlots(); j++)
                            if (CurrentMatch.slotId[j] == id)
                            {
                                isNew = false;
                                break;
                            }

                        // The local player's own arrival is never announced.
                        if (isNew && match.Users[s].Id != DisplayInfo.LocalUser.Id)
                        {
                            DebugConsole.ShowMessage(match.Users[s].GetDisplayName() + StringTable.Get(-1423598452), Color.YellowGreen, 3000, null);
                            GameClock.PlaySample(StringTable.Get(-1423598205), 100, TextureKind.Any);
                        }
                    }
                }
            }
        }

        if (match.beatmapChecksum != CurrentMatch.beatmapChecksum)
            beatmapChanged = true;

        if (!IsHost)
            GameContext2.Seed = match.Seed;

        // The incoming state's password is replaced by the one held locally.
        match.gamePassword = CurrentMatch.gamePassword;
        CurrentMatch = match;

        DisplayInfo.Chat?.UpdateMatch(CurrentMatch);
        playersDirty = true;
    }

    /// <summary>
    ///     Change back to lobby mode and leave the match.
    /// </summary>
    public static void LeaveMatchAndExit()
    {
        LeaveMatch(true);
    }

    /// <summary>
    /// Runs only once per match: the state switches to Lobby before anything else, so repeated
    /// calls return early. It sends the part message, clears the local mods and, when asked, plays
    /// an effect and switches to the lobby.
    /// </summary>
    internal static void LeaveMatch(bool switchMode)
    {
        if (MatchSession.State == SessionState.Lobby)
            return;
        MatchSession.State = SessionState.Lobby;

        //Declare intending to leave.
        EventBus.Send(EventKind.MatchPart, null);

        //Local stuff
        ModUtils.ModStatus = Mods.None;

        //Change mode
        if (switchMode)
        {
            GameClock.PlayEffect(StringTable.Get(-1423627793), 1, TextureKind.Any);
            DisplayInfo.ChangeMode(OsuModes.Lobby, false);
        }
    }

    /// <summary>
    /// Starts play for a match, but leaves it instead when updateBeatmap last found the map
    /// unavailable. Setting the session to Playing before the mode change keeps Dispose from
    /// calling LeaveMatch as the screen closes.
    /// </summary>
    public static void EnterMatch(MatchState match)
    {
        CurrentMatch = match;

        if (!beatmapAvailable)
        {
            LeaveMatch(true);
            return;
        }

        if (instance != null)
            instance.applyMatchMods();

        GameClock.PlayEffect(StringTable.Get(-1423627778), 1, TextureKind.Any);
        GameClock.PlaySample(StringTable.Get(-1423624220), 100, TextureKind.Any);

        MultiplayerPlay.CurrentMatch = match;
        MatchSession.State = SessionState.Playing;

        DisplayInfo.ChangeMode(OsuModes.Play, false);
    }

    /// <summary>
    /// Takes effect on the next refresh: the flags make Update redraw the rows and apply the host
    /// layout.
    /// </summary>
    public static void PromoteToHost()
    {
        IsHost = true;
        playersDirty = true;
        hostStateDirty = true;

        DebugConsole.ShowMessage(Localization.GetString(OsuString.MatchSetup_BecameHost), Color.YellowGreen, 6000, null);
        GameClock.PlaySample(StringTable.Get(-1423598126), 100, TextureKind.Any);
    }

    #endregion

    /// <summary>
    /// Blocked while the local slot is ready. Turning free mod off also resets every slot's mods to
    /// a new empty array before the settings are sent.
    /// </summary>
    private void freeMods_Changed(object sender, bool enabled)
    {
        if (!canChangeMods())
            return;

        if (enabled)
            CurrentMatch.specialModes |= MultiSpecialModes.FreeMod;
        else
        {
            CurrentMatch.slotMods = new Mods[bMatch.MaxSlots()];
            CurrentMatch.specialModes &= ~MultiSpecialModes.FreeMod;
        }

        EventBus.Send(EventKind.MatchChangeSettings, CurrentMatch);
    }

    /// <summary>
    /// Both download callbacks only mark a pending rescan. Update performs it on the next frame,
    /// skipping the rest of that frame.
    /// </summary>
    private void onBeatmapDownloaded(object sender, EventArgs e)
    {
        reloadBeatmapsPending = true;
    }

    private void onBeatmapUpdateDownloaded(object sender, EventArgs e)
    {
        reloadBeatmapsPending = true;
    }
}
