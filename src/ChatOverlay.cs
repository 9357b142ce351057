using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using osu_common;
using osu_common.Helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using aic = ChatLine;
using aqk = OnlineUser;
using awh = ToastKind;
using bao = ScheduledTask;
using bqd = Checkbox;
using lm = MessageParse;

/// <summary>
/// Chat overlay shared through static state. The constructor builds the sprites and wires the
/// handlers, and `Update` drives delivery, layout, the user list and visibility each frame.
/// </summary>
internal sealed partial class ChatOverlay : cak
{
    /// <summary>
    /// Handlers receive the channel name, the sender id and a clone of the stored entry.
    /// </summary>
    internal delegate bool MessageReceivedHandler(string channel, int senderId, NotificationMessage message);

    internal static MessageReceivedHandler MessageReceived;

    internal static ReportEntry CurrentChannel;

    internal static List<NotificationMessage> CurrentMessages;

    private static Sprite toggleChatButton;

    private static Sprite autoHideButton;

    private static Sprite tickerButton;

    internal static beo ChannelTabs;

    private static adz sortMode;

    private static int friendsOnlineTime;

    private static int friendsOfflineTime;

    private static int historyIndex;

    private static ReportEntry lastLoggedChannel;

    private static NotificationMessage lastLoggedMessage;

    private static bao postLogTask;

    private static int lastToggleTime;

    internal static AnchorMode UserListMode;

    private static ScrollContainer chatScroll;

    private static int pageScrollLines;

    private static string lastPrivateMessageSender;

    private static NotificationMessage lastTickerMessage;

    private static string lastNowPlaying;

    internal static TextSprite InputLabel;

    internal static SpriteContainer ChatContainer;

    internal static TextSprite NowPlayingLabel;

    private static ScrollContainer userListScroll;

    private static Sprite onlineUsersButton;

    private static Sprite chatBackground;

    internal static Sprite InputCursor;

    private readonly TextSprite userCountText;

    private static Sprite selectionHighlight;

    private readonly bea sortDropdown;

    private readonly Vector2 editorTickerPosition;

    private readonly Vector2 tickerPosition;

    private static Sprite inputBackground;

    private bool autoHidden;

    private string lastInputText;

    private float inputTextWidth;

    private int inputScrollOffset;

    private bool inputChanged;

    private Comparison<aqk> userComparison;

    private int cursorIndex;

    private int lastCursorIndex;

    private static int lastNowPlayingTime;

    private readonly bqd lockPanelsCheckbox;

    private static bool panelsLocked;

    private static xf worldMap;

    private static SpriteContainer filterContainer;

    private static bnq inputComposition;

    private DropdownControl userFilterDropdown;

    internal static bool InitialChannelSelected;

    private int lastStatsRequestTime;

    private cqc presenceFilter;

    private bool buttonsShown;

    internal static string[] KeyBindingLabels;

    private SelectableItem searchBox;

    private static Sprite userListBackground;

    private static int lastUserListUpdate;

    private static Sprite catchFilterButton;

    private static Sprite taikoFilterButton;

    private static Sprite osuFilterButton;

    private static Sprite maniaFilterButton;

    /// <summary>
    /// Window in `DisplayInfo.tdj` units after a keystroke during which `HandleKey` consumes all
    /// keys.
    /// </summary>
    internal static readonly int TypingIdleThreshold = 80;

    internal static List<ReportEntry> ChannelList = new List<ReportEntry>();

    private static List<string> friendsOnline = new List<string>();

    private static List<string> friendsOffline = new List<string>();

    internal static HashSet<int> FriendIds = new HashSet<int>();

    private static ckk previousDisplayMode = ckk.Hidden;

    private static ckk displayMode = ckk.Hidden;

    internal static List<string> PendingPlayCommands = new List<string>();

    internal static List<string> InputHistory = new List<string>();

    private static List<aqk> filteredUsers = new List<aqk>();

    private static List<aqk> visibleUsers = new List<aqk>();

    private static readonly List<string> highlightWords = new List<string>();

    private static List<Sprite> chatSprites = new List<Sprite>();

    private static readonly List<string> ignoredInChannels = new List<string>();

    private static readonly List<string> ignoredHighlights = new List<string>();

    private static readonly List<string> ignoredPrivate = new List<string>();

    private static List<Sprite> emojiButtons = new List<Sprite>();

    private static List<Sprite> inputEmojiSprites = new List<Sprite>();

    /// <summary>
    /// Recomputed in the constructor from measured text widths.
    /// </summary>
    private static int emojiWidth = 2;

    internal static bool ChatInitialized = false;

    /// <summary>
    /// Indexed by `(int)PlayModes`; the filter buttons hold the same index in `isr`.
    /// </summary>
    private static bool[] playModeFilters = new bool[] { true, true, true, true };

    private static Queue<ActionWrapper> pendingActions = new Queue<ActionWrapper>();

    internal static readonly List<string> HiddenChannelNames = new List<string>();

    /// <summary>
    /// 0 forces the next refresh; reset to 5000 after each one.
    /// </summary>
    private static int userListUpdateInterval = 5000;

    private static float nearDistance = 0.01f;

    internal ChatOverlay(ScreenContext context) : base(context)
    {
        editorTickerPosition = new Vector2(0f, 447f);
        tickerPosition = new Vector2(0f, 467f);
        worldMap = new xf(context);
        ChatContainer = DisplayInfo.tde;
        ChatContainer.mga((Drawable2)InputManager.ufo.vxj);
        // The user list area is 10, 60, with width = screen width - 15 and height = 259.
        // `DrawChat` shrinks the height by the tab strip height.
        userListScroll = new ScrollContainer(new Rectangle(10, 60, DisplayInfo.tfa.xoz() - 15, 259), new Vector2(630f, 600f), true, 0f, osu.Input.InputTargetPriority.Chat);
        userListScroll.htj(new ActionWrapper(OnUserListScrolled));
        userListScroll.hsj.mec = false;
        userListScroll.hsj.mfl = true;
        userListScroll.htx();
        filterContainer = new SpriteContainer(true) { mfl = true };
        sortDropdown = new bea(DisplayInfo.tde, 7, new Vector2(50f, 60f), 0.98f, false, Color.Crimson, 0, false);
        sortDropdown.__n222049c17986d266081a54f7(Localization.omc(OsuString.ChatEngine_SortName), (object)(int)adz.Name, false);
        sortDropdown.__n222049c17986d266081a54f7(Localization.omc(OsuString.ChatEngine_SortRank), (object)(int)adz.Rank, false);
        sortDropdown.__n222049c17986d266081a54f7(Localization.omc(OsuString.ChatEngine_SortLocation), (object)(int)adz.Country, false);
        sortDropdown.__n222049c17986d266081a54f7(Localization.omc(OsuString.ChatEngine_SortTimeZone), (object)(int)adz.Timezone, false);
        sortDropdown.__n222049c17986d266081a54f7(Localization.omc(OsuString.ChatEngine_SortWorldMap), (object)(int)adz.WorldMap, false);
        sortDropdown.wha(new EventHandler(OnSortChanged));
        TextSprite label = new TextSprite(Localization.omc(OsuString.ChatEngine_Filter), 12f, new Vector2(220f, 5f), 0.97f, true, Color.White);
        label.adxf = osu.Graphics.Sprites.Origins.TopRight;
        label.isq = StringTable.hzm(-1423552936);
        label.isy = 0f;
        ChatContainer.mga(label);
        userFilterDropdown = new DropdownControl(filterContainer, string.Empty, new Vector2(220f, 5f), 98f, 0.995f);
        userFilterDropdown.AddItem(Localization.omc(OsuString.User_Filter_All), agr.All, 0, Color.Black, true);
        userFilterDropdown.AddItem(Localization.omc(OsuString.User_Filter_Friends), agr.Friends, 1, Color.Black, true);
        userFilterDropdown.AddItem(Localization.omc(OsuString.User_Filter_Near), agr.Near, 3, Color.Black, true);
        userFilterDropdown.AddItem(Localization.omc(OsuString.User_Filter_Country), agr.Country, 2, Color.Black, true);
        // The saved filter is selected before the change handler is attached, so restoring it
        // doesn't run `OnUserFilterChanged`.
        userFilterDropdown.TrySelect(ApiConstants.abrg.__nd8fb0b8fd4cbf3de198a46bb(), true);
        userFilterDropdown.AddSelectionChanged(new EventHandler(OnUserFilterChanged));
        lockPanelsCheckbox = new bqd(Localization.omc(OsuString.ChatEngine_LockPanels), 0.8f, new Vector2(330f, 5f), 0.98f, false, 0f);
        lockPanelsCheckbox.aaaw(new ru(OnLockPanelsChanged));
        ChatContainer.mga<Sprite>(lockPanelsCheckbox.zzz);
        Transformation hoverEffect;
        foreach (Sprite sprite in lockPanelsCheckbox.zzz)
        {
            sprite.isy = 0f;
            sprite.adxi = Localization.omc(OsuString.ChatEngine_LockPanels_Tooltip);
            sprite.isq = StringTable.hzm(-1423552936);
        }
        label = new TextSprite(Localization.omc(OsuString.SongSelection_Search), 12f, new Vector2(220f, 25f), 0.97f, true, Color.White);
        label.adxf = osu.Graphics.Sprites.Origins.TopRight;
        label.isq = StringTable.hzm(-1423552936);
        label.isy = 0f;
        ChatContainer.mga(label);
        searchBox = new SelectableItem(string.Empty, 12f, new Vector2(220f, 25f), 100f, 0.98f, false);
        searchBox.vws = 14;
        searchBox.vxt(new SelectableItem.SelectionChangedHandler((item, selected) => InvalidateUserList()));
        searchBox.vwq.ForEach(sprite =>
        {
            sprite.isq = StringTable.hzm(-1423552936);
            sprite.isy = 0f;
        });
        ChatContainer.mga<Sprite>(searchBox.vwq);
        osuFilterButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423598755), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(340f, 32f)) { isn = true };
        osuFilterButton.isy = 0f;
        osuFilterButton.iss = true;
        osuFilterButton.adyg(new EventHandler(OnButtonHover));
        osuFilterButton.itl(new EventHandler(OnPlayModeFilterClicked));
        osuFilterButton.isq = StringTable.hzm(-1423552936);
        // `isr` holds the play-mode index read by `OnPlayModeFilterClicked`: 0 to 3 for these four
        // buttons.
        osuFilterButton.isr = 0;
        taikoFilterButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423598741), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(370f, 32f)) { isn = true };
        taikoFilterButton.isy = 0f;
        taikoFilterButton.iss = true;
        taikoFilterButton.adyg(new EventHandler(OnButtonHover));
        taikoFilterButton.itl(new EventHandler(OnPlayModeFilterClicked));
        taikoFilterButton.isq = StringTable.hzm(-1423552936);
        taikoFilterButton.isr = 1;
        catchFilterButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423598845), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(400f, 32f)) { isn = true };
        catchFilterButton.isy = 0f;
        catchFilterButton.adyg(new EventHandler(OnButtonHover));
        catchFilterButton.iss = true;
        catchFilterButton.itl(new EventHandler(OnPlayModeFilterClicked));
        catchFilterButton.isq = StringTable.hzm(-1423552936);
        catchFilterButton.isr = 2;
        maniaFilterButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423598734), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(430f, 32f)) { isn = true };
        maniaFilterButton.isy = 0f;
        maniaFilterButton.adyg(new EventHandler(OnButtonHover));
        maniaFilterButton.iss = true;
        maniaFilterButton.itl(new EventHandler(OnPlayModeFilterClicked));
        maniaFilterButton.isq = StringTable.hzm(-1423552936);
        maniaFilterButton.isr = 3;
        ChatContainer.mga(osuFilterButton);
        ChatContainer.mga(taikoFilterButton);
        ChatContainer.mga(catchFilterButton);
        ChatContainer.mga(maniaFilterButton);
        // Falls back to Rank when the saved sort mode isn't in the dropdown.
        if (sortDropdown.whd((object)(int)ApiConstants.abrh.__nd8fb0b8fd4cbf3de198a46bb()) == null)
        {
            sortDropdown.whd((object)(int)adz.Rank);
        }
        foreach (Sprite sprite in sortDropdown.wgs)
        {
            sprite.isy = 0f;
            sprite.isq = StringTable.hzm(-1423552936);
        }
        if ((bool)ApiConstants.abmq)
        {
            cnu.agwh();
        }
        // The tab strip's y depends on chat height. Example: 482 - 160 + 12 = 334.
        ChannelTabs = new beo(ChatContainer, 8, new Vector2(46f, (float)(482 - ChatHeight() + 12)), 0.97f, false, new Color((byte)51, (byte)71, (byte)157));
        ChannelTabs.wha(new EventHandler(OnChannelChanged));
        ChannelTabs.wjh(new EventHandler(OnNewChannelClicked));
        ChannelTabs.wjf(new EventHandler(OnChannelTabClosed));
        CurrentChannel = AddChannel(StringTable.hzm(-1423552955), true, false);
        ChannelTabs.whd(CurrentChannel);
        // Lines per page for PageUp and PageDown. The smaller value matches the shorter 100-unit
        // chat.
        pageScrollLines = DisplayInfo.tdx ? 6 : 11;
        int inputOffset = 0;
        InputLabel = new TextSprite(string.Empty, 12f, new Vector2((float)(3 + inputOffset), 465f), 0.97f, true, Color.White);
        chatSprites.Add(InputLabel);
        ChatContainer.mga(InputLabel);
        InputLabel.isy = 0f;
        InputLabel.__n224070812bd55c020ba46ff5(StringTable.hzm(-1423552795));
        float narrowWidth = InputLabel.yud().X;
        InputLabel.__n224070812bd55c020ba46ff5(StringTable.hzm(-1423552774));
        float wideWidth = InputLabel.yud().X;
        // Derived from the width difference between two measured strings, clamped to at least 1.
        // Example: a difference of 4 gives ceil(2.5) = 3; under 1 gives 10.
        emojiWidth = (int)Math.Ceiling(10d / Math.Max(1f, wideWidth - narrowWidth));
        InputLabel.__n224070812bd55c020ba46ff5(string.Empty);
        inputBackground = new Sprite(DisplayInfo.tdk, new Vector2(0f, (float)(480 - ChatHeight())), 0.961f, true, new Color((byte)200, (byte)200, (byte)200, (byte)50));
        chatSprites.Add(inputBackground);
        inputBackground.itb = new Vector2((float)DisplayInfo.tfa.xow, 22f);
        ChatContainer.mga(inputBackground);
        inputBackground.isy = 0f;
        // Runs before `chatScroll` exists; `RefreshChat` returns early in that case.
        ApplyUserListMode();
        InputCursor = new Sprite(DisplayInfo.tdk, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2((float)(11 + inputOffset), 466f), 0.974f, true, Color.White, (object)null);
        chatSprites.Add(InputCursor);
        InputCursor.itb = new Vector2(2f, 18f);
        InputCursor.isy = 0f;
        ChatContainer.mga(InputCursor);
        selectionHighlight = new Sprite(DisplayInfo.tdk, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, 320f), 0.974f, true, new Color((byte)255, (byte)255, (byte)255, (byte)100), (object)null);
        chatSprites.Add(selectionHighlight);
        selectionHighlight.itb = new Vector2(0f, 32f);
        ChatContainer.mga(selectionHighlight);
        chatBackground = new Sprite(DisplayInfo.tdk, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, (float)(480 - ChatHeight())), 0.96f, true, new Color((byte)0, (byte)0, (byte)0, (byte)210), (object)null);
        chatSprites.Add(chatBackground);
        chatBackground.isy = 0f;
        chatBackground.iss = true;
        // The same 1.6 factor is applied in `UpdateLayout`; keep both in step.
        chatBackground.itb = new Vector2((float)DisplayInfo.tfa.xoz(), (float)ChatHeight()) * 1.6f;
        ChatContainer.mga(chatBackground);
        chatScroll = new ScrollContainer(ChatArea(), Vector2.Zero, true, 0f, osu.Input.InputTargetPriority.Chat);
        chatScroll.htl(new ActionWrapper(() => DisplayInfo.tcm.tdq.jvu(chatScroll, chatScroll.hua() ? 10 : 0)));
        chatScroll.hsj.mfl = true;
        chatScroll.hsr = 0.36f;
        chatScroll.hsv.Y = 1f;
        chatScroll.htx();
        userListBackground = new Sprite(DisplayInfo.tdk, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, 0f), 0.95f, true, new Color((byte)0, (byte)0, (byte)0, (byte)210), StringTable.hzm(-1423552936));
        userListBackground.isy = 0f;
        ChatContainer.mga(userListBackground);
        userListBackground.isr = 12;
        userListBackground.iss = true;
        userListBackground.itb = new Vector2((float)DisplayInfo.tfa.xoz(), 320f) * 1.6f;
        // One hover effect is shared by the toggle and online-users buttons. The ticker and
        // auto-hide buttons get their own from their settings.
        hoverEffect = new Transformation(Color.White, Color.Pink, 0, 100);
        toggleChatButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423552783), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(30f, 474f), 0.98f, true, Color.White, (object)null);
        toggleChatButton.isy = 0f;
        toggleChatButton.adwy = hoverEffect;
        toggleChatButton.isr = 14;
        toggleChatButton.adxi = Localization.omc(OsuString.ChatEngine_ToggleChat_Tooltip);
        toggleChatButton.iss = true;
        toggleChatButton.adyg(new EventHandler(OnButtonHover));
        toggleChatButton.itl(new EventHandler(OnChatButtonClicked));
        ChatContainer.mga(toggleChatButton);
        onlineUsersButton = new Sprite(TextureLoader.suc(StringTable.hzm(-1423552804), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(90f, 474f), 0.98f, true, GetDisplayMode() == ckk.Extended ? Color.White : Color.Gray, (object)null);
        onlineUsersButton.isy = 0f;
        onlineUsersButton.adwy = hoverEffect;
        onlineUsersButton.isr = 12;
        onlineUsersButton.adxi = Localization.omc(OsuString.ChatEngine_ToggleOnlineUsers_Tooltip);
        onlineUsersButton.iss = true;
        onlineUsersButton.adyg(new EventHandler(OnButtonHover));
        onlineUsersButton.itl(new EventHandler((sender, e) =>
        {
            GameClock.rms(null, StringTable.hzm(-1423599487), 1f, false);
            DisplayInfo.tft.__n222049c17986d266081a54f7(new ActionWrapper(ToggleExtendedChat), false);
        }));
        ChatContainer.mga(onlineUsersButton);
        hoverEffect = new Transformation((bool)ApiConstants.abot ? Color.White : Color.Gray, (bool)ApiConstants.abot ? Color.White : Color.Pink, 0, 100);
        tickerButton = new Sprite(TextureLoader.suc((bool)ApiConstants.abot ? StringTable.hzm(-1423556302) : StringTable.hzm(-1423556311), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(210f, 474f), 0.98f, true, (bool)ApiConstants.abot ? Color.White : Color.Gray, (object)null);
        chatSprites.Add(tickerButton);
        tickerButton.isy = 0f;
        tickerButton.adwy = hoverEffect;
        tickerButton.adxi = Localization.omc(OsuString.ChatEngine_Ticker_Tooltip);
        tickerButton.isr = 12;
        tickerButton.iss = true;
        tickerButton.adyg(new EventHandler(OnButtonHover));
        tickerButton.itl(new EventHandler(OnTickerClicked));
        ChatContainer.mga(tickerButton);
        hoverEffect = new Transformation((bool)ApiConstants.abmi ? Color.White : Color.Gray, (bool)ApiConstants.abmi ? Color.White : Color.Pink, 0, 100);
        autoHideButton = new Sprite(TextureLoader.suc((bool)ApiConstants.abmi ? StringTable.hzm(-1423556249) : StringTable.hzm(-1423556324), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(150f, 474f), 0.98f, true, (bool)ApiConstants.abmi ? Color.White : Color.Gray, (object)null);
        chatSprites.Add(autoHideButton);
        autoHideButton.isy = 0f;
        autoHideButton.adwy = hoverEffect;
        autoHideButton.isr = 12;
        autoHideButton.adxi = Localization.omc(OsuString.ChatEngine_AutoHide_Tooltip);
        autoHideButton.iss = true;
        autoHideButton.adyg(new EventHandler(OnButtonHover));
        autoHideButton.itl(new EventHandler(OnAutoHideClicked));
        ChatContainer.mga(autoHideButton);
        foreach (Sprite sprite in chatSprites)
        {
            // Every chat sprite starts 80 below its rest position, the hidden state
            // `UpdateDisplayMode` slides from.
            sprite.isz = sprite.isp + new Vector2(0f, 80f);
        }
        userCountText = new TextSprite(StringTable.hzm(-1423556273), 30f, new Vector2(0f, 0f), 0.955f, true, new Color((byte)255, (byte)255, (byte)255, (byte)255));
        userCountText.isq = StringTable.hzm(-1423552936);
        userCountText.isy = 0f;
        userCountText.isr = 12;
        ChatContainer.mga(userCountText);
        userCountText = new TextSprite(Localization.omc(OsuString.BanchoClient_Connecting), 16f, new Vector2(4f, 26f), 0.955f, true, new Color((byte)255, (byte)255, (byte)255, (byte)255));
        userCountText.isq = StringTable.hzm(-1423552936);
        userCountText.isy = 0f;
        userCountText.isr = 12;
        ChatContainer.mga(userCountText);
        NowPlayingLabel = new TextSprite(string.Empty, 12f, tickerPosition, 0.975f, true, Color.White);
        NowPlayingLabel.ysp = new Vector2((float)DisplayInfo.tfa.xoz(), 13.5f);
        NowPlayingLabel.isq = StringTable.hzm(-1423556260);
        NowPlayingLabel.ysn = ListAlignment.Right;
        NowPlayingLabel.ytm(Color.Black);
        NowPlayingLabel.isy = 0f;
        ChatContainer.mga(NowPlayingLabel);
        // The composition box follows the cursor x each frame in `UpdateInput`.
        inputComposition = new bnq(ChatContainer, new Vector2(2f, 466f), InputManager.ufn);
        inputComposition.zfr = false;
        UpdateLayout();
        DisplayInfo.AddResizeHandler(new ActionWrapper(UpdateLayout));
        // `SetDisplayMode` does nothing until this is set.
        ChatInitialized = true;
    }

    private static bool IsChatAvailable()
    {
        return EventBus.wqg && (DisplayInfo.tfw == null || DisplayInfo.tfw.__nb74fc0d3ac7f708f52ce34dc());
    }

    /// <summary>
    /// Hiding is refused only in `Lobby` and `MatchSetup`, and only when `DisplayInfo.tfw` is null
    /// and `tgi.nzr()` is false. `Update` then forces the chat open.
    /// </summary>
    private static bool CanHideChat()
    {
        return DisplayInfo.tfw != null || DisplayInfo.tgi.nzr() || DisplayInfo.Mode != osu.OsuModes.Lobby && !(DisplayInfo.Mode == osu.OsuModes.MatchSetup);
    }

    internal static bool IsChatVisible()
    {
        return GetDisplayMode() != ckk.Hidden;
    }

    internal static ckk GetDisplayMode()
    {
        return displayMode;
    }

    internal static void SetDisplayMode(ckk mode)
    {
        // Ignored before the constructor finishes and when the mode is unchanged.
        if (!ChatInitialized || mode == displayMode)
        {
            return;
        }
        if (!CanSwitchTo(mode))
        {
            // A refused hide from the extended list falls back to the normal chat instead of doing
            // nothing. Any other refused switch is dropped.
            if (mode == ckk.Hidden && displayMode == ckk.Extended)
            {
                mode = ckk.Visible;
            }
            else
            {
                return;
            }
        }
        // `previousDisplayMode` lets `ShowChat` return to the extended list after a hide.
        previousDisplayMode = displayMode;
        displayMode = mode;
        // Posting the channel log is scheduled only when the chat comes up from hidden.
        if (previousDisplayMode == ckk.Hidden)
        {
            SchedulePostChannelLog();
        }
        UpdateDisplayMode();
    }

    private static void SchedulePostChannelLog()
    {
        if (CurrentChannel == null || !EventBus.wqg)
        {
            return;
        }
        // Skips the post when neither the channel nor its newest message has changed since the
        // last post.
        if (lastLoggedChannel == CurrentChannel && lastLoggedMessage == CurrentChannel.messages.LastOrDefault())
        {
            return;
        }
        lastLoggedChannel = CurrentChannel;
        lastLoggedMessage = CurrentChannel.messages.LastOrDefault();
        // No post when the newest message's `ablt` contains the local user's name (`qyx`).
        if (lastLoggedMessage?.ablt.Contains(DisplayInfo.tge.qyx()) ?? false)
        {
            return;
        }
        postLogTask?.vai();
        // The lambda reads `CurrentChannel` when it fires, 1500 after scheduling, not when it was
        // scheduled. Any earlier pending post is cancelled just above, so rapid channel switches
        // send at most one.
        postLogTask = DisplayInfo.tft.zen(new ActionWrapper(() => PostChannelLog(CurrentChannel)), 1500, false);
    }

    /// <summary>
    /// The request is fired and not awaited. The URL includes the host, user name, hashed `abrb`
    /// value and channel name.
    /// </summary>
    private static void PostChannelLog(ReportEntry channel)
    {
        if (CurrentChannel == null || !EventBus.wqg)
        {
            return;
        }
        HttpRequest request = new HttpRequest(string.Format(StringTable.hzm(-1423556271), new object[] { ry.inm, ApiConstants.abre, ApiConstants.abrb.jqb(HashMode.Hashed), channel.afyd }), new object[0]);
        request.ohq();
    }

    /// <summary>
    /// Extended mode is never allowed while `DisplayInfo.tdx` is set. Hiding follows `CanHideChat`.
    /// </summary>
    private static bool CanSwitchTo(ckk mode)
    {
        if (DisplayInfo.tdx && mode == ckk.Extended)
        {
            return false;
        }
        if (mode == ckk.Hidden)
        {
            return CanHideChat();
        }
        // Any switch is allowed while the chat is already shown. Coming up from hidden needs a
        // connection, and `EnsureConnected` runs first because it may call `DisplayInfo.tkj` as a
        // side effect.
        return displayMode != ckk.Hidden || EnsureConnected() && IsChatAvailable();
    }

    private static float ChatTop()
    {
        return chatBackground.isz.Y + 14f;
    }

    /// <summary>
    /// The chat area is inset 2 from the left; height is `ChatHeight()` - 29, so 131 or 71.
    /// </summary>
    private static osu.Graphics.Primitives.RectangleF ChatArea()
    {
        return new osu.Graphics.Primitives.RectangleF(2f, ChatTop(), (float)(DisplayInfo.tfa.xoz() - 2), (float)(ChatHeight() - 29));
    }

    internal static bool IsMouseOverChat()
    {
        return IsChatVisible() && chatBackground.adxg.ajkh(InputState.abfx());
    }

    internal static int ChatHeight()
    {
        if (!DisplayInfo.tdx)
        {
            return 160;
        }
        return 100;
    }

    private void OnButtonHover(object sender, EventArgs e)
    {
        GameClock.rms(null, StringTable.hzm(-1423599516), 1f, false);
    }

    internal static void ApplyUserListMode()
    {
        UserListMode = ApiConstants.abro.aehu() ? AnchorMode.Right : AnchorMode.Left;
        InputLabel.yty(UserListMode);
        RefreshChat();
    }

    private void OnUserFilterChanged(object sender, EventArgs e)
    {
        ApiConstants.abrg.__n4efdce951783301d4e9fe8e0((agr)userFilterDropdown.aicn);
        lastUserListUpdate = 0;
        InvalidateUserList();
    }

    private void OnPlayModeFilterClicked(object sender, EventArgs e)
    {
        Sprite button = sender as Sprite;
        // The button's `isr` is the play-mode index.
        int mode = button.isr;
        GameClock.rms(null, StringTable.hzm(-1423599487), 1f, false);
        SetPlayModeFilter((PlayModes)mode, !playModeFilters[button.isr]);
    }

    /// <summary>
    /// Enables only the given mode and disables all others.
    /// </summary>
    internal static void SetPlayModeFilter(PlayModes mode)
    {
        foreach (PlayModes value in Enum.GetValues(typeof(PlayModes)))
        {
            SetPlayModeFilter(value, mode == value);
        }
    }

    internal static void SetPlayModeFilter(PlayModes mode, bool enabled)
    {
        Sprite button;
        switch (mode)
        {
            case PlayModes.Taiko:
                button = taikoFilterButton;
                break;
            case PlayModes.CatchTheBeat:
                button = catchFilterButton;
                break;
            case PlayModes.OsuMania:
                button = maniaFilterButton;
                break;
            default:
                button = osuFilterButton;
                break;
        }
        playModeFilters[(int)mode] = enabled;
        if (enabled)
        {
            button.adyk(new Color((byte)255, (byte)255, (byte)255, (byte)255), 100, false, EasingType.None);
        }
        else
        {
            button.adyk(new Color((byte)128, (byte)128, (byte)128, (byte)255), 100, false, EasingType.None);
        }
        // Resetting the timestamp forces a list rebuild on the next update.
        lastUserListUpdate = 0;
    }

    private void OnUserListScrolled()
    {
        InvalidateUserList();
    }

    private void OnNewChannelClicked(object sender, EventArgs e)
    {
        DisplayInfo.tjr(new bgp());
    }

    private void OnChannelTabClosed(object sender, EventArgs e)
    {
        ReportEntry channel = sender as ReportEntry;
        if (channel != null)
        {
            RemoveChannel(channel, true, false);
        }
        // When one tab is left, the current messages are cleared.
        if (ChannelTabs.wgw.Count == 1)
        {
            ClearMessages(CurrentMessages);
        }
    }

    internal static bool HasPendingPlayCommands()
    {
        return EventBus.wqg && !InputManager.ugm() && PendingPlayCommands.Count > 0 && DisplayInfo.Mode == osu.OsuModes.Play;
    }

    private void OnLockPanelsChanged(object sender, bool locked)
    {
        panelsLocked = locked;
    }

    /// <summary>
    /// Works on a copy, so changes to the caller's list during release don't break the loop.
    /// Released messages are laid out again lazily.
    /// </summary>
    internal static void ReleaseSprites(List<NotificationMessage> messages)
    {
        if (messages == null)
        {
            return;
        }
        messages = new List<NotificationMessage>(messages);
        foreach (NotificationMessage message in messages)
        {
            if (message.abmc())
            {
                message.abma().okb();
                message.abmb(null);
            }
        }
    }

    /// <summary>
    /// `messages` must not be null; the chat is redrawn only when it is the list on screen.
    /// </summary>
    internal static void ClearMessages(List<NotificationMessage> messages)
    {
        ReleaseSprites(messages);
        messages.Clear();
        if (messages == CurrentMessages)
        {
            RefreshChat();
        }
    }

    internal static ReportEntry AddChannel(string name, bool join, bool open)
    {
        // All names except the three special ones pass true as the second argument.
        return AddChannel(new ReportEntry(name, name != StringTable.hzm(-1423552955) && name != StringTable.hzm(-1423578420) && name != StringTable.hzm(-1423574225)), join, open);
    }

    internal static ReportEntry AddChannel(ReportEntry channel, bool join, bool open)
    {
        // This special channel is refused unless `ApiConstants.abol` is set or `aps.qtc` is
        // non-null. Callers then get null.
        if (channel.afyd == StringTable.hzm(-1423574225) && !(bool)ApiConstants.abol && aps.qtc == null)
        {
            return null;
        }
        // A name listed in `HiddenChannelNames` is opened even when the caller only asked for
        // neither join nor open.
        open |= HiddenChannelNames.Contains(channel.afyd) && !join;
        // Channels are matched by name. A second add returns the first instance, updating only
        // `afye` and the count, and only when the incoming entry has either.
        ReportEntry existing = ChannelList.Find(c => c.afyd == channel.afyd);
        if (existing == null)
        {
            existing = channel;
            existing.isReported = join;
            ChannelList.Add(existing);
        }
        else if (!string.IsNullOrEmpty(channel.afye) || channel.__n2828b1f56297dee1c53f7963() > 0)
        {
            existing.afye = channel.afye;
            existing.__n2227402de0208a9a08f046aa(channel.__n2828b1f56297dee1c53f7963());
        }
        // The name must be non-empty. Names not starting with '#' are pinned, so `RemoveChannel`
        // drops them from `ChannelList`.
        if (existing.afyd[0] != '#')
        {
            existing.IsPinned = true;
        }
        // Every channel except this one special name counts as temporary. Only temporary channels
        // accept the part command in `SendMessage`.
        existing.IsTemporary = existing.afyd != StringTable.hzm(-1423578420);
        // The two special channels are always pinned, added and selected, whatever `join` and
        // `open` say.
        if (existing.afyd == StringTable.hzm(-1423578420) || existing.afyd == StringTable.hzm(-1423574225))
        {
            existing.IsPinned = true;
            ChannelTabs.__n222049c17986d266081a54f7(existing.afyd, (object)existing, true);
            ChannelTabs.whd(existing);
        }
        else if (open)
        {
            // Opening requires `TryReport` to succeed; otherwise the caller gets null and no tab
            // is added.
            if (!existing.TryReport(false))
            {
                return null;
            }
            ChannelTabs.__n222049c17986d266081a54f7(existing.afyd, (object)existing, false);
        }
        else if (join)
        {
            ChannelTabs.__n222049c17986d266081a54f7(existing.afyd, (object)existing, false);
        }
        ChannelTabs.wgs.ForEach(sprite =>
        {
            chatSprites.Add(sprite);
            sprite.isz.Y = sprite.isp.Y;
            if (!IsChatVisible())
            {
                sprite.isy = 0f;
            }
        });
        // Restores the saved channel once. After `InitialChannelSelected` is set, later adds never
        // steal the selection.
        if (!InitialChannelSelected && (string)ApiConstants.abqs == existing.afyd)
        {
            ChannelTabs.whd(existing);
            InitialChannelSelected = true;
        }
        return existing;
    }

    public static void RemoveChannel(string name)
    {
        ReportEntry channel = ChannelList.Find(c => c.afyd == name);
        if (channel == null)
        {
            return;
        }
        RemoveChannel(channel, false, true);
    }

    public static void RemoveChannel(ReportEntry channel, bool forget, bool force)
    {
        // Without `force`, this special channel is only retracted and its tab removed; it stays in
        // `ChannelList`.
        if (channel.afyd == StringTable.hzm(-1423574225) && !force)
        {
            channel.Retract();
            HiddenChannelNames.Remove(channel.afyd);
            ChannelTabs.whf(channel);
            return;
        }
        // The log post goes out before `Retract`, while the channel still holds its state.
        PostChannelLog(channel);
        channel.Retract();
        HiddenChannelNames.Remove(channel.afyd);
        // Only pinned channels, or pending ones that were never reported, leave `ChannelList`.
        // Others stay in the list, with their messages, after their tab closes.
        if (channel.IsPinned || channel.isPending && !channel.isReported)
        {
            ChannelList.Remove(channel);
        }
        if (forget)
        {
            ApiConstants.abqr.__n4efdce951783301d4e9fe8e0(ApiConstants.abqr.__nd8fb0b8fd4cbf3de198a46bb().Replace(channel.afyd, string.Empty).Replace(StringTable.hzm(-1423556202), string.Empty));
        }
        ChannelTabs.whf(channel);
        // Closing the active tab moves the selection one tab along.
        if (CurrentChannel == channel)
        {
            ChannelTabs.wjl(1);
        }
    }

    private void OnChannelChanged(object sender, EventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        if (CurrentChannel != null)
        {
            string text = InputManager.ufn.Text;
            // The input box text is kept as the channel's draft unless it starts with either of
            // these prefixes.
            if (!text.StartsWith(StringTable.hzm(-1423683389)) && !text.StartsWith(StringTable.hzm(-1423697340)))
            {
                CurrentChannel.statusText = InputManager.ufn.Text;
            }
        }
        CurrentChannel = sender as ReportEntry;
        if (CurrentChannel == null)
        {
            return;
        }
        InputManager.ugu(CurrentChannel.statusText, true);
        CurrentChannel.TryReport(false);
        // The old channel's sprites are released before the list is swapped, and the new list is
        // trimmed to 500 first.
        ReleaseSprites(CurrentMessages);
        TrimMessages(CurrentChannel.messages, false);
        CurrentMessages = CurrentChannel.messages;
        RefreshChat();
        // The saved channel setting is written only after the initial selection has happened,
        // after 20000 on the `DisplayInfo.tdj` clock, or when nothing is stored yet. Tabs opened
        // during start-up therefore don't overwrite the stored channel before `AddChannel`
        // restores it.
        if (InitialChannelSelected || DisplayInfo.tdj > 20000 || ApiConstants.abqs.__nd8fb0b8fd4cbf3de198a46bb().Length == 0)
        {
            // Only '#' channels are stored; private chats are never restored this way.
            if (CurrentChannel.afyd[0] == '#')
            {
                ApiConstants.abqs.__n4efdce951783301d4e9fe8e0(CurrentChannel.afyd);
            }
        }
        SchedulePostChannelLog();
    }

    private void OnSortChanged(object sender, EventArgs e)
    {
        sortMode = (adz)sender;
        ApiConstants.abrh.__n4efdce951783301d4e9fe8e0(sortMode);
        lastUserListUpdate = 0;
        userListScroll.htv(Vector2.Zero, 0f);
        userListScroll.hsg = -1;
        InvalidateUserList();
        switch (sortMode)
        {
            case adz.Rank:
                // Users with `qxk` unset sort last, by name. Among the rest, `qxt` 0 sorts after
                // non-zero values, with name breaking ties.
                userComparison = (x, y) =>
                {
                    if (!x.qxk && !y.qxk)
                    {
                        return x.qyx().CompareTo(y.qyx());
                    }
                    if (!x.qxk)
                    {
                        return 1;
                    }
                    if (!y.qxk)
                    {
                        return -1;
                    }
                    int result = x.qxt.CompareTo(y.qxt);
                    if (x.qxt == 0 && y.qxt == 0)
                    {
                        return x.qyx().CompareTo(y.qyx());
                    }
                    if (x.qxt == 0)
                    {
                        return 1;
                    }
                    if (y.qxt == 0)
                    {
                        return -1;
                    }
                    if (result == 0)
                    {
                        return x.qyx().CompareTo(y.qyx());
                    }
                    return result;
                };
                break;
            case adz.Country:
                userComparison = CompareByCountry;
                break;
            case adz.Timezone:
                // Sorts by `qyk`, then by name.
                userComparison = (x, y) =>
                {
                    int result = x.qyk.CompareTo(y.qyk);
                    if (result == 0)
                    {
                        return x.qyx().CompareTo(y.qyx());
                    }
                    return result;
                };
                break;
            default:
                userComparison = CompareByName;
                break;
        }
    }

    private static int CompareByName(aqk x, aqk y)
    {
        return x.qyx().CompareTo(y.qyx());
    }

    /// <summary>
    /// Users with a null `qxo` on either side compare by name only.
    /// </summary>
    private static int CompareByCountry(aqk x, aqk y)
    {
        int result = 0;
        if (x.qxo != null && y.qxo != null)
        {
            result = x.qxo.CompareTo(y.qxo);
        }
        if (result == 0)
        {
            return x.qyx().CompareTo(y.qyx());
        }
        return result;
    }

    internal static void Refresh()
    {
    }

    public void DrawChat()
    {
        if (DisplayInfo.tdx && !DisplayInfo.tdy)
        {
            return;
        }
        chatScroll.hty();
        // The list height shrinks by the tab strip's height.
        if (GetDisplayMode() == ckk.Extended)
        {
            userListScroll.htu(new osu.Graphics.Primitives.RectangleF(10f, 60f, (float)(DisplayInfo.tfa.xoz() - 15), (float)(259 - ChannelTabs.wjm())));
        }
        // World-map mode draws the map instead of the user list; both follow `userCountText`'s
        // alpha.
        if (ApiConstants.abrh.__nd8fb0b8fd4cbf3de198a46bb() == adz.WorldMap)
        {
            worldMap.kds.mdx = userCountText.isy;
            userListScroll.hsj.mdx = 0f;
            worldMap.Suspend();
        }
        else
        {
            userListScroll.hsj.mdx = userCountText.isy;
            userListScroll.hty();
        }
        filterContainer.mgi();
        filterContainer.mdx = userCountText.isy;
    }

    internal static void OnAutoHideClicked(object sender, EventArgs e)
    {
        GameClock.rms(null, StringTable.hzm(-1423599487), 1f, false);
        ApiConstants.abmi.aehv(!(bool)ApiConstants.abmi);
    }

    internal static void OnTickerClicked(object sender, EventArgs e)
    {
        GameClock.rms(null, StringTable.hzm(-1423599487), 1f, false);
        ApiConstants.abot.aehx();
    }

    /// <summary>
    /// The null checks allow calls before the constructor has built the buttons.
    /// </summary>
    internal static void UpdateToggleButtons()
    {
        if (tickerButton != null)
        {
            tickerButton.adwy = new Transformation((bool)ApiConstants.abot ? Color.White : Color.Gray, (bool)ApiConstants.abot ? Color.White : Color.Pink, 0, 100);
            tickerButton.adyk((bool)ApiConstants.abot ? Color.White : Color.Gray, 100, false, EasingType.None);
            tickerButton.__n774f671ba4e1d33bab2f1776(TextureLoader.suc((bool)ApiConstants.abot ? StringTable.hzm(-1423556302) : StringTable.hzm(-1423556311), TextureKind.Osu, null));
        }
        if (autoHideButton != null)
        {
            autoHideButton.adwy = new Transformation((bool)ApiConstants.abmi ? Color.White : Color.Gray, (bool)ApiConstants.abmi ? Color.White : Color.Pink, 0, 100);
            autoHideButton.adyk((bool)ApiConstants.abmi ? Color.White : Color.Gray, 100, false, EasingType.None);
            autoHideButton.__n774f671ba4e1d33bab2f1776(TextureLoader.suc((bool)ApiConstants.abmi ? StringTable.hzm(-1423556249) : StringTable.hzm(-1423556324), TextureKind.Osu, null));
        }
    }

    private static void OnChatButtonClicked(object sender, EventArgs e)
    {
        GameClock.rms(null, StringTable.hzm(-1423599487), 1f, false);
        ToggleChat();
    }

    internal static bool HandleKey(object sender, Keys key, bool firstPress)
    {
        if (IsChatVisible())
        {
            // While the text box is busy (`aiwl`) or a key was typed within `TypingIdleThreshold`
            // on the `DisplayInfo.tdj` clock, every key is consumed.
            if (InputManager.ufn.aiwl || InputManager.ufn.aiwm > 0 && DisplayInfo.tdj - InputManager.ufn.aiwm < TypingIdleThreshold)
            {
                return true;
            }
        }
        if (firstPress)
        {
            if (key == BindingLocalizer.hfm(osu.Input.Bindings.ToggleChat))
            {
                if (IsChatVisible())
                {
                    CloseChat();
                }
                else if (EnsureConnected())
                {
                    ShowChat();
                }
                return true;
            }
            if (key == BindingLocalizer.hfm(osu.Input.Bindings.ToggleExtendedChat))
            {
                ToggleExtendedChat();
                return true;
            }
        }
        if (IsChatVisible())
        {
            if (aho.oez && !aho.ofa && !aho.oey && key >= Keys.D0 && key <= Keys.D9)
            {
                // Maps D1 to tab 0 through D9 to tab 8, and D0 to tab 9.
                int index = key == Keys.D0 ? 9 : (int)key - (int)Keys.D1;
                if (index < ChannelTabs.wgw.Count)
                {
                    ChannelTabs.whd(ChannelTabs.wgw[index].Tag);
                    return true;
                }
            }
            if (firstPress)
            {
                if (aho.oey)
                {
                    switch (key)
                    {
                        case Keys.Tab:
                            if (aho.ofa)
                            {
                                ChannelTabs.wjl(-1);
                            }
                            else
                            {
                                ChannelTabs.wjl(1);
                            }
                            break;
                        case Keys.W:
                            ChannelTabs.__n43112f294554a4006dedf98c((object)ChannelTabs.wgn as va);
                            break;
                        case Keys.N:
                            ChannelTabs.wjl(1);
                            break;
                        case Keys.P:
                            ChannelTabs.wjl(-1);
                            break;
                    }
                }
                if (aho.oez)
                {
                    if (key == Keys.Left)
                    {
                        ChannelTabs.wjl(-1);
                    }
                    else if (key == Keys.Right)
                    {
                        ChannelTabs.wjl(1);
                    }
                    // With `aho.oez` held, every first press is consumed, not only Left and Right.
                    return true;
                }
                switch (key)
                {
                    case Keys.Tab:
                        CompleteUsername();
                        return true;
                    case Keys.Enter:
                        if (InputManager.ufn.Text.Length == 0 || !EventBus.wse())
                        {
                            return true;
                        }
                        // With a single tab open the text is cleared without being sent.
                        if (ChannelTabs.wgw.Count != 1)
                        {
                            SendMessage(InputManager.ufn.Text, true);
                        }
                        InputManager.ugu(string.Empty, false);
                        GameClock.PlaySample(StringTable.hzm(-1423566358), 100, TextureKind.All);
                        return true;
                    case Keys.Escape:
                        if (IsChatVisible())
                        {
                            if (akj.pbx != adr.None && akj.pbx != adr.Playing && !DisplayInfo.tdy && DisplayInfo.Mode != osu.OsuModes.SelectMulti)
                            {
                                if (GetDisplayMode() == ckk.Extended)
                                {
                                    CloseChat();
                                }
                                else
                                {
                                    switch (akj.pbx)
                                    {
                                        case adr.Menu:
                                            DisplayInfo.tjy(osu.OsuModes.Menu, false);
                                            break;
                                        case adr.Match:
                                            cqe.OnLeaveRequested();
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                CloseChat();
                            }
                        }
                        return true;
                }
            }
            switch (key)
            {
                case Keys.PageUp:
                    // Held PageUp repeats only while above the limit `hsf`, and held PageDown only
                    // while above the bottom. One page is 12 × `pageScrollLines`: 72 or 132.
                    if (firstPress || chatScroll.hud() > chatScroll.hsf)
                    {
                        chatScroll.hue(-12 * pageScrollLines, 0f);
                    }
                    return true;
                case Keys.PageDown:
                    if (firstPress || chatScroll.hud() < chatScroll.hse.Y - chatScroll.htc())
                    {
                        chatScroll.hue(12 * pageScrollLines, 0f);
                    }
                    return true;
                case Keys.Down:
                    HistoryDown();
                    return true;
                case Keys.Up:
                    HistoryUp();
                    return true;
            }
        }
        return false;
    }

    internal static void ShowChat()
    {
        // Returns to the mode used before the last hide, such as the extended list.
        if (previousDisplayMode != ckk.Hidden)
        {
            SetDisplayMode(previousDisplayMode);
            return;
        }
        SetDisplayMode(ckk.Visible);
    }

    /// <summary>
    /// Completes the word under the cursor against names (`qxi`) of users with `qyv` set.
    /// </summary>
    private static void CompleteUsername()
    {
        string text = InputManager.ufn.Text;
        if (text.Length == 0)
        {
            return;
        }
        int cursor = InputManager.ufn.SelectionStart;
        // Moves the cursor to the end of the current word first, so completion works from anywhere
        // inside it.
        while (cursor < text.Length && text[cursor] != ' ')
        {
            cursor++;
        }
        // `start` and `end` bound the word around the cursor. `start` is the first character after
        // the preceding space, or 0.
        int start = text.LastIndexOf(' ', Math.Max(0, cursor - 1));
        int end = text.IndexOf(' ', Math.Max(0, cursor - 1));
        if (end == -1)
        {
            end = text.Length;
        }
        if (start == -1)
        {
            start = 0;
        }
        else
        {
            start++;
        }
        if (end < start)
        {
            end = start;
        }
        string partial = text.Substring(start, end - start).Replace(' ', '_').Trim();
        if (partial.Length == 0)
        {
            return;
        }
        List<aqk> matches;
        // `EventBus.wrc` is locked wherever this class reads or changes it.
        lock (EventBus.wrc)
        {
            matches = EventBus.wrc.FindAll(user => user.qxi.StartsWith(partial, StringComparison.InvariantCultureIgnoreCase) && user.qyv);
        }
        if (matches.Count == 1)
        {
            // With exactly one match the whole name is inserted, followed by one of two suffixes
            // depending on whether the word starts the line.
            string completion = matches[0].qxi + (start == 0 ? StringTable.hzm(-1423577835) : StringTable.hzm(-1423690172));
            InputManager.ufn.Text = InputManager.ufn.Text.Remove(start, end - start).Insert(start, completion);
            // The cursor moves by the length difference from the end of the word. Example: "jo"
            // completed to a 6-character result moves it 4 to the right.
            InputManager.ufn.SelectionStart = cursor + (completion.Length - partial.Length);
            InputManager.ufn.SelectionLength = 0;
            return;
        }
        if (matches.Count > 1)
        {
            string common = string.Empty;
            int position = 0;
            bool matching = true;
            // Builds the longest case-insensitive common prefix of all matches, keeping the first
            // match's casing. Example: "John" and "Joan" give "Jo".
            while (matching)
            {
                if (position > matches[0].qxi.Length - 1)
                {
                    break;
                }
                char c = matches[0].qxi[position];
                for (int i = 1; i < matches.Count; i++)
                {
                    if (matches[i].qxi.Length - 1 < position || char.ToLower(matches[i].qxi[position]) != char.ToLower(c))
                    {
                        matching = false;
                        break;
                    }
                }
                if (matching)
                {
                    common += c.ToString();
                }
                position++;
            }
            common = common.Replace(' ', '_');
            InputManager.ufn.Text = InputManager.ufn.Text.Remove(start, end - start).Insert(start, common);
            InputManager.ufn.SelectionStart = cursor + (common.Length - partial.Length);
            InputManager.ufn.SelectionLength = 0;
            string names = string.Empty;
            for (int j = 0; j < matches.Count; j++)
            {
                // At most 20 names are listed; a trailer is added after the 20th.
                if (j == 20)
                {
                    names += StringTable.hzm(-1423632008);
                    break;
                }
                names = names + matches[j].qxi + StringTable.hzm(-1423690172);
            }
            CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_TabComplete) + names, string.Empty, Color.YellowGreen));
        }
    }

    internal static void OpenChat()
    {
        if (IsChatVisible())
        {
            return;
        }
        SetDisplayMode(ckk.Visible);
    }

    internal static void CloseChat()
    {
        if (!IsChatVisible())
        {
            return;
        }
        SetDisplayMode(ckk.Hidden);
    }

    internal static void ToggleChat()
    {
        if (IsChatVisible())
        {
            CloseChat();
            return;
        }
        OpenChat();
    }

    internal static void ToggleExtendedChat()
    {
        if (GetDisplayMode() == ckk.Extended)
        {
            SetDisplayMode(ckk.Visible);
            return;
        }
        SetDisplayMode(ckk.Extended);
    }

    private static void UpdateDisplayMode()
    {
        if (GetDisplayMode() == previousDisplayMode)
        {
            return;
        }
        // Shown sprites slide from 80 below up to their rest position `isp.Y`.
        // `selectionHighlight` is left out so it stays hidden until text is selected.
        if (previousDisplayMode == ckk.Hidden || GetDisplayMode() == ckk.Hidden)
        {
            if (IsChatVisible())
            {
                DisplayInfo.tgi.nzs(false);
                TrimMessages(CurrentMessages, true);
                RefreshChat();
                lock (SpriteContainer.mdu)
                {
                    foreach (Sprite sprite in chatSprites)
                    {
                        if (sprite != selectionHighlight)
                        {
                            sprite.ity(300, EasingType.None, 0);
                            sprite.iuf(sprite.isp.Y, 400, EasingType.OutCubic);
                        }
                    }
                }
                NowPlayingLabel.iua(20, EasingType.None, 0);
                emojiButtons.ForEach(sprite => sprite.its(true));
                chatScroll.htw();
            }
            else
            {
                lock (ChatContainer.mes)
                {
                    foreach (Sprite sprite in chatSprites)
                    {
                        sprite.iua(300, EasingType.None, 0);
                        // Hiding slides the same sprites 80 below their rest position, where the
                        // constructor first placed them.
                        sprite.iuf(sprite.isp.Y + 80f, 400, EasingType.InCubic);
                    }
                }
                chatScroll.htx();
            }
            // `Update` waits 400 after this time before updating the user list and tabs.
            lastToggleTime = DisplayInfo.tdj;
            toggleChatButton.__n774f671ba4e1d33bab2f1776(TextureLoader.suc(IsChatVisible() ? StringTable.hzm(-1423556113) : StringTable.hzm(-1423552783), TextureKind.Osu, null));
            InputManager.ugq(IsChatVisible());
            GameClock.PlaySample(StringTable.hzm(-1423599897), 100, TextureKind.All);
        }
        if (previousDisplayMode == ckk.Extended || GetDisplayMode() == ckk.Extended)
        {
            // Sprites tagged with this `isq` value, in both containers, fade in and out with the
            // extended list.
            foreach (Sprite sprite in ChatContainer.mgd(StringTable.hzm(-1423552936)))
            {
                if (GetDisplayMode() == ckk.Extended)
                {
                    sprite.ity(300, EasingType.None, 0);
                }
                else
                {
                    sprite.iua(300, EasingType.None, 0);
                }
            }
            foreach (Sprite sprite in DisplayInfo.tdf.mgd(StringTable.hzm(-1423552936)))
            {
                if (GetDisplayMode() == ckk.Extended)
                {
                    sprite.ity(300, EasingType.None, 0);
                }
                else
                {
                    sprite.iua(300, EasingType.None, 0);
                }
            }
            if (GetDisplayMode() == ckk.Extended)
            {
                DisplayInfo.tgi.oas(false);
                userListScroll.htw();
                InvalidateUserList();
            }
            else
            {
                userListScroll.htx();
                userListScroll.hti(false);
            }
        }
        UpdateOnlineUsersButton();
    }

    private static bool EnsureConnected()
    {
        // When not connected, `DisplayInfo.tkj(false)` is called outside `Play`; the result is
        // false either way.
        if (!DisplayInfo.tjj())
        {
            if (DisplayInfo.Mode != osu.OsuModes.Play)
            {
                DisplayInfo.tkj(false);
            }
            return false;
        }
        return true;
    }

    private static void UpdateOnlineUsersButton()
    {
        bool extended = GetDisplayMode() == ckk.Extended;
        onlineUsersButton.adwy = new Transformation(extended ? Color.White : Color.Gray, extended ? Color.White : Color.Pink, 0, 100);
        onlineUsersButton.adyk(extended ? Color.White : Color.Gray, 100, false, EasingType.None);
    }

    internal static void ShowSystemMessage(string message)
    {
        // System messages go to a locked channel that is selected first.
        ReportEntry channel = AddChannel(StringTable.hzm(-1423556102), true, false);
        channel.SetLocked(true);
        ChannelTabs.whd(channel);
        QueueMessage(new cfd(StringTable.hzm(-1423552835), channel.afyd, message), false, true);
    }

    /// <summary>
    /// Delivery is deferred to `Update` through `pendingActions`. The queue is locked on both
    /// enqueue and dequeue.
    /// </summary>
    internal static void QueueMessage(cfd message, bool isOutgoing, bool allowHighlight)
    {
        lock (pendingActions)
        {
            pendingActions.Enqueue(new ActionWrapper(() => DeliverMessage(message, isOutgoing, allowHighlight)));
        }
    }

    internal static void ShowNotice(string message)
    {
        AddChannel(StringTable.hzm(-1423556147), true, false).SetLocked(true);
        QueueMessage(new cfd(StringTable.hzm(-1423552835), StringTable.hzm(-1423556147), message), false, false);
    }

    /// <summary>
    /// Checks the user's own name, the name with spaces as underscores, then each configured
    /// highlight word.
    /// </summary>
    private static bool ContainsHighlight(string text)
    {
        if (ContainsWord((string)ApiConstants.abre, text))
        {
            return true;
        }
        if (ApiConstants.abre.__nd8fb0b8fd4cbf3de198a46bb().IndexOf(' ') > 0 && ContainsWord(ApiConstants.abre.__nd8fb0b8fd4cbf3de198a46bb().Replace(' ', '_'), text))
        {
            return true;
        }
        for (int i = 0; i < highlightWords.Count; i++)
        {
            if (ContainsWord(highlightWords[i], text))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Case-insensitive search for `word` in `text`. A hit counts only when the characters on both
    /// sides are not letters, or are unspaced-script characters. Example: "bob" matches in "bob!"
    /// but not in "bobby".
    /// </summary>
    private static bool ContainsWord(string word, string text)
    {
        if (string.IsNullOrEmpty(word) || string.IsNullOrEmpty(text))
        {
            return false;
        }
        int start = 0;
        int length = text.Length;
        do
        {
            int index = text.IndexOf(word, start, length - start, StringComparison.InvariantCultureIgnoreCase);
            if (index < 0)
            {
                return false;
            }
            bool isWord = true;
            // The boundary check is skipped only when the word both starts and ends with an
            // unspaced-script character; such scripts can't be split on letters.
            if (!IsUnspacedScript(word[0]) || !IsUnspacedScript(word[word.Length - 1]))
            {
                if (isWord && index > 0)
                {
                    isWord &= !char.IsLetter(text[index - 1]) || IsUnspacedScript(text[index - 1]);
                }
                if (isWord && index + word.Length < length)
                {
                    isWord &= !char.IsLetter(text[index + word.Length]) || IsUnspacedScript(text[index + word.Length]);
                }
            }
            if (isWord)
            {
                return true;
            }
            // After a hit that fails the boundary check, the search resumes after that hit.
            start = index + word.Length;
        }
        while (start < length - 1);
        return false;
    }

    /// <summary>
    /// Characters above 256 count as unspaced script, except the listed ranges, which are treated
    /// like ordinary letters. Characters up to 256 never count.
    /// </summary>
    private static bool IsUnspacedScript(char c)
    {
        if (c >= 1024 && c <= 1279)
        {
            return false;
        }
        if (c >= 1280 && c <= 1327)
        {
            return false;
        }
        if (c >= 11744 && c <= 11775)
        {
            return false;
        }
        if (c >= 42560 && c <= 42655)
        {
            return false;
        }
        if (c >= 7467 && c <= 7544)
        {
            return false;
        }
        return c > 256;
    }

    internal static void LogToChannel(string channel, string message)
    {
    }

    public override void Update()
    {
        // When the current mode is no longer allowed, the chat is toggled. A chat hidden where
        // hiding is refused gets reopened, and extended mode under `DisplayInfo.tdx` gets closed.
        if (!CanSwitchTo(GetDisplayMode()))
        {
            ToggleChat();
        }
        // Pending messages are delivered before `UpdateChat`, so a message dequeued this frame is
        // laid out in the same frame.
        ProcessPendingActions();
        CleanupUsers();
        if (ApiConstants.abrh.__nd8fb0b8fd4cbf3de198a46bb() != adz.WorldMap)
        {
            userListScroll.Update();
        }
        else
        {
            worldMap.Update();
        }
        AnnounceFriends();
        // The scroll limit is set before `chatScroll.Update` so the update clamps against the
        // current limit.
        UpdateScrollLimit();
        chatScroll.Update();
        // The chat area is recomputed every frame because `ChatTop` follows the background's
        // animated position.
        chatScroll.htu(ChatArea());
        chatScroll.htf(chatBackground.isy);
        UpdateChat();
        if (IsChatVisible())
        {
            // The user list and tabs are not updated until 400 `DisplayInfo.tdj` units after the
            // last open or close.
            if (DisplayInfo.tdj - lastToggleTime > 400)
            {
                UpdateUserList();
                ChannelTabs.wjn();
            }
            UpdateInput();
        }
        UpdateVisibility();
        base.Update();
    }

    /// <summary>
    /// Sets the upper scroll limit `hsf`. An empty list gets minus one view height.
    /// </summary>
    private static void UpdateScrollLimit()
    {
        if (CurrentMessages.Count == 0)
        {
            chatScroll.hsf = -chatScroll.htc();
            return;
        }
        NotificationMessage last = CurrentMessages[CurrentMessages.Count - 1];
        if (last.abmc())
        {
            aic line = last.abma();
            // For content shorter than the view this is negative; otherwise it is clamped to 0.
            // Example: last line at y = 100 with height 12 and a view of 131 gives min(0, -19) =
            // -19.
            float limit = (float)Math.Min(0f, line.ojy().Y + line.ojx() - chatScroll.htc());
            // The limit moves only when `hsi` is negative or the view is already at or past it, so
            // a user scrolled above it isn't pulled away.
            if (chatScroll.hsi < 0f || chatScroll.hsh.Y >= limit)
            {
                chatScroll.hsf = (float)Math.Min(0f, line.ojy().Y + line.ojx() - chatScroll.htc());
            }
        }
    }

    private int UsersPerRow()
    {
        // Rounded, not floored. Example: width 800 gives 3.9, so 4 per row.
        return (int)Math.Round((double)(DisplayInfo.tfa.xoz() / 205f));
    }

    private void CreateUserPanel(aqk user, int index)
    {
        int perRow = UsersPerRow();
        // Panels sit on a 205 × 52 grid. Example: index 7 at 3 per row lands at (205, 104).
        Vector2 position = new Vector2((float)(index % perRow * 205), (float)(index / perRow * 52));
        // `qzk` returning true means the panel was just built. It is wired for clicks, tagged with
        // the user, and placed again after its sprites are hidden.
        if (user.qzk(position, true, index))
        {
            user.qxy.iss = true;
            user.qxy.ist = true;
            user.qxy.itl(new EventHandler(OnUserPanelClicked));
            user.qxy.isq = user;
            user.qyb = userListScroll.hsj;
            user.qye.ForEach(sprite => sprite.its(false));
            user.qzk(position, true, index);
        }
    }

    private void UpdateUserList()
    {
        if (GetDisplayMode() == ckk.Extended)
        {
            SetPresenceFilter((agr)ApiConstants.abrg == agr.Friends ? cqc.Friends : cqc.All);
            lastStatsRequestTime = DisplayInfo.tdj;
            // `hsg` is a scroll timestamp. Within 10000 of it, or while panels are locked, the
            // list is not re-sorted, so panels don't jump under the user. -1 means no recent
            // scroll.
            bool scrolling = userListScroll.hsg > 0 && !(DisplayInfo.tdj - userListScroll.hsg > 10000);
            int perRow = UsersPerRow();
            // With other than 3 panels per row, the list is scaled so the row fits the width.
            // Example: 4 per row on 860 gives 860 / 845 ≈ 1.02.
            userListScroll.hsj.mef = perRow != 3 ? DisplayInfo.tfa.xoz() / (25f + perRow * 205f) : 1f;
            // The refresh period is 5000, or 20000 while idle. `lastUserListUpdate == 0` forces a
            // refresh now.
            bool idle = !DisplayInfo.tcm.yvn() || DisplayInfo.tky() > 60000;
            if (DisplayInfo.tdj - lastUserListUpdate > userListUpdateInterval * (idle ? 4 : 1) || lastUserListUpdate == 0)
            {
                lastUserListUpdate = DisplayInfo.tdj;
                userListUpdateInterval = 5000;
                if (!scrolling && !panelsLocked)
                {
                    lock (EventBus.wrc)
                    {
                        EventBus.wrc.Sort(userComparison);
                    }
                }
                int total;
                int loadedCount;
                while (true)
                {
                    total = 0;
                    string filter = searchBox.vwp.__nf5db48821cb28f3ef3d10a71().ToLower();
                    bool searching = filter.Length > 0;
                    filteredUsers.Clear();
                    // A search ignores the dropdown filter and the mode buttons. The friends
                    // filter ignores the mode buttons too.
                    bool ignoreModes = (agr)ApiConstants.abrg == agr.Friends | searching;
                    osuFilterButton.its(ignoreModes);
                    taikoFilterButton.its(ignoreModes);
                    catchFilterButton.its(ignoreModes);
                    maniaFilterButton.its(ignoreModes);
                    loadedCount = 0;
                    lock (EventBus.wrc)
                    {
                        foreach (aqk user in EventBus.wrc)
                        {
                            // Only users with `qxg` ≥ 1 and `qyv` set are counted; `loadedCount`
                            // covers those with `qyq`.
                            if (user.qxg >= 1 && user.qyv)
                            {
                                if (user.qyq)
                                {
                                    loadedCount++;
                                }
                                if ((!searching || user.qyq && user.qyx().ToLower().Contains(filter))
                                    && (searching || (agr)ApiConstants.abrg != agr.Friends || user.qxj)
                                    && (searching || (agr)ApiConstants.abrg != agr.Near || Math.Abs(user.qys - DisplayInfo.tge.qys) < nearDistance && Math.Abs(user.qyr - DisplayInfo.tge.qyr) < nearDistance)
                                    && (searching || (agr)ApiConstants.abrg != agr.Country || user.qyt == DisplayInfo.tge.qyt)
                                    && (ignoreModes || playModeFilters[(int)user.qxs]))
                                {
                                    CreateUserPanel(user, filteredUsers.Count);
                                    filteredUsers.Add(user);
                                }
                                total++;
                            }
                        }
                    }
                    // For the Near filter, with more than 1000 loaded users and fewer than 5
                    // results, the radius grows by 0.01 and the list is rebuilt, up to 5.
                    // `nearDistance` is never reduced, so it carries over to later refreshes.
                    if ((agr)ApiConstants.abrg != agr.Near || loadedCount <= 1000 || filteredUsers.Count >= 5 || !(nearDistance < 5f))
                    {
                        break;
                    }
                    nearDistance += 0.01f;
                }
                DisplayInfo.tft.__n222049c17986d266081a54f7(new ActionWrapper(() => RequestStats(visibleUsers, false)), true);
                userCountText.__n224070812bd55c020ba46ff5(string.Format(Localization.omc(OsuString.ChatEngine_UsersConnected), total.ToString(StringTable.hzm(-1423577686), DisplayInfo.tcu)));
                // The content height is whole rows times 52 plus one extra row. Example: 10 users
                // at 3 per row give 3 * 52 + 52 = 208.
                userListScroll.hts(new Vector2((float)perRow, (float)(filteredUsers.Count / perRow * 52 + 52)));
                // More than 500 counted users without `qyq` set trigger `cpv.ahmf()`.
                if (total - loadedCount > 500)
                {
                    cpv.ahmf();
                }
            }
            userListScroll.hui(false, false);
            visibleUsers.Clear();
            // Only panels from 200 above to 400 below the scroll position are attached. Example:
            // scroll 520 at 3 per row gives indices 18 to 53.
            int first = (int)Math.Max(0f, (userListScroll.hsh.Y - 200f) / 52f * perRow);
            int last = (int)Math.Min((float)filteredUsers.Count, (userListScroll.hsh.Y + 400f) / 52f * perRow);
            for (int index = first; index < last; index++)
            {
                aqk user = filteredUsers[index];
                if (user.qxy == null)
                {
                    CreateUserPanel(user, index);
                }
                visibleUsers.Add(user);
                userListScroll.hsj.mga<Sprite>(user.qye);
            }
            return;
        }
        // When the list has stayed closed for 40000 since its last update, the presence filter
        // drops to None and the filtered list is emptied.
        if (lastStatsRequestTime > 0 && lastStatsRequestTime + 40000 < DisplayInfo.tdj)
        {
            lastStatsRequestTime = 0;
            SetPresenceFilter(cqc.None);
            if (filteredUsers.Count > 0)
            {
                filteredUsers.Clear();
            }
        }
    }

    private void UpdateInput()
    {
        inputChanged = false;
        if (!EventBus.wse())
        {
            InputLabel.iso = Color.Red;
            InputCursor.iua(0, EasingType.None, 0);
            // Minutes of silence left, rounded up. Example: 90 seconds shows 2.
            int minutes = (int)Math.Ceiling(EventBus.wre.Subtract(DateTime.Now).TotalMinutes);
            string silenceText;
            InputLabel.__n224070812bd55c020ba46ff5(silenceText = string.Format(Localization.omc(OsuString.ChatEngine_SilenceNotification), minutes));
            lastInputText = silenceText;
            return;
        }
        InputLabel.iso = Color.White;
        string input = InputManager.ufn.Text;
        if (input != lastInputText)
        {
            lastInputText = input;
            inputChanged = true;
            inputScrollOffset = 0;
            lm formatted = TextMarkup.Parse(input, 0, emojiWidth);
            bool showedPrefix = false;
            inputEmojiSprites.ForEach(sprite =>
            {
                chatSprites.Remove(sprite);
                ChatContainer.mgf(sprite);
                sprite.Dispose();
            });
            inputEmojiSprites.Clear();
            formatted.gzb.ForEach(fragment =>
            {
                if (fragment.rer.IndexOf('\uD83D') == 0 && fragment.rer.Length == 2)
                {
                    if (!showedPrefix)
                    {
                        showedPrefix = true;
                        input = formatted.gzc;
                        InputLabel.__n224070812bd55c020ba46ff5(StringTable.hzm(-1423670710) + input);
                    }
                    Vector2 offset = new Vector2(InputLabel.yud(0, fragment.res + 1).X - 2f, 0f);
                    int code = fragment.rer[1];
                    string codeText = code.ToString();
                    Sprite emoji = new Sprite(TextureLoader.suc(StringTable.hzm(-1423552880) + codeText, TextureKind.Emoji, null), Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, InputLabel.isz + offset, 0.975f, true, Color.White, (object)null);
                    chatSprites.Add(emoji);
                    inputEmojiSprites.Add(emoji);
                    ChatContainer.mga(emoji);
                }
            });
            if (!showedPrefix)
            {
                InputLabel.__n224070812bd55c020ba46ff5(StringTable.hzm(-1423670710) + input);
            }
            inputTextWidth = InputLabel.yud(inputScrollOffset, InputLabel.__nf5db48821cb28f3ef3d10a71().Length - inputScrollOffset).X;
            // Drops 4 characters at a time from the front until the text fits within the width
            // minus 60.
            while (inputTextWidth > DisplayInfo.tfa.xoz() - 60)
            {
                inputScrollOffset += 4;
                inputTextWidth = InputLabel.yud(inputScrollOffset, InputLabel.__nf5db48821cb28f3ef3d10a71().Length - inputScrollOffset).X;
            }
            if (inputScrollOffset > 0)
            {
                input = input.Remove(0, inputScrollOffset);
                InputLabel.__n224070812bd55c020ba46ff5(input);
            }
        }
        lastCursorIndex = cursorIndex;
        // The +1 skips the prefix placed before the text. Once scrolled, the label has no prefix
        // and starts `inputScrollOffset` characters into the input.
        cursorIndex = Math.Max(0, InputManager.ufn.SelectionStart + (inputScrollOffset == 0 ? 1 : -inputScrollOffset));
        int selectionLength = Math.Min(InputManager.ufn.SelectionLength, InputLabel.__nf5db48821cb28f3ef3d10a71().Length - cursorIndex);
        if (selectionLength > 0)
        {
            selectionHighlight.isp = InputLabel.isz;
            // Measuring can throw. The highlight then keeps its previous position and size.
            try
            {
                selectionHighlight.isp.X += InputLabel.yud(0, cursorIndex).X - 2f;
                selectionHighlight.itb = new Vector2(InputLabel.yud(cursorIndex, selectionLength).X - 4f, 32f) * 1.6f;
            }
            catch (Exception)
            {
            }
            selectionHighlight.isz = selectionHighlight.isp;
            InputCursor.iua(50, EasingType.None, 0);
            selectionHighlight.ity(50, EasingType.None, 0);
            // Both indices go to -1, so the cursor is placed again on the first frame after the
            // selection ends.
            lastCursorIndex = -1;
            cursorIndex = -1;
        }
        else
        {
            selectionHighlight.iua(50, EasingType.None, 0);
            if (InputCursor.isl.Count == 0)
            {
                InputCursor.isl.Add(new Transformation(AnimationType.Fade, 1f, 0.4f, DisplayInfo.tdj, DisplayInfo.tdj + 1000, EasingType.None) { vqi = EasingType.Out, vqk = true });
            }
            if (lastCursorIndex != cursorIndex)
            {
                InputCursor.isz.X = (cursorIndex == InputLabel.__nf5db48821cb28f3ef3d10a71().Length ? 2 : 1) + InputLabel.isz.X + InputLabel.yud(0, Math.Min(InputLabel.__nf5db48821cb28f3ef3d10a71().Length, cursorIndex)).X - 3.5f;
                InputCursor.isp.X = InputCursor.isz.X;
            }
        }
        inputComposition.zfq.X = InputCursor.isz.X;
        inputComposition.zft();
    }

    private static void DrawNewMessages(List<NotificationMessage> messages, bool nudge)
    {
        // Finds the first message after the last one that already has a line. Everything from
        // there on is new and goes to the bottom.
        int first = messages.Count - 1;
        while (first >= 0 && !messages[first].abmc())
        {
            first--;
        }
        first++;
        if (first < messages.Count)
        {
            float previousBottom = chatScroll.hse.Y - chatScroll.htc();
            for (int index = first; index < messages.Count; index++)
            {
                LayoutMessage(index, true);
            }
            float bottom = chatScroll.hse.Y - chatScroll.htc();
            float height = messages[messages.Count - 1].abma().ojx();
            // Follows new messages only if the view was within one message height of the old
            // bottom. A user who has scrolled up stays where they are.
            if (previousBottom - chatScroll.hud() < height && chatScroll.hsh.Y < bottom)
            {
                chatScroll.huf(nudge ? -0.01f : 0f);
            }
        }
    }

    private static void DrawOlderMessages(List<NotificationMessage> messages)
    {
        // Walks back from the newest message while messages are either not laid out yet or laid
        // out below the scroll position. This lays out older messages only until one reaches the
        // top of the view, so a long history isn't built all at once.
        for (int index = messages.Count - 1; index >= 0 && (!messages[index].abmc() || messages[index].abma().ojy().Y > chatScroll.hsh.Y); index--)
        {
            NotificationMessage message = messages[index];
            if (!message.abmc())
            {
                LayoutMessage(index, false);
                // This line now reaches the top of the view; anything older stays unlaid for now.
                if (message.abma().ojy().Y <= chatScroll.hsh.Y)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Caps a message list at 500 entries. Example: 503 messages lose the 3 oldest.
    /// </summary>
    private static void TrimMessages(List<NotificationMessage> messages, bool skipLayout)
    {
        if (messages == null || messages.Count <= 500)
        {
            return;
        }
        // For the list on screen, entries are removed one at a time through `RemoveMessage` so
        // sprites, line positions and scroll offsets are updated. Other lists are cut with
        // `RemoveRange`, without touching sprites.
        if (messages == CurrentMessages && !skipLayout)
        {
            do
            {
                RemoveMessage(0);
            }
            while (messages.Count > 500);
            return;
        }
        messages.RemoveRange(0, messages.Count - 500);
    }

    private static void UpdateMessages(bool nudge)
    {
        if (CurrentMessages == null)
        {
            return;
        }
        DrawNewMessages(CurrentMessages, nudge);
        DrawOlderMessages(CurrentMessages);
        TrimMessages(CurrentMessages, false);
    }

    private void UpdateTicker()
    {
        if (CurrentMessages == null)
        {
            return;
        }
        // The ticker changes only when it is enabled and the newest message differs from the last
        // one shown.
        if ((bool)ApiConstants.abot && CurrentMessages.Count > 0 && lastTickerMessage != CurrentMessages[CurrentMessages.Count - 1])
        {
            lastTickerMessage = CurrentMessages[CurrentMessages.Count - 1];
            NowPlayingLabel.isz = DisplayInfo.Mode == osu.OsuModes.Edit ? editorTickerPosition : tickerPosition;
            if (lastTickerMessage != null && lastTickerMessage.abls.Length > 0)
            {
                NowPlayingLabel.__n224070812bd55c020ba46ff5(lastTickerMessage.ablt + StringTable.hzm(-1423690172) + lastTickerMessage.abls);
                if (!IsChatVisible())
                {
                    // With the chat hidden, the ticker takes the message's colour and fades over
                    // 8000.
                    NowPlayingLabel.iso = lastTickerMessage.ablr;
                    NowPlayingLabel.iub(8000);
                }
            }
        }
    }

    private void UpdateChat()
    {
        if (IsChatVisible())
        {
            UpdateMessages(false);
        }
        UpdateTicker();
    }

    /// <summary>
    /// Delivers at most one queued message per frame. While `GameContext2.ffx` is set and the chat
    /// is hidden, messages wait unless `ApiConstants.abog` is set.
    /// </summary>
    private void ProcessPendingActions()
    {
        if (IsChatVisible() || !GameContext2.ffx || (bool)ApiConstants.abog)
        {
            if (pendingActions.Count > 0)
            {
                lock (pendingActions)
                {
                    pendingActions.Dequeue().Invoke();
                }
            }
        }
    }

    private static void CleanupUsers()
    {
        // Users without `qyv` are purged once the counter `wry` passes 100, outside
        // `GameContext2.ffx`.
        if (EventBus.wry > 100 && !GameContext2.ffx)
        {
            lock (EventBus.wrc)
            {
                EventBus.wrc.RemoveAll(user => !user.qyv);
            }
            EventBus.wry = 0;
        }
    }

    /// <summary>
    /// Requests stats in batches of 32. Example: 70 users send 32, 32 and 6. Users are included
    /// only if their panel exists and `ita` is set, unless `force` is true.
    /// </summary>
    internal static void RequestStats(List<aqk> users, bool force)
    {
        if (users.Count == 0)
        {
            return;
        }
        List<int> ids = new List<int>(users.Count);
        foreach (aqk user in users)
        {
            if ((user.qxy != null && user.qxy.ita) | force)
            {
                ids.Add(user.qxg);
                user.qzx(true, false);
                if (ids.Count == 32)
                {
                    EventBus.wtp(EventKind.UserStatsRequest, (EventPayload)new bds(ids));
                    ids = new List<int>();
                }
            }
        }
        if (ids.Count > 0)
        {
            EventBus.wtp(EventKind.UserStatsRequest, (EventPayload)new bds(ids));
        }
    }

    /// <summary>
    /// A request goes out only when the filter changes. While disconnected the filter is reset to
    /// None, so it is sent again after reconnecting.
    /// </summary>
    private void SetPresenceFilter(cqc filter)
    {
        if (!EventBus.wqg)
        {
            presenceFilter = cqc.None;
            return;
        }
        if (presenceFilter == filter)
        {
            return;
        }
        EventBus.wtp(EventKind.ReceiveUpdates, (int)filter);
        presenceFilter = filter;
    }

    /// <summary>
    /// Notices are batched. A list is announced only after 1000 with no further change, so friends
    /// arriving together get one notice.
    /// </summary>
    private void AnnounceFriends()
    {
        if (!(bool)ApiConstants.abod)
        {
            return;
        }
        if (friendsOnlineTime > 0 && DisplayInfo.tdj - friendsOnlineTime > 1000 && friendsOnline.Count > 0)
        {
            friendsOnlineTime = 0;
            string names = friendsOnline[0];
            for (int index = 1; index < friendsOnline.Count; index++)
            {
                names = names + StringTable.hzm(-1423692582) + friendsOnline[index];
            }
            // For a single friend, clicking the notice opens a private chat; for several it opens
            // the extended list filtered to friends.
            aqk friend = friendsOnline.Count == 1 ? EventBus.wtk(friendsOnline[0]) : null;
            DebugConsole.zcw(string.Format(Localization.omc(OsuString.ChatEngine_FriendsOnline), names), Color.YellowGreen, 8000, new ActionWrapper(() =>
            {
                if (friend != null)
                {
                    OpenPrivateChat(friend);
                    OpenChat();
                    return;
                }
                SetDisplayMode(ckk.Extended);
                userFilterDropdown.TrySelect(agr.Friends, false);
            }));
            friendsOnline.Clear();
        }
        if (friendsOfflineTime > 0 && DisplayInfo.tdj - friendsOfflineTime > 1000 && friendsOffline.Count > 0)
        {
            friendsOfflineTime = 0;
            string names = friendsOffline[0];
            for (int index = 1; index < friendsOffline.Count; index++)
            {
                names = names + StringTable.hzm(-1423692582) + friendsOffline[index];
            }
            DebugConsole.zcw(string.Format(Localization.omc(OsuString.ChatEngine_FriendsOffline), names), Color.OrangeRed, 8000, (ActionWrapper)null);
            friendsOffline.Clear();
        }
    }

    private void UpdateVisibility()
    {
        bool hideButtons = true;
        bool cinema = (ModUtils.ahau & Mods.Cinema) > 0;
        if (!EventBus.wqg || DisplayInfo.tdx && !DisplayInfo.tdy)
        {
            CloseChat();
            hideButtons = true;
        }
        else if (DisplayInfo.Mode == osu.OsuModes.Play && (!InputManager.ugm() || cinema))
        {
            bool hide;
            if (!IsChatVisible() && (!GameClock.rmn() || GameContext2.fiu))
            {
                hide = (GameContext2.ffx || GameContext2.flu() || GameContext2.fkn) | cinema;
            }
            else
            {
                hide = false;
            }
            hideButtons = hide;
            // Auto-hide closes the chat while `GameContext2.ffx` is set. It reopens it only if
            // auto-hide closed it, never a chat the user closed.
            if ((bool)ApiConstants.abmi)
            {
                if (GameContext2.ffx && IsChatVisible())
                {
                    if (!autoHidden)
                    {
                        autoHidden = true;
                        CloseChat();
                    }
                }
                else if (!GameContext2.ffx && !IsChatVisible() && autoHidden)
                {
                    autoHidden = false;
                    ShowChat();
                }
            }
        }
        else
        {
            bool hide;
            if (DisplayInfo.tfw == null)
            {
                if (!IsChatVisible()
                    && (DisplayInfo.Mode != osu.OsuModes.Menu || ye.kmy)
                    && DisplayInfo.Mode != osu.OsuModes.Rank
                    && DisplayInfo.Mode != osu.OsuModes.RankingVs
                    && DisplayInfo.Mode != osu.OsuModes.RankingTagCoop
                    && DisplayInfo.Mode != osu.OsuModes.RankingTeam
                    && DisplayInfo.Mode != osu.OsuModes.Play
                    && DisplayInfo.Mode != osu.OsuModes.OnlineSelection)
                {
                    hide = !(DisplayInfo.Mode == osu.OsuModes.BeatmapImport);
                }
                else
                {
                    hide = false;
                }
            }
            else
            {
                hide = true;
            }
            hideButtons = hide;
        }
        int fadeDuration = 100;
        UpdateButtonOverlap(tickerButton, fadeDuration);
        UpdateButtonOverlap(autoHideButton, fadeDuration);
        bool overlapping = UpdateButtonOverlap(onlineUsersButton, fadeDuration);
        // `hideButtons == buttonsShown` means the stored state is stale. Overlap with the input
        // text also forces an update.
        if (!hideButtons & overlapping || hideButtons == buttonsShown)
        {
            buttonsShown = !hideButtons;
            if (!buttonsShown)
            {
                toggleChatButton.iua(50, EasingType.None, 0);
                onlineUsersButton.iua(50, EasingType.None, 0);
                DisplayInfo.tcm.tdq.jvt(this, 0);
                return;
            }
            toggleChatButton.ity(50, EasingType.None, 0);
            if (!IsChatVisible() || !overlapping)
            {
                onlineUsersButton.ity(50, EasingType.None, 0);
            }
            DisplayInfo.tcm.tdq.jvt(this, 12);
        }
    }

    private bool UpdateButtonOverlap(Sprite button, int duration)
    {
        // A button overlaps when the input text is wider than the width minus the button's x minus
        // 30. It fades back in only after the input changes.
        bool overlapping = inputTextWidth > DisplayInfo.tfa.xoz() - (button.isz.X + 30f);
        if (overlapping)
        {
            button.iua(duration, EasingType.None, 0);
            return overlapping;
        }
        if (inputChanged)
        {
            button.ity(duration, EasingType.None, 0);
        }
        return overlapping;
    }

    /// <summary>
    /// Places message `index` either at the bottom of the content (`hse.Y`) or directly above the
    /// next message. So when `atBottom` is false, message `index + 1` must already have a line.
    /// `DrawOlderMessages` and `RefreshChat` keep to this by laying out from the newest message
    /// backwards.
    /// </summary>
    private static void LayoutMessage(int index, bool atBottom)
    {
        aic line = CurrentMessages[index].abma();
        // The newest message has no following line to sit above, so it always goes to the bottom.
        atBottom |= index == CurrentMessages.Count - 1;
        line.ojz(new Vector2(0f, atBottom ? chatScroll.hse.Y : CurrentMessages[index + 1].abma().ojy().Y - line.ojx()));
        // There is no room above the top of the content. Every laid-out message after this one
        // moves down by the overflow, the scroll position and content height grow by the same
        // amount so the view doesn't jump, and this line is pinned at 0. Example: y = -12 moves
        // later lines, `hsh.Y` and `hse.Y` all by +12.
        if (line.ojy().Y < 0f)
        {
            for (int i = index + 1; i < CurrentMessages.Count; i++)
            {
                NotificationMessage message = CurrentMessages[i];
                if (message.abmc())
                {
                    aic other = message.abma();
                    other.ojz(other.ojy() + new Vector2(0f, -line.ojy().Y));
                }
            }
            chatScroll.hsh.Y += -line.ojy().Y;
            chatScroll.hts(chatScroll.hse + new Vector2(0f, -line.ojy().Y));
            line.ojz(new Vector2(line.ojy().X, 0f));
        }
        chatScroll.hsj.mga<Sprite>(line.ojt);
        // Only bottom placement extends the content height; lines placed above fill space that
        // `RefreshChat` already reserved.
        if (atBottom)
        {
            chatScroll.hts(chatScroll.hse + new Vector2(0f, line.ojx()));
        }
    }

    private static void RefreshChat()
    {
        if (chatScroll == null)
        {
            return;
        }
        // `RefreshChat` also runs from `ApplyUserListMode` inside the constructor, before
        // `chatScroll` exists; the null check above covers that call.
        chatScroll.hui(true, true);
        if (CurrentMessages == null)
        {
            return;
        }
        // Reserves 12 units per message above the newest one before any of them is laid out.
        // Example: 10 messages give 108. Only the last message is laid out here; older ones are
        // laid out lazily by `DrawOlderMessages` as they scroll into view.
        chatScroll.hse.Y = Math.Max(0, (CurrentMessages.Count - 1) * 12);
        if (CurrentMessages.Count > 0)
        {
            ReleaseSprites(CurrentMessages);
            LayoutMessage(CurrentMessages.Count - 1, false);
        }
        UpdateScrollLimit();
        // Jumps to the bottom, but never above the limit that `UpdateScrollLimit` just set.
        chatScroll.hsh.Y = (float)Math.Max(chatScroll.hsf, chatScroll.hse.Y - chatScroll.htc());
        chatScroll.hug();
    }

    private static void RemoveMessage(int index)
    {
        NotificationMessage message = CurrentMessages[index];
        Vector2 offset = Vector2.Zero;
        if (message.abmc())
        {
            aic line = message.abma();
            offset.Y = line.ojx();
            line.okb();
            chatScroll.hsj.mgg<Sprite>(line.ojt);
        }
        else
        {
            offset.Y = 12f;
        }
        CurrentMessages.RemoveAt(index);
        // A removal above the bottom of the view moves the scroll position up by the same height,
        // so the visible lines stay in place. A message without a line counts as 12 tall, matching
        // the estimate in `RefreshChat`.
        if ((index >= CurrentMessages.Count ? chatScroll.hse.Y : CurrentMessages[index].abmc() ? CurrentMessages[index].abma().ojy().Y : 0f) < chatScroll.hsh.Y + chatScroll.htc())
        {
            chatScroll.hsh -= offset;
        }
        chatScroll.hts(chatScroll.hse - offset);
        // Every later line moves up by the removed height, keeping the stack contiguous.
        for (int i = index; i < CurrentMessages.Count; i++)
        {
            if (CurrentMessages[i].abmc())
            {
                aic line = CurrentMessages[i].abma();
                line.ojz(line.ojy() - offset);
            }
        }
    }

    internal static void ShowChannel(ReportEntry channel)
    {
        if (channel == null)
        {
            return;
        }
        if (!HiddenChannelNames.Contains(channel.afyd))
        {
            AddChannel(channel.afyd, false, true);
        }
        ChannelTabs.whd(channel);
    }

    internal static void OpenLink(string url, bool force)
    {
        // Links opened before `ye.knp` are rescheduled to run 170 after it.
        if (DisplayInfo.tdj < ye.knp)
        {
            DisplayInfo.tft.zen(new ActionWrapper(() => OpenLink(url, force)), ye.knp - DisplayInfo.tdj + 170, false);
            return;
        }
        // Any exception in this block, for example `int.Parse` on a malformed id, is swallowed,
        // and the link is opened through `DisplayInfo.tkw` below.
        try
        {
            string link = url.Replace(StringTable.hzm(-1423556132), string.Empty);
            string linkType = null;
            Match match;
            // Each pattern starts with the escaped host. Patterns are tried in order until one
            // sets `linkType`.
            string host = Regex.Escape(ry.inm).Replace(StringTable.hzm(-1423556564), StringTable.hzm(-1423556576));
            Regex pattern = new Regex(host + StringTable.hzm(-1423556557));
            match = pattern.Match(link);
            if (match.Success)
            {
                linkType = match.Groups[1].Value;
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.hzm(-1423556589));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = match.Groups[1].Value;
                }
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.hzm(-1423556481));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = StringTable.hzm(-1423654347);
                }
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.hzm(-1423556437));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = StringTable.hzm(-1423631707);
                }
            }
            if (!link.Contains(StringTable.hzm(-1423556453)))
            {
                if (linkType == null)
                {
                    pattern = new Regex(host + StringTable.hzm(-1423556378));
                    match = pattern.Match(link);
                    if (match.Success)
                    {
                        linkType = StringTable.hzm(-1423631683);
                    }
                }
                if (linkType == null)
                {
                    pattern = new Regex(host + StringTable.hzm(-1423556390));
                    match = pattern.Match(link);
                    if (match.Success)
                    {
                        linkType = StringTable.hzm(-1423680374);
                    }
                }
            }
            if (link.StartsWith(StringTable.hzm(-1423624430)))
            {
                // Internal links split on '/'. The action is `parts[0]` and most actions read
                // `parts[1]`, so a link without it throws into the catch.
                string[] parts = link.Replace(StringTable.hzm(-1423624430), string.Empty).Split(new char[] { '/' });
                string action = parts[0];
                if (action == StringTable.hzm(-1423631683))
                {
                    cfl.aelz(bjx.Beatmap, int.Parse(parts[1]), (EventHandler)null, (EventHandler)null, force);
                }
                else if (action == StringTable.hzm(-1423680374) || action == StringTable.hzm(-1423555780))
                {
                    cfl.aelz(bjx.Set, int.Parse(parts[1]), (EventHandler)null, (EventHandler)null, force);
                }
                else if (action == StringTable.hzm(-1423555787))
                {
                    JoinMatch(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                }
                else if (action == StringTable.hzm(-1423603764))
                {
                    if (DisplayInfo.Mode != osu.OsuModes.Edit)
                    {
                        DebugConsole.zcu(Localization.omc(OsuString.ChatEngine_MustBeEditMode), 2000, awh.Default);
                        return;
                    }
                    if (DisplayInfo.PlayfieldHidden && DisplayInfo.tho().Visible)
                    {
                        DisplayInfo.tft.__n222049c17986d266081a54f7(new ActionWrapper(() =>
                        {
                            DisplayInfo.tho().WindowState = System.Windows.Forms.FormWindowState.Normal;
                        }), false);
                    }
                    bhb.xlc(System.Web.HttpUtility.UrlDecode(parts[1]));
                }
                else if (action == StringTable.hzm(-1423555830))
                {
                    ShowChannel(AddChannel(parts[1], false, true));
                }
                else if (action == StringTable.hzm(-1423555839))
                {
                    aqk user;
                    int userId;
                    if (int.TryParse(parts[1], out userId))
                    {
                        user = EventBus.wtj(userId, true);
                    }
                    else
                    {
                        user = EventBus.wtk(parts[1]);
                    }
                    if (user != null)
                    {
                        aps.qtx(user);
                    }
                    else
                    {
                        DebugConsole.zcw(Localization.omc(OsuString.ChatEngine_UserNotOnline));
                    }
                }
                return;
            }
            if (linkType == null)
            {
                pattern = new Regex(StringTable.hzm(-1423555824));
                match = pattern.Match(link);
                if (match.Success)
                {
                    JoinMatch(match.Groups[1].Value, match.Groups[2].Value);
                    return;
                }
            }
            bbc browser = (object)DisplayInfo.tfj as bbc;
            if (browser != null)
            {
                BeatmapSet beatmapSet = null;
                if (linkType == StringTable.hzm(-1423680374))
                {
                    // `match` still holds the pattern that set `linkType`, because later patterns
                    // run only while `linkType` is null.
                    beatmapSet = AppState.kyc(int.Parse(match.Groups[2].Value));
                }
                else if (linkType == StringTable.hzm(-1423631683))
                {
                    beatmapSet = AppState.kyb(int.Parse(match.Groups[2].Value));
                }
                if (beatmapSet != null)
                {
                    browser.vhj(beatmapSet);
                    return;
                }
            }
            // Beatmap, set, topic and post links open in-game only with the Supporter flag.
            // Otherwise they fall through to `DisplayInfo.tkw`.
            if (linkType != null && ((bjy)EventBus.wqn & bjy.Supporter) > 0)
            {
                if (linkType == StringTable.hzm(-1423680374))
                {
                    cfl.aelz(bjx.Set, int.Parse(match.Groups[2].Value), (EventHandler)null, new EventHandler(OnBeatmapNotFound), false);
                    return;
                }
                if (linkType == StringTable.hzm(-1423631683))
                {
                    cfl.aelz(bjx.Beatmap, int.Parse(match.Groups[2].Value), (EventHandler)null, new EventHandler(OnBeatmapNotFound), false);
                    return;
                }
                if (linkType == StringTable.hzm(-1423654347))
                {
                    cfl.aelz(bjx.Topic, int.Parse(match.Groups[1].Value), (EventHandler)null, new EventHandler((sender, e) => DisplayInfo.tkw(url)), false);
                    return;
                }
                if (linkType == StringTable.hzm(-1423631707))
                {
                    cfl.aelz(bjx.Post, int.Parse(match.Groups[1].Value), (EventHandler)null, new EventHandler((sender, e) => DisplayInfo.tkw(url)), false);
                    return;
                }
            }
        }
        catch
        {
        }
        // A URL starting with neither prefix gets the first one added.
        if (!url.StartsWith(StringTable.hzm(-1423624251)) && !url.StartsWith(StringTable.hzm(-1423624206)))
        {
            url = StringTable.hzm(-1423624251) + url;
        }
        DisplayInfo.tkw(url);
    }

    private static void OnBeatmapNotFound(object sender, EventArgs e)
    {
        DebugConsole.zcw(Localization.omc(OsuString.ChatEngine_CouldntFindThisBeatmap));
    }

    public static void JoinMatch(string matchId, string password)
    {
        // Joining needs `EventBus.wsw(true)`, no current match, no editor and a numeric id.
        if (!EventBus.wsw(true))
        {
            return;
        }
        if (MatchSetup.CurrentMatch != null)
        {
            DebugConsole.zcw(Localization.omc(OsuString.ChatEngine_AlreadyInMatch));
            return;
        }
        if (DisplayInfo.Mode == osu.OsuModes.Edit)
        {
            DebugConsole.zcw(StringTable.hzm(-1423555723));
            return;
        }
        int id;
        if (!int.TryParse(matchId, out id))
        {
            return;
        }
        akj.pdd(id, password);
    }

    internal static void OnUserPanelClicked(object sender, EventArgs e)
    {
        Sprite panel = sender as Sprite;
        if (panel == null || panel.isq == null)
        {
            return;
        }
        aqk user = panel.isq as aqk;
        if (user == null)
        {
            return;
        }
        if (user == DisplayInfo.tge)
        {
            DisplayInfo.tjk(null, null);
            return;
        }
        // The second argument is true unless the clicked sprite is a `TextSprite`.
        all.pld(user, !(sender is TextSprite));
    }

    internal static void SetFriend(aqk user, bool isFriend)
    {
        // No message or server event when the state is unchanged.
        if (user.qxj == isFriend)
        {
            return;
        }
        user.qxj = isFriend;
        if (user.qxj)
        {
            DebugConsole.zcu(StringTable.hzm(-1423555697) + user.qyx() + StringTable.hzm(-1423692362), 2000, awh.Default);
            FriendIds.Add(user.qxg);
            EventBus.wtp(EventKind.FriendAdd, (EventPayload)new cjn(user.qxg));
            return;
        }
        DebugConsole.zcu(StringTable.hzm(-1423555601) + user.qyx() + StringTable.hzm(-1423692362), 2000, awh.Default);
        FriendIds.Remove(user.qxg);
        EventBus.wtp(EventKind.FriendRemove, (EventPayload)new cjn(user.qxg));
    }

    internal static void SendMessage(string message, bool addToHistory)
    {
        SendMessage(message, CurrentChannel.afyd, addToHistory);
    }

    internal static void SendMessage(string message, string target, bool addToHistory)
    {
        if (!EventBus.wqj)
        {
            return;
        }
        // The key-mash check runs before the empty check, and only during `Play`. Only the first
        // line of a multi-line message is kept.
        if (IsKeyMash(message))
        {
            return;
        }
        if (message.Length == 0)
        {
            return;
        }
        if (message.IndexOf('\n') >= 0)
        {
            message = message.Remove(message.IndexOf('\n'));
        }
        // History is newest-first. Entries before `historyIndex` are dropped before the new
        // message goes in at 0.
        if (addToHistory)
        {
            if (InputHistory.Count > 0)
            {
                InputHistory.RemoveRange(0, historyIndex);
            }
            historyIndex = 0;
            InputHistory.Insert(historyIndex, message);
        }
        // When disconnected, a notice is shown, but the message is still processed and echoed
        // locally.
        if (!EventBus.wqg)
        {
            CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_NotConnected), string.Empty, Color.Red));
        }
        bool isCommand = message[0] == '/';
        bool isPrivate = !(target[0] == '#');
        // A message with this prefix is sent as two messages: a fixed one, then the rest with the
        // prefix removed.
        if (message.StartsWith(StringTable.hzm(-1423555639)))
        {
            SendMessage(StringTable.hzm(-1423555620), target, false);
            SendMessage(message.Replace(StringTable.hzm(-1423555639), string.Empty), target, false);
            return;
        }
        if (target == StringTable.hzm(-1423552893) || target == StringTable.hzm(-1423556147))
        {
            return;
        }
        ReportEntry targetChannel = ChannelList.Find(c => c.afyd == target);
        if (isCommand)
        {
            int space = message.IndexOf(' ');
            string command = space > 0 ? message.Substring(1, space - 1) : message.Substring(1);
            string argument = space > 0 ? message.Substring(space + 1).Trim() : null;
            if (command == StringTable.hzm(-1423556058))
            {
                if (argument == null)
                {
                    return;
                }
                // Ignore syntax is name@scopes. Without '@' a default scope string is used.
                string[] parts = argument.Split(new char[] { '@' });
                if (parts.Length < 2)
                {
                    parts = new string[] { parts[0], StringTable.hzm(-1423555882) };
                }
                Ignore(EventBus.wtk(parts[0]), parts[1]);
                return;
            }
            else if (command == StringTable.hzm(-1423556037))
            {
                if (argument == null)
                {
                    return;
                }
                Unignore(EventBus.wtk(argument));
                return;
            }
            else if (command == StringTable.hzm(-1423598808))
            {
                UpdateNowPlaying(true, false);
                return;
            }
            else if (command == StringTable.hzm(-1423556086))
            {
                cfd awayMessage = new cfd((object)null, (string)null, argument);
                EventBus.wtp(EventKind.SetAwayMessage, (EventPayload)awayMessage);
                return;
            }
            else if (command == StringTable.hzm(-1423557269))
            {
                if (argument == null)
                {
                    return;
                }
                DisplayInfo.tkw(string.Format(StringTable.hzm(-1423555281), ry.inm, argument, DisplayInfo.tep));
                return;
            }
            else if (command == StringTable.hzm(-1423556095))
            {
                if (argument == null)
                {
                    return;
                }
                if (DisplayInfo.Mode == osu.OsuModes.Edit || DisplayInfo.Mode == osu.OsuModes.Play && DisplayInfo.tfo)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_ExitEditorForSpectator), string.Empty, Color.Red));
                    return;
                }
                aqk spectateTarget = EventBus.wtk(argument);
                if (spectateTarget != null)
                {
                    aps.qtx(spectateTarget);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.hzm(-1423556075))
            {
                SaveLog(target);
                return;
            }
            else if (command == StringTable.hzm(-1423555993))
            {
                if (argument == null)
                {
                    return;
                }
                argument = argument.Replace('_', ' ');
                aqk newFriend = EventBus.wtk(argument);
                if (newFriend == DisplayInfo.tge)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_FriendAddSelf), string.Empty, Color.Red));
                    return;
                }
                if (newFriend != null)
                {
                    SetFriend(newFriend, true);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.hzm(-1423555977))
            {
                aqk oldFriend = EventBus.wtk(argument);
                if (oldFriend == DisplayInfo.tge)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_FriendRemoveSelf), string.Empty, Color.Red));
                    return;
                }
                if (oldFriend != null)
                {
                    SetFriend(oldFriend, false);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.hzm(-1423556025))
            {
                aqk invitee = EventBus.wtk(argument);
                if (invitee == null || !invitee.qxk)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                    return;
                }
                if (MatchSetup.CurrentMatch != null)
                {
                    EventBus.wtp(new nv(EventKind.MatchInvite, (object)new cjn(invitee.qxg), false));
                    CurrentMessages.Add(new NotificationMessage(string.Format(Localization.omc(OsuString.ChatEngine_UserInvited), invitee.qyx()), string.Empty, Color.YellowGreen));
                }
                return;
            }
            else if (command == StringTable.hzm(-1423556008) || command == StringTable.hzm(-1423555921) || command == StringTable.hzm(-1423555933))
            {
                // With no argument, the last private message sender is used; with none recorded,
                // nothing happens. An unknown name still opens a chat, with a placeholder user.
                if (string.IsNullOrEmpty(argument))
                {
                    if (lastPrivateMessageSender != null)
                    {
                        argument = lastPrivateMessageSender;
                    }
                    else
                    {
                        return;
                    }
                }
                aqk queryUser = EventBus.wtk(argument);
                if (queryUser != null)
                {
                    OpenPrivateChat(queryUser);
                    return;
                }
                OpenPrivateChat(new aqk(argument));
                return;
            }
            else if (command == StringTable.hzm(-1423555911))
            {
                // Closing applies only to private chats; on '#' channels it does nothing.
                if (target[0] == '#')
                {
                    return;
                }
                RemoveChannel(target);
                return;
            }
            else if (command == StringTable.hzm(-1423555955))
            {
                ApiConstants.abme.aehx();
                return;
            }
            else if (command == StringTable.hzm(-1423555968))
            {
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_Help1), string.Empty, Color.YellowGreen));
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_Help2), string.Empty, Color.LightGray));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555322), Localization.omc(OsuString.ChatEngine_Help3), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555227), Localization.omc(OsuString.ChatEngine_Help4), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555249), Localization.omc(OsuString.ChatEngine_Help5), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555259), Localization.omc(OsuString.ChatEngine_Help6), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555248), Localization.omc(OsuString.ChatEngine_Help7), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555163), Localization.omc(OsuString.ChatEngine_Help8), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555143), Localization.omc(OsuString.ChatEngine_Help9), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(string.Empty, StringTable.hzm(-1423555172), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555584), Localization.omc(OsuString.ChatEngine_Help10), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555477), Localization.omc(OsuString.ChatEngine_Help11), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555457), Localization.omc(OsuString.ChatEngine_Help12), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555510), Localization.omc(OsuString.ChatEngine_HelpNowPlaying), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555520), Localization.omc(OsuString.ChatEngine_HelpReply), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555409), Localization.omc(OsuString.ChatEngine_HelpSavelog), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555394), Localization.omc(OsuString.ChatEngine_HelpSpectate), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555446), Localization.omc(OsuString.ChatEngine_HelpDisablePrivateMessage), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555426), Localization.omc(OsuString.ChatEngine_HelpInvite), Color.OrangeRed));
                return;
            }
            else if (command == StringTable.hzm(-1423555945))
            {
                ClearMessages(CurrentMessages);
                return;
            }
            else if (command == StringTable.hzm(-1423581826))
            {
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_HelpKeys), string.Empty, Color.YellowGreen));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555440), Localization.omc(OsuString.ChatEngine_HelpPageUpDown), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555334), Localization.omc(OsuString.ChatEngine_HelpAutocomplete), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555344), Localization.omc(OsuString.ChatEngine_HelpToggleChat), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555383), Localization.omc(OsuString.ChatEngine_HelpToggleOnlineUsers), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555362), Localization.omc(OsuString.ChatEngine_HelpCopyPaste), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.hzm(-1423555375), Localization.omc(OsuString.ChatEngine_HelpJumpTab), Color.OrangeRed));
                return;
            }
            else if (command == StringTable.hzm(-1423657875) || command == StringTable.hzm(-1423555861))
            {
                if (argument == null)
                {
                    return;
                }
                string reply = message.Remove(0, message.IndexOf(' ') + 1);
                if (lastPrivateMessageSender != null)
                {
                    if (EventBus.wtk(lastPrivateMessageSender) != null)
                    {
                        cfd privateMessage = new cfd((object)null, lastPrivateMessageSender, reply);
                        EventBus.wtp(EventKind.SendPrivateMessage, (EventPayload)privateMessage);
                        QueueMessage(privateMessage, true, true);
                        return;
                    }
                    CurrentMessages.Add(new NotificationMessage(string.Format(Localization.omc(OsuString.ChatEngine_LastPrivateMessageWentOffline), lastPrivateMessageSender), string.Empty, Color.Red));
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_LastPrivateMessageNotExist), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.hzm(-1423555841))
            {
                // Unlike the other commands, this one rewrites the message and falls through to be
                // sent, using the text after the command.
                if (message.Trim().Length < 5 || argument == null)
                {
                    return;
                }
                message = StringTable.hzm(-1423574844) + message.Substring(space + 1) + StringTable.hzm(-1423574825);
            }
            else if (command == StringTable.hzm(-1423555852) || command == StringTable.hzm(-1423555892))
            {
                if (argument == null)
                {
                    DisplayInfo.tjr(new bgp());
                    return;
                }
                // A missing channel prefix is added, for both joining and parting.
                if (!argument.StartsWith(StringTable.hzm(-1423699491)))
                {
                    argument = StringTable.hzm(-1423699491) + argument;
                }
                ReportEntry joined = AddChannel(argument, false, true);
                if (joined != null)
                {
                    ChannelTabs.whd(joined);
                }
                return;
            }
            else if (command == StringTable.hzm(-1423631707) || command == StringTable.hzm(-1423555901))
            {
                // Parting applies only to temporary channels, or to a target not in `ChannelList`.
                if (targetChannel != null && !targetChannel.IsTemporary)
                {
                    return;
                }
                if (argument == null)
                {
                    argument = target;
                }
                if (!argument.StartsWith(StringTable.hzm(-1423699491)))
                {
                    argument = StringTable.hzm(-1423699491) + argument;
                }
                RemoveChannel(argument);
                return;
            }
            else
            {
                return;
            }
        }
        // Private messages to oneself are not sent to the server, but are still echoed locally
        // below.
        if (isPrivate && target != DisplayInfo.tge.qyx())
        {
            EventBus.wtp(EventKind.SendPrivateMessage, (EventPayload)new cfd((object)null, target, message));
            if ((bool)ApiConstants.abnw && target != StringTable.hzm(-1423552835))
            {
                AppendLog(target, message, true);
            }
        }
        else if (!isPrivate && target != StringTable.hzm(-1423554781))
        {
            EventBus.wtp(EventKind.SendPublicMessage, (EventPayload)new cfd((object)null, target, message));
        }
        // The local echo is queued even when no send was made, as for the target excluded above.
        QueueMessage(new cfd((object)ApiConstants.abre, target, message), true, true);
    }

    internal static bool IsIgnored(aqk user)
    {
        if (user == null)
        {
            return false;
        }
        // Names are compared lowercase with spaces as underscores.
        string name = user.qyx().Replace(' ', '_').ToLower();
        if (ignoredInChannels.Contains(name))
        {
            return true;
        }
        if (ignoredHighlights.Contains(name))
        {
            return true;
        }
        if (ignoredPrivate.Contains(name))
        {
            return true;
        }
        return false;
    }

    internal static void Unignore(aqk user)
    {
        if (user != null)
        {
            string name = user.qyx().Replace(' ', '_').ToLower();
            if (ignoredInChannels.Remove(name) | ignoredHighlights.Remove(name) | ignoredPrivate.Remove(name))
            {
                CurrentMessages.Add(new NotificationMessage(string.Format(Localization.omc(OsuString.ChatEngine_Unignore), user.qyx()), string.Empty, Color.Yellow));
                return;
            }
            CurrentMessages.Add(new NotificationMessage(string.Format(Localization.omc(OsuString.ChatEngine_UnignoreFailed), user.qyx()), string.Empty, Color.Yellow));
            return;
        }
        CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
    }

    internal static void Ignore(aqk user, string scopes)
    {
        if (user != null)
        {
            bool added = false;
            string description = string.Empty;
            string name = user.qyx().Replace(' ', '_').ToLower();
            if (scopes.Contains(StringTable.hzm(-1423554765)) && !ignoredInChannels.Contains(name))
            {
                added = true;
                ignoredInChannels.Add(name);
                description += StringTable.hzm(-1423554805);
            }
            if (scopes.Contains(StringTable.hzm(-1423631754)) && !ignoredHighlights.Contains(name))
            {
                added = true;
                ignoredHighlights.Add(name);
                description += StringTable.hzm(-1423554788);
            }
            if (scopes.Contains(StringTable.hzm(-1423631707)) && !ignoredPrivate.Contains(name))
            {
                added = true;
                ignoredPrivate.Add(name);
                description += StringTable.hzm(-1423554709);
            }
            if (added)
            {
                CurrentMessages.Add(new NotificationMessage(string.Format(StringTable.hzm(-1423554689), user.qyx()), StringTable.hzm(-1423554726) + description.Substring(2) + StringTable.hzm(-1423686694), Color.Yellow));
                return;
            }
            CurrentMessages.Add(new NotificationMessage(string.Format(Localization.omc(OsuString.ChatEngine_IgnoreFailed), user.qyx()), string.Empty, Color.Yellow));
            return;
        }
        CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
    }

    internal static void OpenPrivateChat(aqk user)
    {
        // The user with id 2 opens a fixed link instead of a chat.
        if (user.qxg == 2)
        {
            DisplayInfo.tkw(StringTable.hzm(-1423554733));
            return;
        }
        // A placeholder user without data is requested and retried every 500 until it has data or
        // its name changes.
        if (!user.qyq && user.qyx() == aqk.qyp)
        {
            user.qzx(true, false);
            DisplayInfo.tft.zen(new ActionWrapper(() => OpenPrivateChat(user)), 500, false);
            return;
        }
        ReportEntry channel = AddChannel(user.qyx(), true, false);
        if (channel != null)
        {
            channel.SetLocked(true);
            ChannelTabs.whd(channel);
            CurrentMessages.Add(new NotificationMessage(Localization.omc(OsuString.ChatEngine_CloseTab), string.Empty, Color.Wheat));
        }
    }

    /// <summary>
    /// Forces the next `UpdateUserList` to rebuild immediately and to re-sort, since -1 counts as
    /// no recent scroll.
    /// </summary>
    internal static void InvalidateUserList()
    {
        userListUpdateInterval = 0;
        userListScroll.hsg = -1;
    }

    /// <summary>
    /// Counts a message as key mashing when it is longer than 4 and every character is a bound play
    /// key or whitespace. Example: "zxzxz" with z and x bound is mashing; "zxzx" is not.
    /// </summary>
    private static bool IsKeyMash(string message)
    {
        if (DisplayInfo.Mode != osu.OsuModes.Play || InputManager.ugm())
        {
            return false;
        }
        int length = message.Length;
        int matches = 0;
        // Labels are built once, for the mode active on the first call, and reused afterwards.
        // Slots for other modes stay null and never match.
        if (KeyBindingLabels == null)
        {
            KeyBindingLabels = new string[9];
            switch (GameContext2.flr())
            {
                case PlayModes.Osu:
                    KeyBindingLabels[0] = BindingLocalizer.hfm(osu.Input.Bindings.OsuLeft).ToString();
                    KeyBindingLabels[1] = BindingLocalizer.hfm(osu.Input.Bindings.OsuRight).ToString();
                    break;
                case PlayModes.Taiko:
                    KeyBindingLabels[2] = BindingLocalizer.hfm(osu.Input.Bindings.TaikoInnerLeft).ToString();
                    KeyBindingLabels[3] = BindingLocalizer.hfm(osu.Input.Bindings.TaikoInnerRight).ToString();
                    KeyBindingLabels[4] = BindingLocalizer.hfm(osu.Input.Bindings.TaikoOuterLeft).ToString();
                    KeyBindingLabels[5] = BindingLocalizer.hfm(osu.Input.Bindings.TaikoOuterRight).ToString();
                    break;
                case PlayModes.CatchTheBeat:
                    KeyBindingLabels[6] = BindingLocalizer.hfm(osu.Input.Bindings.FruitsDash).ToString();
                    KeyBindingLabels[7] = BindingLocalizer.hfm(osu.Input.Bindings.FruitsLeft).ToString();
                    KeyBindingLabels[8] = BindingLocalizer.hfm(osu.Input.Bindings.FruitsRight).ToString();
                    break;
            }
        }
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                if (char.ToUpper(message[i]).ToString() == KeyBindingLabels[j] || char.IsWhiteSpace(message[i]))
                {
                    matches++;
                    break;
                }
            }
        }
        return length > 4 && matches == length;
    }

    private static void SaveLog(string channelName)
    {
        if (!Directory.Exists(StringTable.hzm(-1423554660)))
        {
            Directory.CreateDirectory(StringTable.hzm(-1423554660));
        }
        // Characters not allowed in file names are replaced. The file holds `CurrentMessages`, not
        // necessarily the named channel's list.
        string path = string.Format(StringTable.hzm(-1423554669), Regex.Replace(channelName, string.Format(StringTable.hzm(-1423554614), Regex.Escape(new string(Path.GetInvalidFileNameChars()))), StringTable.hzm(-1423690164)), DateTime.Now);
        using (StreamWriter writer = File.CreateText(path))
        {
            string previous = string.Empty;
            foreach (NotificationMessage message in CurrentMessages)
            {
                if (message.ablw != null)
                {
                    string line = string.Format(StringTable.hzm(-1423692171), message.ablt, message.ablw.gzd);
                    // Consecutive identical lines are written once. Only messages with parsed text
                    // `ablw` are saved.
                    if (!(line == previous))
                    {
                        previous = line;
                        writer.WriteLine(previous);
                    }
                }
            }
        }
        DebugConsole.zcw(string.Format(Localization.omc(OsuString.ChatEngine_ExportChat), path), Color.YellowGreen, 3000, new ActionWrapper(() => DisplayInfo.tkx(path, null)));
    }

    private static void AppendLog(string channelName, string message, bool isOutgoing)
    {
        if (!Directory.Exists(StringTable.hzm(-1423554660)))
        {
            Directory.CreateDirectory(StringTable.hzm(-1423554660));
        }
        string path = string.Format(StringTable.hzm(-1423554594), Regex.Replace(channelName, string.Format(StringTable.hzm(-1423554614), Regex.Escape(new string(Path.GetInvalidFileNameChars()))), StringTable.hzm(-1423690164)));
        string line;
        if (message.Contains(StringTable.hzm(-1423555027)))
        {
            line = string.Format(StringTable.hzm(-1423555038), DateTime.Now, message);
        }
        else
        {
            line = string.Format(StringTable.hzm(-1423555069), DateTime.Now, isOutgoing ? DisplayInfo.tge.qyx() : channelName, message);
        }
        File.AppendAllText(path, line);
    }

    internal static string[] GetNowPlayingParts()
    {
        string[] parts = new string[3];
        if (AppState.kxo() != null)
        {
            parts[0] = AppState.kxo().njs + (DisplayInfo.Mode == osu.OsuModes.Play || DisplayInfo.Mode == osu.OsuModes.Edit ? StringTable.hzm(-1423631700) + AppState.kxo().nka + StringTable.hzm(-1423669871) : string.Empty);
        }
        parts[1] = string.Empty;
        parts[2] = StringTable.hzm(-1423554947);
        osu.OsuModes mode = DisplayInfo.Mode;
        if (mode == osu.OsuModes.Edit)
        {
            parts[2] = StringTable.hzm(-1423549964);
        }
        else if (mode == osu.OsuModes.Play)
        {
            switch (GameContext2.flr())
            {
                case PlayModes.Taiko:
                    parts[1] += StringTable.hzm(-1423555000);
                    break;
                case PlayModes.CatchTheBeat:
                    parts[1] += StringTable.hzm(-1423554981);
                    break;
                case PlayModes.OsuMania:
                    parts[1] += StringTable.hzm(-1423554907);
                    break;
                case PlayModes.Osu:
                    break;
            }
            if (GameContext2.fiz != null)
            {
                if (((Mods)GameContext2.fiz.zpl & Mods.Easy) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554896);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.NoFail) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554939);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Hidden) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554924);
                }
                // Perfect suppresses SuddenDeath, Nightcore suppresses DoubleTime and Cinema
                // suppresses Autoplay, so only one of each pair is listed.
                if (((Mods)GameContext2.fiz.zpl & Mods.Perfect) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554841);
                }
                else if (((Mods)GameContext2.fiz.zpl & Mods.SuddenDeath) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554825);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.HardRock) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554877);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Nightcore) > 0)
                {
                    parts[1] += StringTable.hzm(-1423554864);
                }
                else if (((Mods)GameContext2.fiz.zpl & Mods.DoubleTime) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550146);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.HalfTime) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550195);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Flashlight) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550182);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.SpunOut) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550103);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Cinema) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550087);
                }
                else if (((Mods)GameContext2.fiz.zpl & Mods.Autoplay) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550135);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Target) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550121);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Relax) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550041);
                }
                if (((Mods)GameContext2.fiz.zpl & Mods.Relax2) > 0)
                {
                    parts[1] += StringTable.hzm(-1423550026);
                }
                // For mania the key count from `KeyCountCalculator.aavi` is appended.
                if (GameContext2.fiz.zpm == PlayModes.OsuMania)
                {
                    int keyCount = KeyCountCalculator.aavi(AppState.kxo(), (Mods)GameContext2.fiz.zpl);
                    parts[1] += StringTable.hzm(-1423550075) + keyCount.ToString() + StringTable.hzm(-1423550054);
                }
            }
            parts[2] = InputManager.ugm() ? StringTable.hzm(-1423549979) : StringTable.hzm(-1423550061);
        }
        return parts;
    }

    internal static string FormatNowPlaying(string[] parts)
    {
        if (AppState.kxo() == null)
        {
            return null;
        }
        if (parts == null)
        {
            parts = GetNowPlayingParts();
        }
        string title = parts[0];
        string mods = parts[1];
        string action = parts[2];
        string link;
        // The link uses the beatmap id `nhp` when positive, else the set id `nht`, else plain
        // title and mods.
        if (AppState.kxo().nhp > 0)
        {
            link = string.Format(StringTable.hzm(-1423550010), new object[] { ry.inm, AppState.kxo().nht, AppState.kxo().nhp, title, mods });
        }
        else if (AppState.kxo().nht > 0)
        {
            link = string.Format(StringTable.hzm(-1423550402), new object[] { ry.inm, AppState.kxo().nht, title, mods });
        }
        else
        {
            link = title + mods;
        }
        return StringTable.hzm(-1423550435) + action + StringTable.hzm(-1423690172) + link;
    }

    internal static void UpdateNowPlaying(bool announce, bool quiet)
    {
        if (AppState.kxo() == null)
        {
            return;
        }
        string[] parts = GetNowPlayingParts();
        // Presence is updated on every call; the chat announcement below is optional.
        adi.mlq(true, parts[2], AppState.kxo().qat, AppState.kxo().qaq, DisplayInfo.Mode == osu.OsuModes.Play ? AppState.kxo().nka : string.Empty);
        if (announce)
        {
            // Re-announcing the same title is suppressed for 60000.
            if (lastNowPlaying != parts[0] || DisplayInfo.tdj - lastNowPlayingTime > 60000)
            {
                lastNowPlaying = parts[0];
                SendMessage(FormatNowPlaying(parts), false);
                lastNowPlayingTime = DisplayInfo.tdj;
            }
        }
    }

    internal static void HistoryUp()
    {
        if (InputHistory.Count == 0)
        {
            return;
        }
        // Typed text is kept in history before moving, so it isn't lost.
        if (InputManager.ufn.Text.Length > 0)
        {
            if (historyIndex == 0 && InputManager.ufn.Text != InputHistory[historyIndex])
            {
                InputHistory.Insert(historyIndex, InputManager.ufn.Text);
            }
            else
            {
                InputHistory[historyIndex] = InputManager.ufn.Text;
            }
        }
        else
        {
            // With an empty box the index steps back first, so the entry at the current index is
            // shown again. Right after sending this recalls the newest message at 0.
            historyIndex = Math.Max(-1, historyIndex - 1);
        }
        historyIndex = Math.Max(0, Math.Min(InputHistory.Count - 1, historyIndex + 1));
        if (historyIndex >= InputHistory.Count)
        {
            return;
        }
        if (InputHistory[historyIndex] != InputManager.ufn.Text)
        {
            InputManager.ugu(InputHistory[historyIndex], false);
        }
    }

    internal static void HistoryDown()
    {
        if (InputManager.ufn.Text.Length > 0)
        {
            if (historyIndex == 0 && (InputHistory.Count == 0 || InputManager.ufn.Text != InputHistory[historyIndex]))
            {
                InputHistory.Insert(historyIndex, InputManager.ufn.Text);
            }
            else
            {
                InputHistory[historyIndex] = InputManager.ufn.Text;
            }
        }
        // Going down from the newest entry clears the box.
        if (historyIndex == 0)
        {
            InputManager.ugu(string.Empty, false);
            return;
        }
        historyIndex = Math.Max(0, historyIndex - 1);
        if (historyIndex >= InputHistory.Count)
        {
            return;
        }
        if (InputHistory[historyIndex] != InputManager.ufn.Text)
        {
            InputManager.ugu(InputHistory[historyIndex], false);
        }
    }

    public static void AddUser(int userId)
    {
        lock (EventBus.wrc)
        {
            aqk user = EventBus.wtj(userId, false);
            if (user == null)
            {
                // Unknown ids get a placeholder user; friends have their data requested right
                // away.
                EventBus.wts(user = new aqk(userId, (string)null));
            }
            if (FriendIds.Contains(user.qxg))
            {
                user.qzx(true, false);
            }
        }
    }

    public static void AddUser(bzw stats)
    {
        cpv.ahmb(stats);
        lock (EventBus.wrc)
        {
            // Existing users are updated in place; otherwise a new user is added.
            aqk user = EventBus.wtj(stats.acwo, true);
            if (user != null)
            {
                user.qzf(stats);
                return;
            }
            EventBus.wts(new aqk(stats));
        }
    }

    public static void OnFriendOnline(aqk user)
    {
        if (FriendIds.Contains(user.qxg))
        {
            user.qxj = true;
            friendsOnlineTime = DisplayInfo.tdj;
            // A friend who left and came back before the offline notice went out cancels that
            // notice instead of being announced online.
            if (friendsOffline.Contains(user.qyx()))
            {
                friendsOffline.Remove(user.qyx());
                return;
            }
            if (!friendsOnline.Contains(user.qyx()))
            {
                friendsOnline.Add(user.qyx());
            }
        }
    }

    public static void UpdateUserPresence(adp presence)
    {
        aqk user = EventBus.wtj(presence.mpc, true);
        if (user != null)
        {
            user.qzg(presence);
        }
    }

    public static void OnUserQuit(int userId, amn state)
    {
        aqk user = EventBus.wtj(userId, false);
        if (user != null)
        {
            switch (state)
            {
                // `IrcRemaining` and `OsuRemaining` only set `qxk`; `Gone` removes the user.
                case amn.IrcRemaining:
                    user.qxk = false;
                    break;
                case amn.OsuRemaining:
                    user.qxk = true;
                    break;
                case amn.Gone:
                    // The reverse case: a pending online notice for this friend is withdrawn and
                    // an offline one queued.
                    if (user.qxj)
                    {
                        friendsOfflineTime = DisplayInfo.tdj;
                        if (friendsOnline.Contains(user.qyx()))
                        {
                            friendsOnline.Remove(user.qyx());
                        }
                        if (!friendsOffline.Contains(user.qyx()))
                        {
                            friendsOffline.Add(user.qyx());
                        }
                    }
                    if (user.qye != null)
                    {
                        foreach (Sprite sprite in user.qye)
                        {
                            // Panels fade out over 500 when `qyl` is set; otherwise they vanish at
                            // once.
                            if (user.qyl)
                            {
                                sprite.iua(500, EasingType.None, 0);
                            }
                            else
                            {
                                sprite.isy = 0f;
                            }
                            sprite.isn = false;
                        }
                    }
                    EventBus.wtt(user);
                    break;
            }
            // When the departing user is `aps.qtc`, `aps.qtw(true)` runs under the `aps.qte` lock.
            if (state == amn.Gone || state == amn.IrcRemaining)
            {
                if (aps.qtc == user)
                {
                    lock (aps.qte)
                    {
                        aps.qtw(true);
                    }
                }
            }
        }
    }

    public static void ClearUsers()
    {
        // Panels are cleared from the scroll container before the user list is emptied.
        userListScroll.hui(true, true);
        lock (EventBus.wrc)
        {
            EventBus.wrc.Clear();
        }
        EventBus.wry = 0;
        EventBus.wrb.Clear();
        lastUserListUpdate = 0;
    }

    public static void RemoveSpecialChannels()
    {
        // Works on a copy, so removing from `ChannelList` doesn't disturb the loop.
        ReportEntry[] channels = new ReportEntry[ChannelList.Count];
        ChannelList.CopyTo(channels, 0);
        for (int i = channels.Length - 1; i >= 0; i--)
        {
            ReportEntry channel = channels[i];
            if (channel.afyd == StringTable.hzm(-1423578420) || channel.afyd == StringTable.hzm(-1423574225))
            {
                ChannelTabs.whf(channel);
                ChannelList.Remove(channel);
            }
        }
    }

    public static void AddFriends(List<int> ids)
    {
        lock (EventBus.wrc)
        {
            foreach (int id in ids)
            {
                // `HashSet.Add` returns false for known ids, so friends already on the list aren't
                // announced again.
                if (FriendIds.Add(id))
                {
                    aqk user = EventBus.wtj(id, true);
                    if (user != null)
                    {
                        OnFriendOnline(user);
                    }
                }
            }
        }
    }

    public static void LoadHighlightWords()
    {
        highlightWords.Clear();
        // Space-separated; empty and duplicate words are skipped.
        foreach (string word in ApiConstants.abqx.__nd8fb0b8fd4cbf3de198a46bb().Split(new char[] { ' ' }))
        {
            if (word.Length > 0 && !highlightWords.Contains(word))
            {
                highlightWords.Add(word);
            }
        }
    }

    public static void LoadIgnoreList()
    {
        ignoredInChannels.Clear();
        ignoredHighlights.Clear();
        ignoredPrivate.Clear();
        foreach (string entry in ApiConstants.abqy.__nd8fb0b8fd4cbf3de198a46bb().Split(new char[] { ' ' }))
        {
            if (entry.Length != 0)
            {
                // Each entry is name@scopes; without '@' the same default scopes as the ignore
                // command apply.
                string[] parts = entry.Split(new char[] { '@' });
                if (parts.Length < 2)
                {
                    parts = new string[] { parts[0], StringTable.hzm(-1423555882) };
                }
                parts[0] = parts[0].ToLower();
                if (parts[1].Contains(StringTable.hzm(-1423554765)) && !ignoredInChannels.Contains(parts[0]))
                {
                    ignoredInChannels.Add(parts[0].ToLower());
                }
                if (parts[1].Contains(StringTable.hzm(-1423631754)) && !ignoredHighlights.Contains(parts[0]))
                {
                    ignoredHighlights.Add(parts[0].ToLower());
                }
                if (parts[1].Contains(StringTable.hzm(-1423631707)) && !ignoredPrivate.Contains(parts[0]))
                {
                    ignoredPrivate.Add(parts[0].ToLower());
                }
            }
        }
    }

    public static void LoadSettings()
    {
        LoadHighlightWords();
        HiddenChannelNames.Clear();
        foreach (string name in ApiConstants.abqr.__nd8fb0b8fd4cbf3de198a46bb().Split(new char[] { ' ' }))
        {
            if (name.Length > 0 && !HiddenChannelNames.Contains(name))
            {
                HiddenChannelNames.Add(name);
            }
        }
        LoadIgnoreList();
    }

    protected override void __n3a649ed879dfcad4080fad15(bool disposing)
    {
        searchBox?.Dispose();
        chatScroll.Dispose();
        userListScroll.Dispose();
        base.__n3a649ed879dfcad4080fad15(disposing);
    }

    internal static void UpdateLayout()
    {
        inputBackground.itb = new Vector2(DisplayInfo.tfa.xoz() * 1.6f, 22f);
        // Tab count is the width over 74 scaled units. Example: 1024 at scale 1 gives 13.
        ChannelTabs.whc((int)(DisplayInfo.tfa.xow / (74f * DisplayInfo.tfa.xpb())));
        userListBackground.itb = new Vector2((float)DisplayInfo.tfa.xoz(), 320f) * 1.6f;
        NowPlayingLabel.ysp = new Vector2((float)DisplayInfo.tfa.xoz(), 13.5f);
        chatBackground.itb = new Vector2((float)DisplayInfo.tfa.xoz(), 160f) * 1.6f;
        RefreshChat();
    }

    internal static void SortChannelTabs()
    {
        // Tabs named in `HiddenChannelNames` come first in that order, followed by the rest in
        // their current order.
        List<LabeledButton> tabs = new List<LabeledButton>();
        foreach (string name in HiddenChannelNames)
        {
            LabeledButton tab = ChannelTabs.wgw.Find(t => t.Label.__nf5db48821cb28f3ef3d10a71() == name);
            if (tab != null)
            {
                tabs.Add(tab);
            }
        }
        foreach (LabeledButton tab in ChannelTabs.wgw)
        {
            if (!tabs.Contains(tab))
            {
                tabs.Add(tab);
            }
        }
        ChannelTabs.wgw = tabs;
        ChannelTabs.__ncd8f2c37b29954c4a0d022a9();
    }

    internal static void RemoveMessagesFrom(int userId)
    {
        foreach (ReportEntry channel in ChannelList)
        {
            if (channel.messages == CurrentMessages)
            {
                for (int index = 0; index < CurrentMessages.Count; index++)
                {
                    NotificationMessage message = CurrentMessages[index];
                    if (message.ablv != null && message.ablv.qxg == userId)
                    {
                        // `RemoveMessage` shifts later entries down by one index, so the same
                        // index is checked again.
                        RemoveMessage(index);
                        index--;
                    }
                }
            }
            else
            {
                // Lists not on screen have no layout to maintain, so a plain `RemoveAll` is
                // enough.
                channel.messages.RemoveAll(message => message.ablv != null && message.ablv.qxg == userId);
            }
        }
    }

    private static void DeliverMessage(cfd message, bool isOutgoing, bool allowHighlight)
    {
        string channelName = message.aejp;
        string senderName = isOutgoing ? DisplayInfo.tge.qyx() : message.aejn.ToString();
        string text = message.aejo;
        string displayName = senderName;
        if (text.Length == 0)
        {
            return;
        }
        if ((bool)ApiConstants.abmq)
        {
            text = cnu.agwg(text);
        }
        // Each non-ASCII character (above '~') is blanked with `Replace`, which blanks every copy
        // of it, and `replaced` goes up once per call. When `replaced` exceeds half the length,
        // the message is dropped.
        if ((bool)ApiConstants.abmt)
        {
            int replaced = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > '~')
                {
                    text = text.Replace(text[i], ' ');
                    replaced++;
                }
            }
            if (replaced > text.Length / 2)
            {
                return;
            }
        }
        bool isAction = false;
        if (channelName == StringTable.hzm(-1423574225) && !(bool)ApiConstants.abol && aps.qtc == null)
        {
            return;
        }
        aqk sender = null;
        if (!isOutgoing)
        {
            sender = EventBus.wtj(message.aejq, true);
            // Ignored senders are matched lowercase with spaces as underscores, the same form
            // `Ignore` stores.
            if (!message.aejr() && ignoredInChannels.Contains(senderName.ToLower().Replace(' ', '_')))
            {
                return;
            }
            if (message.aejr() && ignoredPrivate.Contains(senderName.ToLower().Replace(' ', '_')))
            {
                return;
            }
        }
        ReportEntry channel = null;
        if (message.aejr())
        {
            // A private chat is keyed by the other party: the target when outgoing, the sender
            // when incoming. It is created and locked if missing.
            string privateChannelName = isOutgoing ? channelName : senderName;
            channel = ChannelList.Find(c => c.afyd == privateChannelName);
            if (channel == null)
            {
                channel = AddChannel(privateChannelName, true, false);
                channel.SetLocked(true);
            }
        }
        else
        {
            channel = ChannelList.Find(c => c.afyd == channelName);
        }
        // A public message for a channel not in `ChannelList` is dropped.
        if (channel == null)
        {
            return;
        }
        ChannelTabs.whg(channel);
        if (message.aejr() && senderName == StringTable.hzm(-1423552835))
        {
            ShowChannel(channel);
        }
        if (text.StartsWith(StringTable.hzm(-1423574844)) && text.Length >= 8)
        {
            text = text.Substring(StringTable.hzm(-1423574844).Length).Trim(new char[] { '\u0001' });
            displayName = StringTable.hzm(-1423695636) + displayName;
            isAction = true;
        }
        else
        {
            if (text.IndexOf('\u0001') >= 0 || text.IndexOf('/') == 0)
            {
                return;
            }
            displayName += StringTable.hzm(-1423683497);
        }
        lm formatted;
        try
        {
            formatted = TextMarkup.Parse(text, 0, emojiWidth);
            // Link fragments that name a channel not in `ChannelList` are removed.
            formatted.gzb.RemoveAll(fragment => fragment.rer.StartsWith(StringTable.hzm(-1423552849)) && ChannelList.Find(c => c.afyd == fragment.rer.Substring(11)) == null);
        }
        catch
        {
            // If parsing throws, the message is still added, with empty text.
            formatted = new lm(string.Empty);
        }
        text = formatted.gzc;
        List<NotificationMessage> messages = channel.messages;
        displayName = DateTime.Now.ToString(StringTable.hzm(-1423650179)) + StringTable.hzm(-1423690172) + displayName;
        if (message.aejr() && !isOutgoing)
        {
            if (!IsChatVisible() && (bool)ApiConstants.abms)
            {
                DebugConsole.zcw(string.Format(Localization.omc(OsuString.ChatEngine_PrivateMessageReceived), senderName), Color.DarkOrchid, 6000, new ActionWrapper(() =>
                {
                    if (sender != null)
                    {
                        OpenPrivateChat(sender);
                        OpenChat();
                    }
                }));
            }
            if (!DisplayInfo.tcm.yvn() || DisplayInfo.PlayfieldHidden)
            {
                DisplayInfo.tkp();
            }
            lastPrivateMessageSender = message.aejn.ToString();
        }
        allowHighlight &= ApiConstants.absb.aehu() || !isAction || !text.StartsWith(StringTable.hzm(-1423552883)) || !text.Contains(StringTable.hzm(-1423647377));
        Color colour;
        // The user's own messages are white and never highlighted, even when they contain a
        // highlight word.
        if (senderName == DisplayInfo.tge.qyx() || senderName == DisplayInfo.tge.qxi)
        {
            colour = Color.White;
        }
        else if (allowHighlight && channelName != StringTable.hzm(-1423552893) && !message.aejr() && !isOutgoing && !ignoredHighlights.Contains(senderName.ToLower().Replace(' ', '_')) && ContainsHighlight(text))
        {
            colour = Color.YellowGreen;
            if ((bool)ApiConstants.abmr)
            {
                if (!IsChatVisible())
                {
                    DebugConsole.zcw(string.Format(Localization.omc(OsuString.ChatEngine_Mention), message.aejn), Color.DarkOrchid, 6000, new ActionWrapper(() =>
                    {
                        if (channel != null)
                        {
                            ChannelTabs.whd(channel);
                            OpenChat();
                        }
                    }));
                }
                if (!DisplayInfo.tcm.yvn() || DisplayInfo.PlayfieldHidden)
                {
                    DisplayInfo.tkp();
                }
            }
            // A highlight is also copied into the highlights channel, prefixed with the source
            // channel name. That channel is excluded by the condition above, so the copy can't
            // highlight again.
            ReportEntry highlights = AddChannel(StringTable.hzm(-1423552893), true, false);
            highlights.SetLocked(true);
            ChannelTabs.whg(highlights);
            cfd highlight = new cfd(message.aejn, StringTable.hzm(-1423552893), channelName + StringTable.hzm(-1423690172) + text);
            highlight.aejq = message.aejq;
            QueueMessage(highlight, false, true);
        }
        else if (senderName == StringTable.hzm(-1423552835))
        {
            colour = new Color((byte)250, (byte)129, (byte)198);
        }
        else if (isAction)
        {
            colour = Color.White;
        }
        else if (message.aejr())
        {
            colour = new Color((byte)89, (byte)116, (byte)255);
        }
        else if (sender == null)
        {
            colour = new Color((byte)255, (byte)240, (byte)154);
        }
        else if (((int)sender.qxq & 16) > 0)
        {
            colour = new Color((byte)116, (byte)208, (byte)255);
        }
        else if (((int)sender.qxq & 2) > 0)
        {
            colour = Color.OrangeRed;
        }
        else if (((int)sender.qxq & 8) > 0)
        {
            colour = new Color((byte)183, (byte)232, (byte)255);
        }
        else if (((int)sender.qxq & 4) > 0)
        {
            colour = new Color((byte)255, (byte)223, (byte)46);
        }
        else
        {
            colour = new Color((byte)255, (byte)240, (byte)154);
        }
        // Without a known sender, a placeholder user is built from the name. Handlers receive the
        // result of `Clone()`, not the stored entry.
        NotificationMessage entry = new NotificationMessage(sender ?? (isOutgoing ? DisplayInfo.tge : new aqk(senderName)), displayName, text, colour) { ablw = formatted };
        messages.Add(entry);
        MessageReceived?.Invoke(channelName, message.aejq, (NotificationMessage)entry.Clone());
        // Incoming private messages are logged with the raw `aejo` text, not the filtered text
        // shown in chat.
        if ((bool)ApiConstants.abnw && senderName != StringTable.hzm(-1423552835) && message.aejr() && !isOutgoing)
        {
            AppendLog(senderName, message.aejo, false);
        }
    }
}
