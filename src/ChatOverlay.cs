/*
 * Sets up the chat panel, its channel tabs and the extended online-user list, and drives all of
 * them each frame from `Update`. Messages, both incoming and the local echo of outgoing ones, are
 * queued through `QueueMessage`. `ProcessPendingActions` delivers one per frame into a channel's
 * `messages`, and `LayoutMessage` then lays out lines lazily, stacking from the newest upward. The
 * display state moves among hidden, visible and extended only through `SetDisplayMode`, which
 * hands the slide and fade animations to `UpdateDisplayMode`. Nearly all state is static and
 * shared, so the constructor must run first: it creates the sprites and scroll views the static
 * methods use, and `ChatInitialized` blocks mode changes until it has finished.
 */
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

internal sealed partial class ChatOverlay : ScreenBase
{
    /// <summary>
    /// Signature of `MessageReceived`. `DeliverMessage` invokes it with the target channel name,
    /// the sender id and a clone of each stored entry, and ignores the returned bool.
    /// </summary>
    internal delegate bool MessageReceivedHandler(string channel, int senderId, NotificationMessage message);

    /// <summary>
    /// Null until something subscribes. `DeliverMessage` calls it with `?.`, so with no subscriber
    /// the call is skipped.
    /// </summary>
    internal static MessageReceivedHandler MessageReceived;

    /// <summary>
    /// The channel whose messages are on screen. The constructor sets it to the default channel,
    /// `OnChannelChanged` replaces it whenever a tab is selected, and `SendMessage(string, bool)`
    /// reads its `Name` as the target.
    /// </summary>
    internal static ReportEntry CurrentChannel;

    /// <summary>
    /// Set by `OnChannelChanged` to the same list object as `CurrentChannel.messages`, so adding
    /// here adds to that channel. Layout code tests `messages == CurrentMessages` by reference to
    /// decide whether sprites and scroll state must be kept in step.
    /// </summary>
    internal static List<NotificationMessage> CurrentMessages;

    private static Sprite toggleChatButton;

    private static Sprite autoHideButton;

    private static Sprite tickerButton;

    /// <summary>
    /// Tab strip for channels that have a tab. The constructor wires tab selection to
    /// `OnChannelChanged`, the new-tab button to `OnNewChannelClicked` and tab closing to
    /// `OnChannelTabClosed`.
    /// </summary>
    internal static ChannelTabBar ChannelTabs;

    /// <summary>
    /// Last sort chosen in `sortDropdown`. `OnSortChanged` keeps it in step with
    /// `ApiConstants.UserSortMode` and picks `userComparison` from it.
    /// </summary>
    private static UserListSort sortMode;

    /// <summary>
    /// `DisplayInfo.Time` of the latest friend arrival; 0 means none is pending. `AnnounceFriends`
    /// waits until 1000 has passed since this stamp, so arrivals close together are reported in one
    /// notification.
    /// </summary>
    private static int friendsOnlineTime;

    /// <summary>
    /// Same as `friendsOnlineTime`, for friends leaving. It is set by `OnUserQuit` with
    /// `QuitState.Gone`.
    /// </summary>
    private static int friendsOfflineTime;

    /// <summary>
    /// Position in `InputHistory` while browsing with Up and Down; 0 is the newest entry.
    /// `SendMessage` resets it to 0 when it stores a line.
    /// </summary>
    private static int historyIndex;

    /// <summary>
    /// Channel and newest message seen by the previous `SchedulePostChannelLog`. Together they stop
    /// a second post when neither has changed.
    /// </summary>
    private static ReportEntry lastLoggedChannel;

    private static NotificationMessage lastLoggedMessage;

    /// <summary>
    /// Pending delayed post from `SchedulePostChannelLog`. It is cancelled and replaced on each new
    /// schedule, so quick channel switches end in a single post.
    /// </summary>
    private static ScheduledTask postLogTask;

    /// <summary>
    /// `DisplayInfo.Time` of the last show or hide transition. `Update` holds off user-list and tab
    /// layout for 400 after it, while the slide runs.
    /// </summary>
    private static int lastToggleTime;

    /// <summary>
    /// `Right` when `ApiConstants.ChatRightToLeft` is set, otherwise `Left`. It is set by
    /// `ApplyUserListMode`, which also passes it to `InputLabel.SetTypeface`.
    /// </summary>
    internal static AnchorMode UserListMode;

    /// <summary>
    /// Scroll view holding the laid-out lines of `CurrentMessages`. Its `ContentDimensions.Y` is
    /// the running bottom that `LayoutMessage` appends at, and its `MinScroll` is kept by
    /// `UpdateScrollLimit`.
    /// </summary>
    private static ScrollContainer chatScroll;

    /// <summary>
    /// Lines per PageUp or PageDown step: 6 in compact layout, 11 otherwise, each counted as 12
    /// units.
    /// </summary>
    private static int pageScrollLines;

    /// <summary>
    /// Display name from the last incoming private message, set in `DeliverMessage`. The reply
    /// commands send to it, and the query commands use it when given no argument. It is null until
    /// a private message arrives.
    /// </summary>
    private static string lastPrivateMessageSender;

    /// <summary>
    /// Last message shown in the ticker. `UpdateTicker` rewrites `NowPlayingLabel` only when the
    /// newest message differs from it by reference.
    /// </summary>
    private static NotificationMessage lastTickerMessage;

    /// <summary>
    /// Title part of the last announced now-playing text. With `lastNowPlayingTime` it limits
    /// repeats of the same title to one per 60000.
    /// </summary>
    private static string lastNowPlaying;

    /// <summary>
    /// Single-line text sprite for the chat input, the silence notice or the scrolled tail of long
    /// input. `UpdateInput` rewrites it only when the input text changes.
    /// </summary>
    internal static TextSprite InputLabel;

    /// <summary>
    /// Container for all chat sprites, taken from `DisplayInfo.ChatSprites`. `UpdateDisplayMode`
    /// fades every sprite in it that carries the extended-list tag.
    /// </summary>
    internal static SpriteContainer ChatContainer;

    internal static TextSprite NowPlayingLabel;

    /// <summary>
    /// Scroll view for the user panels in extended mode. `UpdateUserList` refills its content every
    /// frame with only the panels near the scroll position.
    /// </summary>
    private static ScrollContainer userListScroll;

    private static Sprite onlineUsersButton;

    /// <summary>
    /// Dark backdrop of the chat area. Its position anchors `ChatTop` and therefore `ChatArea`, so
    /// the message view follows it as it slides.
    /// </summary>
    private static Sprite chatBackground;

    /// <summary>
    /// Caret two units wide. `UpdateInput` gives it a looping blink and moves it only when
    /// `cursorIndex` changes.
    /// </summary>
    internal static Sprite InputCursor;

    /// <summary>
    /// Holds the second of the two text sprites the constructor assigns here, the one showing the
    /// connected-user count. `DrawChat` copies its `Alpha`, which follows the extended-list fade,
    /// to the user list, world map and filter row.
    /// </summary>
    private readonly TextSprite userCountText;

    /// <summary>
    /// Translucent bar drawn behind selected input text. It is in `chatSprites`, but
    /// `UpdateDisplayMode` skips it when showing the chat, so it stays hidden until `UpdateInput`
    /// finds a selection.
    /// </summary>
    private static Sprite selectionHighlight;

    private readonly TabBar sortDropdown;

    /// <summary>
    /// Ticker position in `Edit` mode, 20 units higher than `tickerPosition`.
    /// </summary>
    private readonly Vector2 editorTickerPosition;

    private readonly Vector2 tickerPosition;

    private static Sprite inputBackground;

    /// <summary>
    /// True only while auto-hide has closed the chat during undisturbed play. `UpdateVisibility`
    /// reopens the chat only in that case and then clears the flag.
    /// </summary>
    private bool autoHidden;

    /// <summary>
    /// Input text as last rendered, or the silence notice while silenced. Comparing against it lets
    /// `UpdateInput` re-parse and re-measure only on change.
    /// </summary>
    private string lastInputText;

    /// <summary>
    /// Measured width of the visible part of the input label. `UpdateButtonOverlap` uses it to fade
    /// out toolbar buttons the text would run into.
    /// </summary>
    private float inputTextWidth;

    /// <summary>
    /// Count of leading label characters cut off so long input fits. It grows in steps of 4 and is
    /// reset on every text change.
    /// </summary>
    private int inputScrollOffset;

    /// <summary>
    /// True only in the frame in which the input text changed. `UpdateButtonOverlap` fades buttons
    /// back in only then.
    /// </summary>
    private bool inputChanged;

    /// <summary>
    /// Comparison used to sort `EventBus.Users`. `OnSortChanged` assigns it for the chosen
    /// `UserListSort`.
    /// </summary>
    private Comparison<OnlineUser> userComparison;

    /// <summary>
    /// Caret position in label characters for this frame. It is -1 while text is selected, so the
    /// next frame without a selection differs from `lastCursorIndex` and the caret is placed again.
    /// </summary>
    private int cursorIndex;

    private int lastCursorIndex;

    private static int lastNowPlayingTime;

    private readonly Checkbox lockPanelsCheckbox;

    /// <summary>
    /// Mirror of `lockPanelsCheckbox`. While it is true, `UpdateUserList` keeps the current user
    /// order and does not re-sort.
    /// </summary>
    private static bool panelsLocked;

    private static WorldMapPanel worldMap;

    private static SpriteContainer filterContainer;

    /// <summary>
    /// Shows text still being composed in the input. `UpdateInput` keeps its X on the caret.
    /// </summary>
    private static InputComposition inputComposition;

    private DropdownControl userFilterDropdown;

    /// <summary>
    /// Set once `AddChannel` has selected the channel stored in `ApiConstants.ChatLastChannel`.
    /// After that the restore is not tried again, and `OnChannelChanged` may save new selections.
    /// </summary>
    internal static bool InitialChannelSelected;

    /// <summary>
    /// `DisplayInfo.Time` of the last extended-mode frame; 0 when no presence subscription is
    /// waiting to be released. Outside extended mode the filter is reset to `None` 40000 after this
    /// stamp.
    /// </summary>
    private int lastStatsRequestTime;

    /// <summary>
    /// Last presence filter sent with `ReceiveUpdates`. `SetPresenceFilter` sends only when the
    /// requested value differs.
    /// </summary>
    private PresenceFilter presenceFilter;

    /// <summary>
    /// Whether the toggle and online-users buttons are currently shown. `UpdateVisibility` acts
    /// only when the wanted state differs from it.
    /// </summary>
    private bool buttonsShown;

    /// <summary>
    /// Bound key names used by `IsKeyMash`. They are filled on first use for the play mode current
    /// at that moment and kept afterwards; slots for other modes stay null and never match.
    /// </summary>
    internal static string[] KeyBindingLabels;

    /// <summary>
    /// Search field of the extended list. Any change calls `InvalidateUserList`, and its
    /// lower-cased text filters users by display name.
    /// </summary>
    private SelectableItem searchBox;

    private static Sprite userListBackground;

    /// <summary>
    /// `DisplayInfo.Time` of the last user-list rebuild. A value of 0 forces a rebuild on the next
    /// extended-mode frame.
    /// </summary>
    private static int lastUserListUpdate;

    private static Sprite catchFilterButton;

    private static Sprite taikoFilterButton;

    private static Sprite osuFilterButton;

    private static Sprite maniaFilterButton;

    /// <summary>
    /// Window in `DisplayInfo.Time` units after a keystroke during which `HandleKey` consumes all
    /// keys.
    /// </summary>
    internal static readonly int TypingIdleThreshold = 80;

    /// <summary>
    /// Every channel known to the client, including ones without a tab. Lookups match by `Name`,
    /// and `AddChannel` keeps names unique by reusing an existing entry.
    /// </summary>
    internal static List<ReportEntry> ChannelList = new List<ReportEntry>();

    /// <summary>
    /// Display names of friends who came online since the last announcement. `AnnounceFriends`
    /// joins them into one notification and then clears the list.
    /// </summary>
    private static List<string> friendsOnline = new List<string>();

    private static List<string> friendsOffline = new List<string>();

    /// <summary>
    /// Ids of the user's friends. `AddUser` requests stats for friends it adds, and
    /// `OnFriendOnline` acts only on ids in this set.
    /// </summary>
    internal static HashSet<int> FriendIds = new HashSet<int>();

    /// <summary>
    /// Mode before the last switch. `ShowChat` returns to it, so a chat closed from extended mode
    /// reopens extended.
    /// </summary>
    private static ChatDisplayMode previousDisplayMode = ChatDisplayMode.Hidden;

    /// <summary>
    /// Current mode. Only `SetDisplayMode` changes it, and it keeps `previousDisplayMode` one step
    /// behind.
    /// </summary>
    private static ChatDisplayMode displayMode = ChatDisplayMode.Hidden;

    internal static List<string> PendingPlayCommands = new List<string>();

    /// <summary>
    /// Sent lines, newest at index 0. `SendMessage` inserts there, and `HistoryUp` and
    /// `HistoryDown` also store the line being edited into it.
    /// </summary>
    internal static List<string> InputHistory = new List<string>();

    /// <summary>
    /// Users that passed the last filter, in sort order. A user's index here is its panel slot: the
    /// row is index / per-row and the column is index % per-row.
    /// </summary>
    private static List<OnlineUser> filteredUsers = new List<OnlineUser>();

    /// <summary>
    /// Users whose panels are in the current scroll window. The list is rebuilt each extended frame
    /// and passed to `RequestStats`.
    /// </summary>
    private static List<OnlineUser> visibleUsers = new List<OnlineUser>();

    /// <summary>
    /// Extra words that highlight a message, loaded from `ApiConstants.HighlightWords` split on
    /// spaces, without duplicates.
    /// </summary>
    private static readonly List<string> highlightWords = new List<string>();

    /// <summary>
    /// Sprites that slide 80 units down and fade out when the chat hides, and slide back up when it
    /// shows. Channel tab sprites and input emoji sprites are added as they are created.
    /// </summary>
    private static List<Sprite> chatSprites = new List<Sprite>();

    /// <summary>
    /// Names ignored in public channels. All three ignore lists hold lower-case names with spaces
    /// turned into underscores, which is the form `Ignore`, `IsIgnored` and `DeliverMessage`
    /// compare against.
    /// </summary>
    private static readonly List<string> ignoredInChannels = new List<string>();

    /// <summary>
    /// Names whose messages never trigger a highlight.
    /// </summary>
    private static readonly List<string> ignoredHighlights = new List<string>();

    /// <summary>
    /// Names whose private messages are dropped.
    /// </summary>
    private static readonly List<string> ignoredPrivate = new List<string>();

    private static List<Sprite> emojiButtons = new List<Sprite>();

    /// <summary>
    /// Emoji sprites drawn over the input label. `UpdateInput` disposes and rebuilds them whenever
    /// the text changes.
    /// </summary>
    private static List<Sprite> inputEmojiSprites = new List<Sprite>();

    /// <summary>
    /// Width passed to `TextMarkup.Parse` for emoji. The constructor derives it from the measured
    /// font.
    /// </summary>
    private static int emojiWidth = 2;

    /// <summary>
    /// Set at the end of the constructor. `SetDisplayMode` ignores every request before then,
    /// because the sprites it animates do not exist yet.
    /// </summary>
    internal static bool ChatInitialized = false;

    /// <summary>
    /// Indexed by `(int)PlayModes`; the filter buttons hold the same index in `TagNumeric`.
    /// </summary>
    private static bool[] playModeFilters = new bool[] { true, true, true, true };

    /// <summary>
    /// Deliveries queued by `QueueMessage`, run one per frame by `ProcessPendingActions`. Enqueue
    /// and dequeue both lock on the queue object.
    /// </summary>
    private static Queue<ActionWrapper> pendingActions = new Queue<ActionWrapper>();

    /// <summary>
    /// Channel names loaded from `ApiConstants.ChatChannels` by `LoadSettings`. `AddChannel` opens
    /// a tab for a listed name even when not joining, and `SortChannelTabs` puts those tabs first
    /// in this order.
    /// </summary>
    internal static readonly List<string> HiddenChannelNames = new List<string>();

    /// <summary>
    /// Minimum gap between user-list rebuilds in `DisplayInfo.Time` units: 5000, multiplied by four
    /// when idle. `InvalidateUserList` sets 0 so the next frame rebuilds, and each rebuild sets it
    /// back to 5000.
    /// </summary>
    private static int userListUpdateInterval = 5000;

    /// <summary>
    /// Largest latitude and longitude difference accepted by the `Near` filter. It starts at 0.01,
    /// and `UpdateUserList` widens it by 0.01 per pass, up to 5, while too few users match.
    /// </summary>
    private static float nearDistance = 0.01f;

    /// <summary>
    /// Builds every sprite, tab bar, dropdown and scroll view, each transparent or parked below its
    /// rest position so the chat starts hidden. Order matters: `ChannelTabs` must exist before
    /// `AddChannel`, `InputLabel` before `ApplyUserListMode`, and `chatBackground` before
    /// `chatScroll`, whose area is derived from it.
    /// </summary>
    internal ChatOverlay(ScreenContext context) : base(context)
    {
        editorTickerPosition = new Vector2(0f, 447f);
        tickerPosition = new Vector2(0f, 467f);
        worldMap = new WorldMapPanel(context);
        ChatContainer = DisplayInfo.ChatSprites;
        ChatContainer.Add(InputManager.Tooltip.Label);
        // User panels go in an area 259 high, starting 60 from the top. `DrawChat` shrinks it by
        // the height of any extra tab rows.
        userListScroll = new ScrollContainer(new Rectangle(10, 60, DisplayInfo.Area.GetWidth() - 15, 259), new Vector2(630f, 600f), true, 0f, osu.Input.InputTargetPriority.Chat);
        userListScroll.AddScrolledHandler(new ActionWrapper(OnUserListScrolled));
        userListScroll.Content.mec = false;
        userListScroll.Content.Masking = true;
        userListScroll.ReleaseFocus();
        filterContainer = new SpriteContainer(true) { Masking = true };
        // Each tab's value is the `UserListSort` number, so `OnSortChanged` can cast its sender
        // straight back to the enum.
        sortDropdown = new TabBar(DisplayInfo.ChatSprites, 7, new Vector2(50f, 60f), 0.98f, false, Color.Crimson, 0, false);
        sortDropdown.Add(Localization.GetString(OsuString.ChatEngine_SortName), (int)UserListSort.Name, false);
        sortDropdown.Add(Localization.GetString(OsuString.ChatEngine_SortRank), (int)UserListSort.Rank, false);
        sortDropdown.Add(Localization.GetString(OsuString.ChatEngine_SortLocation), (int)UserListSort.Country, false);
        sortDropdown.Add(Localization.GetString(OsuString.ChatEngine_SortTimeZone), (int)UserListSort.Timezone, false);
        sortDropdown.Add(Localization.GetString(OsuString.ChatEngine_SortWorldMap), (int)UserListSort.WorldMap, false);
        sortDropdown.AddSelectionChangedHandler(new EventHandler(OnSortChanged));
        TextSprite label = new TextSprite(Localization.GetString(OsuString.ChatEngine_Filter), 12f, new Vector2(220f, 5f), 0.97f, true, Color.White);
        label.Origin = osu.Graphics.Sprites.Origins.TopRight;
        // This `Tag` value marks sprites of the extended list. `UpdateDisplayMode` finds them by
        // tag to fade them in and out, and they start at `Alpha` 0.
        label.Tag = StringTable.Get(-1423552936);
        label.Alpha = 0f;
        ChatContainer.Add(label);
        userFilterDropdown = new DropdownControl(filterContainer, string.Empty, new Vector2(220f, 5f), 98f, 0.995f);
        userFilterDropdown.AddItem(Localization.GetString(OsuString.User_Filter_All), UserListFilter.All, 0, Color.Black, true);
        userFilterDropdown.AddItem(Localization.GetString(OsuString.User_Filter_Friends), UserListFilter.Friends, 1, Color.Black, true);
        userFilterDropdown.AddItem(Localization.GetString(OsuString.User_Filter_Near), UserListFilter.Near, 3, Color.Black, true);
        userFilterDropdown.AddItem(Localization.GetString(OsuString.User_Filter_Country), UserListFilter.Country, 2, Color.Black, true);
        // The stored filter is selected before the change handler is attached, so restoring it
        // does not run `OnUserFilterChanged` and rewrite the setting.
        userFilterDropdown.TrySelect(ApiConstants.UserFilter.Value, true);
        userFilterDropdown.AddSelectionChanged(new EventHandler(OnUserFilterChanged));
        lockPanelsCheckbox = new Checkbox(Localization.GetString(OsuString.ChatEngine_LockPanels), 0.8f, new Vector2(330f, 5f), 0.98f, false, 0f);
        lockPanelsCheckbox.AddCheckedChanged(OnLockPanelsChanged);
        ChatContainer.Add<Sprite>(lockPanelsCheckbox.Sprites);
        Transformation hoverEffect;
        foreach (Sprite sprite in lockPanelsCheckbox.Sprites)
        {
            sprite.Alpha = 0f;
            sprite.HoverText = Localization.GetString(OsuString.ChatEngine_LockPanels_Tooltip);
            sprite.Tag = StringTable.Get(-1423552936);
        }
        label = new TextSprite(Localization.GetString(OsuString.SongSelection_Search), 12f, new Vector2(220f, 25f), 0.97f, true, Color.White);
        label.Origin = osu.Graphics.Sprites.Origins.TopRight;
        label.Tag = StringTable.Get(-1423552936);
        label.Alpha = 0f;
        ChatContainer.Add(label);
        // Limited to 14 characters. Every edit marks the user list for a rebuild.
        searchBox = new SelectableItem(string.Empty, 12f, new Vector2(220f, 25f), 100f, 0.98f, false);
        searchBox.MaxLength = 14;
        searchBox.AddChangedHandler(new SelectableItem.SelectionChangedHandler((item, selected) => InvalidateUserList()));
        searchBox.Sprites.ForEach(sprite =>
        {
            sprite.Tag = StringTable.Get(-1423552936);
            sprite.Alpha = 0f;
        });
        ChatContainer.Add<Sprite>(searchBox.Sprites);
        // The four play-mode filter buttons sit 30 apart in one row. Each one toggles its slot in
        // `playModeFilters` through `OnPlayModeFilterClicked`.
        osuFilterButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423598755), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(340f, 32f)) { AlwaysDraw = true };
        osuFilterButton.Alpha = 0f;
        osuFilterButton.HandleInput = true;
        osuFilterButton.AddHoverHandler(new EventHandler(OnButtonHover));
        osuFilterButton.AddClickHandler(new EventHandler(OnPlayModeFilterClicked));
        osuFilterButton.Tag = StringTable.Get(-1423552936);
        // `TagNumeric` holds the play-mode index read by `OnPlayModeFilterClicked`: 0 to 3 for these four
        // buttons.
        osuFilterButton.TagNumeric = 0;
        taikoFilterButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423598741), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(370f, 32f)) { AlwaysDraw = true };
        taikoFilterButton.Alpha = 0f;
        taikoFilterButton.HandleInput = true;
        taikoFilterButton.AddHoverHandler(new EventHandler(OnButtonHover));
        taikoFilterButton.AddClickHandler(new EventHandler(OnPlayModeFilterClicked));
        taikoFilterButton.Tag = StringTable.Get(-1423552936);
        taikoFilterButton.TagNumeric = 1;
        catchFilterButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423598845), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(400f, 32f)) { AlwaysDraw = true };
        catchFilterButton.Alpha = 0f;
        catchFilterButton.AddHoverHandler(new EventHandler(OnButtonHover));
        catchFilterButton.HandleInput = true;
        catchFilterButton.AddClickHandler(new EventHandler(OnPlayModeFilterClicked));
        catchFilterButton.Tag = StringTable.Get(-1423552936);
        catchFilterButton.TagNumeric = 2;
        maniaFilterButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423598734), TextureKind.Osu, null), Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(430f, 32f)) { AlwaysDraw = true };
        maniaFilterButton.Alpha = 0f;
        maniaFilterButton.AddHoverHandler(new EventHandler(OnButtonHover));
        maniaFilterButton.HandleInput = true;
        maniaFilterButton.AddClickHandler(new EventHandler(OnPlayModeFilterClicked));
        maniaFilterButton.Tag = StringTable.Get(-1423552936);
        maniaFilterButton.TagNumeric = 3;
        ChatContainer.Add(osuFilterButton);
        ChatContainer.Add(taikoFilterButton);
        ChatContainer.Add(catchFilterButton);
        ChatContainer.Add(maniaFilterButton);
        // `Select` returns null when the stored sort has no tab, and `Rank` is chosen instead.
        if (sortDropdown.Select((int)ApiConstants.UserSortMode.Value) == null)
        {
            sortDropdown.Select((int)UserListSort.Rank);
        }
        foreach (Sprite sprite in sortDropdown.Sprites)
        {
            sprite.Alpha = 0f;
            sprite.Tag = StringTable.Get(-1423552936);
        }
        // The word list is loaded only if the filter setting is on at construction.
        // `DeliverMessage` applies it per message while the setting is on.
        if (ApiConstants.ChatFilter)
        {
            WordFilter.Load();
        }
        // Tabs sit 12 below the top of the chat: y = 482 - 160 + 12 = 334 normally, and 394 in
        // compact layout, where `ChatHeight` is 100.
        ChannelTabs = new ChannelTabBar(ChatContainer, 8, new Vector2(46f, 482 - ChatHeight() + 12), 0.97f, false, new Color(51, 71, 157));
        ChannelTabs.AddSelectionChangedHandler(new EventHandler(OnChannelChanged));
        ChannelTabs.AddNewTabHandler(new EventHandler(OnNewChannelClicked));
        ChannelTabs.AddCloseHandler(new EventHandler(OnChannelTabClosed));
        // The default channel is added joined and selected, so `CurrentChannel` is set before
        // anything reads it. `AddChannel` itself needs `ChannelTabs`, which is created just above.
        CurrentChannel = AddChannel(StringTable.Get(-1423552955), true, false);
        ChannelTabs.Select(CurrentChannel);
        pageScrollLines = DisplayInfo.CompactLayout ? 6 : 11;
        int inputOffset = 0;
        InputLabel = new TextSprite(string.Empty, 12f, new Vector2(3 + inputOffset, 465f), 0.97f, true, Color.White);
        chatSprites.Add(InputLabel);
        ChatContainer.Add(InputLabel);
        InputLabel.Alpha = 0f;
        // Two sample strings are measured to find how much one extra character widens the label.
        // `emojiWidth` is 10 divided by that difference (at least 1), rounded up: a difference of
        // 4 gives 3, and a difference of 0.5 is treated as 1 and gives 10.
        InputLabel.SetText(StringTable.Get(-1423552795));
        float narrowWidth = InputLabel.MeasureText().X;
        InputLabel.SetText(StringTable.Get(-1423552774));
        float wideWidth = InputLabel.MeasureText().X;
        emojiWidth = (int)Math.Ceiling(10d / Math.Max(1f, wideWidth - narrowWidth));
        InputLabel.SetText(string.Empty);
        // Input strip placed 480 - `ChatHeight()` from the top, 22 high. `UpdateLayout` sets its
        // width again.
        inputBackground = new Sprite(DisplayInfo.WhitePixel, new Vector2(0f, 480 - ChatHeight()), 0.961f, true, new Color(200, 200, 200, 50));
        chatSprites.Add(inputBackground);
        inputBackground.VectorScale = new Vector2(DisplayInfo.Area.WidthPixels, 22f);
        ChatContainer.Add(inputBackground);
        inputBackground.Alpha = 0f;
        // Needs `InputLabel`, which is set above. The `RefreshChat` it calls returns at once here,
        // because `chatScroll` is still null.
        ApplyUserListMode();
        InputCursor = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(11 + inputOffset, 466f), 0.974f, true, Color.White, null);
        chatSprites.Add(InputCursor);
        InputCursor.VectorScale = new Vector2(2f, 18f);
        InputCursor.Alpha = 0f;
        ChatContainer.Add(InputCursor);
        selectionHighlight = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, 320f), 0.974f, true, new Color(255, 255, 255, 100), null);
        chatSprites.Add(selectionHighlight);
        selectionHighlight.VectorScale = new Vector2(0f, 32f);
        ChatContainer.Add(selectionHighlight);
        // Its y is the origin for `ChatTop`, so it has to exist before `chatScroll` reads
        // `ChatArea`.
        chatBackground = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, 480 - ChatHeight()), 0.96f, true, new Color(0, 0, 0, 210), null);
        chatSprites.Add(chatBackground);
        chatBackground.Alpha = 0f;
        chatBackground.HandleInput = true;
        // Width and height are scaled by 1.6, the same factor used for the other backgrounds here
        // and in `UpdateLayout`.
        chatBackground.VectorScale = new Vector2(DisplayInfo.Area.GetWidth(), ChatHeight()) * 1.6f;
        ChatContainer.Add(chatBackground);
        // Message view sized from `ChatArea`. `Update` resets this area every frame, so the view
        // follows the background while it slides.
        chatScroll = new ScrollContainer(ChatArea(), Vector2.Zero, true, 0f, osu.Input.InputTargetPriority.Chat);
        // Input priority is 10 while the mouse is over the message view and 0 otherwise.
        chatScroll.AddHoverChangedHandler(new ActionWrapper(() => DisplayInfo.Host.InputPriorities.Set(chatScroll, chatScroll.MouseInside ? 10 : 0)));
        chatScroll.Content.Masking = true;
        chatScroll.ScrollEasing = 0.36f;
        chatScroll.ScrollAxes.Y = 1f;
        chatScroll.ReleaseFocus();
        userListBackground = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, new Vector2(0f, 0f), 0.95f, true, new Color(0, 0, 0, 210), StringTable.Get(-1423552936));
        userListBackground.Alpha = 0f;
        ChatContainer.Add(userListBackground);
        userListBackground.TagNumeric = 12;
        userListBackground.HandleInput = true;
        userListBackground.VectorScale = new Vector2(DisplayInfo.Area.GetWidth(), 320f) * 1.6f;
        // One hover transformation, white to pink over 100, is shared by the toggle and
        // online-users buttons.
        hoverEffect = new Transformation(Color.White, Color.Pink, 0, 100);
        toggleChatButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423552783), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(30f, 474f), 0.98f, true, Color.White, null);
        toggleChatButton.Alpha = 0f;
        toggleChatButton.HoverEffect = hoverEffect;
        toggleChatButton.TagNumeric = 14;
        toggleChatButton.HoverText = Localization.GetString(OsuString.ChatEngine_ToggleChat_Tooltip);
        toggleChatButton.HandleInput = true;
        toggleChatButton.AddHoverHandler(new EventHandler(OnButtonHover));
        toggleChatButton.AddClickHandler(new EventHandler(OnChatButtonClicked));
        ChatContainer.Add(toggleChatButton);
        // The button starts white only when already extended. `UpdateOnlineUsersButton` recolours
        // it on every mode change.
        onlineUsersButton = new Sprite(TextureLoader.Load(StringTable.Get(-1423552804), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(90f, 474f), 0.98f, true, GetDisplayMode() == ChatDisplayMode.Extended ? Color.White : Color.Gray, null);
        onlineUsersButton.Alpha = 0f;
        onlineUsersButton.HoverEffect = hoverEffect;
        onlineUsersButton.TagNumeric = 12;
        onlineUsersButton.HoverText = Localization.GetString(OsuString.ChatEngine_ToggleOnlineUsers_Tooltip);
        onlineUsersButton.HandleInput = true;
        onlineUsersButton.AddHoverHandler(new EventHandler(OnButtonHover));
        // The click sound plays at once, and the mode toggle runs through the scheduler rather
        // than inside the click handler.
        onlineUsersButton.AddClickHandler(new EventHandler((sender, e) =>
        {
            GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);
            DisplayInfo.Scheduler.Dispatch(new ActionWrapper(ToggleExtendedChat), false);
        }));
        ChatContainer.Add(onlineUsersButton);
        // The ticker and auto-hide buttons take their colour, hover effect and texture from their
        // settings at build time. `UpdateToggleButtons` redoes this after a setting changes.
        hoverEffect = new Transformation(ApiConstants.Ticker ? Color.White : Color.Gray, ApiConstants.Ticker ? Color.White : Color.Pink, 0, 100);
        tickerButton = new Sprite(TextureLoader.Load(ApiConstants.Ticker ? StringTable.Get(-1423556302) : StringTable.Get(-1423556311), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(210f, 474f), 0.98f, true, ApiConstants.Ticker ? Color.White : Color.Gray, null);
        chatSprites.Add(tickerButton);
        tickerButton.Alpha = 0f;
        tickerButton.HoverEffect = hoverEffect;
        tickerButton.HoverText = Localization.GetString(OsuString.ChatEngine_Ticker_Tooltip);
        tickerButton.TagNumeric = 12;
        tickerButton.HandleInput = true;
        tickerButton.AddHoverHandler(new EventHandler(OnButtonHover));
        tickerButton.AddClickHandler(new EventHandler(OnTickerClicked));
        ChatContainer.Add(tickerButton);
        hoverEffect = new Transformation(ApiConstants.AutoChatHide ? Color.White : Color.Gray, ApiConstants.AutoChatHide ? Color.White : Color.Pink, 0, 100);
        autoHideButton = new Sprite(TextureLoader.Load(ApiConstants.AutoChatHide ? StringTable.Get(-1423556249) : StringTable.Get(-1423556324), TextureKind.Osu, null), Anchor.ScreenScaled, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, new Vector2(150f, 474f), 0.98f, true, ApiConstants.AutoChatHide ? Color.White : Color.Gray, null);
        chatSprites.Add(autoHideButton);
        autoHideButton.Alpha = 0f;
        autoHideButton.HoverEffect = hoverEffect;
        autoHideButton.TagNumeric = 12;
        autoHideButton.HoverText = Localization.GetString(OsuString.ChatEngine_AutoHide_Tooltip);
        autoHideButton.HandleInput = true;
        autoHideButton.AddHoverHandler(new EventHandler(OnButtonHover));
        autoHideButton.AddClickHandler(new EventHandler(OnAutoHideClicked));
        ChatContainer.Add(autoHideButton);
        // Every sprite collected so far starts 80 below its rest position, which matches the
        // hidden state, so the first show slides them up. Tab sprites added later by `AddChannel`
        // are instead placed at rest height and only made transparent.
        foreach (Sprite sprite in chatSprites)
        {
            sprite.Position = sprite.InitialPosition + new Vector2(0f, 80f);
        }
        // Two text sprites are assigned here in turn, both tagged for the extended list. The field
        // keeps the second, which shows the connected-user count or the connecting text.
        userCountText = new TextSprite(StringTable.Get(-1423556273), 30f, new Vector2(0f, 0f), 0.955f, true, new Color(255, 255, 255, 255));
        userCountText.Tag = StringTable.Get(-1423552936);
        userCountText.Alpha = 0f;
        userCountText.TagNumeric = 12;
        ChatContainer.Add(userCountText);
        userCountText = new TextSprite(Localization.GetString(OsuString.BanchoClient_Connecting), 16f, new Vector2(4f, 26f), 0.955f, true, new Color(255, 255, 255, 255));
        userCountText.Tag = StringTable.Get(-1423552936);
        userCountText.Alpha = 0f;
        userCountText.TagNumeric = 12;
        ChatContainer.Add(userCountText);
        // Ticker label spanning the full width, right-aligned on a black background.
        // `UpdateTicker` swaps its position between `tickerPosition` and `editorTickerPosition`.
        NowPlayingLabel = new TextSprite(string.Empty, 12f, tickerPosition, 0.975f, true, Color.White);
        NowPlayingLabel.TextBounds = new Vector2(DisplayInfo.Area.GetWidth(), 13.5f);
        NowPlayingLabel.Tag = StringTable.Get(-1423556260);
        NowPlayingLabel.TextAlignment = ListAlignment.Right;
        NowPlayingLabel.SetBackgroundColour(Color.Black);
        NowPlayingLabel.Alpha = 0f;
        ChatContainer.Add(NowPlayingLabel);
        // The composition display starts hidden. `UpdateInput` keeps its X on the caret.
        inputComposition = new InputComposition(ChatContainer, new Vector2(2f, 466f), InputManager.ChatInput);
        inputComposition.Visible = false;
        // Layout is applied once now and again on every window resize.
        UpdateLayout();
        DisplayInfo.AddResizeHandler(new ActionWrapper(UpdateLayout));
        // From here on `SetDisplayMode` accepts requests.
        ChatInitialized = true;
    }

    /// <summary>
    /// The chat can open only while connected, and only when no dialog is open or the top dialog is
    /// closing.
    /// </summary>
    private static bool IsChatAvailable()
    {
        return EventBus.IsConnected && (DisplayInfo.TopDialog == null || DisplayInfo.TopDialog.IsClosing);
    }

    /// <summary>
    /// Hiding is refused only in `Lobby` and `MatchSetup`, and only when `DisplayInfo.TopDialog` is null
    /// and `Options.Open` is false. `Update` then forces the chat open.
    /// </summary>
    private static bool CanHideChat()
    {
        return DisplayInfo.TopDialog != null || DisplayInfo.Options.Open || DisplayInfo.Mode != osu.OsuModes.Lobby && !(DisplayInfo.Mode == osu.OsuModes.MatchSetup);
    }

    internal static bool IsChatVisible()
    {
        return GetDisplayMode() != ChatDisplayMode.Hidden;
    }

    internal static ChatDisplayMode GetDisplayMode()
    {
        return displayMode;
    }

    /// <summary>
    /// Requests are ignored before construction or when already in that mode. A refused switch to
    /// hidden from extended falls back to visible; any other refused switch is dropped. Example:
    /// asking to hide the extended chat in `Lobby` is refused by `CanHideChat`, so the chat drops
    /// to visible instead.
    /// </summary>
    internal static void SetDisplayMode(ChatDisplayMode mode)
    {
        if (!ChatInitialized || mode == displayMode)
        {
            return;
        }
        if (!CanSwitchTo(mode))
        {
            if (mode == ChatDisplayMode.Hidden && displayMode == ChatDisplayMode.Extended)
            {
                mode = ChatDisplayMode.Visible;
            }
            else
            {
                return;
            }
        }
        previousDisplayMode = displayMode;
        displayMode = mode;
        // Only opening from hidden schedules a channel-log post; switching between visible and
        // extended does not.
        if (previousDisplayMode == ChatDisplayMode.Hidden)
        {
            SchedulePostChannelLog();
        }
        UpdateDisplayMode();
    }

    /// <summary>
    /// Schedules `PostChannelLog` 1500 after the chat opens or a channel is selected, skipping
    /// repeats for the same channel and newest message. The delayed action reads `CurrentChannel`
    /// when it runs, not when it is scheduled, so it posts for whatever channel is current at that
    /// moment.
    /// </summary>
    private static void SchedulePostChannelLog()
    {
        if (CurrentChannel == null || !EventBus.IsConnected)
        {
            return;
        }
        // `LastOrDefault` is null for an empty channel, so a second visit to the same empty
        // channel also counts as a repeat.
        if (lastLoggedChannel == CurrentChannel && lastLoggedMessage == CurrentChannel.messages.LastOrDefault())
        {
            return;
        }
        lastLoggedChannel = CurrentChannel;
        lastLoggedMessage = CurrentChannel.messages.LastOrDefault();
        // No post when the newest message's `Name` contains the local user's name (`GetDisplayName`).
        if (lastLoggedMessage?.Name.Contains(DisplayInfo.LocalUser.GetDisplayName()) ?? false)
        {
            return;
        }
        // Cancelling the previous task means only the last of several quick switches sends a
        // request.
        postLogTask?.Cancel();
        postLogTask = DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(() => PostChannelLog(CurrentChannel)), 1500, false);
    }

    /// <summary>
    /// The request is fired and not awaited. The URL includes the host, user name, hashed `Credentials`
    /// value and channel name.
    /// </summary>
    private static void PostChannelLog(ReportEntry channel)
    {
        // The guard tests `CurrentChannel`, while the posted name comes from `channel`.
        // `RemoveChannel` relies on this to post for the channel it is closing.
        if (CurrentChannel == null || !EventBus.IsConnected)
        {
            return;
        }
        HttpRequest request = new HttpRequest(string.Format(StringTable.Get(-1423556271), new object[] { WebServerAddress.Url, ApiConstants.Credentials.UserName, ApiConstants.Credentials.GetPasswordHash(HashMode.Hashed), channel.Name }), new object[0]);
        // `PerformInBackground` starts the request without waiting for it.
        request.PerformInBackground();
    }

    /// <summary>
    /// Extended mode is never allowed while `DisplayInfo.CompactLayout` is set. Hiding follows `CanHideChat`.
    /// </summary>
    private static bool CanSwitchTo(ChatDisplayMode mode)
    {
        if (DisplayInfo.CompactLayout && mode == ChatDisplayMode.Extended)
        {
            return false;
        }
        if (mode == ChatDisplayMode.Hidden)
        {
            return CanHideChat();
        }
        // Any switch is allowed while the chat is already shown. Coming up from hidden needs a
        // connection, and `EnsureConnected` runs first because it may call `DisplayInfo.Reconnect` as a
        // side effect.
        return displayMode != ChatDisplayMode.Hidden || EnsureConnected() && IsChatAvailable();
    }

    /// <summary>
    /// Top of the message area, 14 below the chat background, so it moves with the background's
    /// slide.
    /// </summary>
    private static float ChatTop()
    {
        return chatBackground.Position.Y + 14f;
    }

    private static osu.Graphics.Primitives.RectangleF ChatArea()
    {
        // The message area starts 2 in from the left and is 29 shorter than the chat: 131 high
        // normally, 71 in compact layout.
        return new osu.Graphics.Primitives.RectangleF(2f, ChatTop(), DisplayInfo.Area.GetWidth() - 2, ChatHeight() - 29);
    }

    internal static bool IsMouseOverChat()
    {
        return IsChatVisible() && chatBackground.GetScreenRectangle().ContainsPoint(InputState.GetMousePosition());
    }

    /// <summary>
    /// Chat height is 160, or 100 in compact layout. Tab, input and background positions are all
    /// derived from it.
    /// </summary>
    internal static int ChatHeight()
    {
        if (!DisplayInfo.CompactLayout)
        {
            return 160;
        }
        return 100;
    }

    private void OnButtonHover(object sender, EventArgs e)
    {
        GameClock.PlaySound(null, StringTable.Get(-1423599516), 1f, false);
    }

    /// <summary>
    /// Reads the right-to-left setting, applies it to the input label's typeface and rebuilds the
    /// message layout with `RefreshChat`.
    /// </summary>
    internal static void ApplyUserListMode()
    {
        UserListMode = ApiConstants.ChatRightToLeft.Value ? AnchorMode.Right : AnchorMode.Left;
        InputLabel.SetTypeface(UserListMode);
        RefreshChat();
    }

    /// <summary>
    /// Stores the selection in the setting and clears `lastUserListUpdate`, which forces a rebuild
    /// on the next extended frame.
    /// </summary>
    private void OnUserFilterChanged(object sender, EventArgs e)
    {
        ApiConstants.UserFilter.Value = (UserListFilter)userFilterDropdown.SelectedValue;
        lastUserListUpdate = 0;
        InvalidateUserList();
    }

    /// <summary>
    /// Flips the clicked mode's filter, reading the current state from `playModeFilters` at the
    /// same index.
    /// </summary>
    private void OnPlayModeFilterClicked(object sender, EventArgs e)
    {
        Sprite button = sender as Sprite;
        // The button's `TagNumeric` is the play-mode index.
        int mode = button.TagNumeric;
        GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);
        SetPlayModeFilter((PlayModes)mode, !playModeFilters[button.TagNumeric]);
    }

    /// <summary>
    /// Turns on the filter for `mode` and turns it off for every other value of `PlayModes`.
    /// </summary>
    internal static void SetPlayModeFilter(PlayModes mode)
    {
        foreach (PlayModes value in Enum.GetValues(typeof(PlayModes)))
        {
            SetPlayModeFilter(value, mode == value);
        }
    }

    /// <summary>
    /// Each mode maps to its button, and the default branch covers the remaining value.
    /// `playModeFilters` has four slots, so an enum value outside 0 to 3 throws when used as an
    /// index.
    /// </summary>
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
        // Enabled buttons fade to white and disabled ones to grey over 100.
        if (enabled)
        {
            button.FadeColour(new Color(255, 255, 255, 255), 100, false, EasingType.None);
        }
        else
        {
            button.FadeColour(new Color(128, 128, 128, 255), 100, false, EasingType.None);
        }
        // Forces the next extended-mode frame to rebuild the filtered list.
        lastUserListUpdate = 0;
    }

    /// <summary>
    /// Every scroll calls `InvalidateUserList`, which forces a full rebuild of the filtered list on
    /// the next frame.
    /// </summary>
    private void OnUserListScrolled()
    {
        InvalidateUserList();
    }

    private void OnNewChannelClicked(object sender, EventArgs e)
    {
        DisplayInfo.ShowDialog(new ChannelPicker());
    }

    /// <summary>
    /// Removes the closed tab's channel without forgetting it in the saved channel setting, since
    /// `forget` is false.
    /// </summary>
    private void OnChannelTabClosed(object sender, EventArgs e)
    {
        ReportEntry channel = sender as ReportEntry;
        if (channel != null)
        {
            RemoveChannel(channel, true, false);
        }
        // When only one tab is left, the visible messages are cleared.
        if (ChannelTabs.Tabs.Count == 1)
        {
            ClearMessages(CurrentMessages);
        }
    }

    internal static bool HasPendingPlayCommands()
    {
        // True only while connected, in `Play` mode without watching, and with at least one queued
        // command.
        return EventBus.IsConnected && !InputManager.IsWatching() && PendingPlayCommands.Count > 0 && DisplayInfo.Mode == osu.OsuModes.Play;
    }

    private void OnLockPanelsChanged(object sender, bool locked)
    {
        // Only the flag is stored. `UpdateUserList` reads it to skip re-sorting.
        panelsLocked = locked;
    }

    /// <summary>
    /// Disposes the laid-out line of each message and detaches it, so the next layout pass creates
    /// it again. Null input does nothing.
    /// </summary>
    internal static void ReleaseSprites(List<NotificationMessage> messages)
    {
        if (messages == null)
        {
            return;
        }
        // Works on a copy, so changes to the caller's list during disposal do not disturb the
        // loop.
        messages = new List<NotificationMessage>(messages);
        foreach (NotificationMessage message in messages)
        {
            if (message.HasLine())
            {
                message.GetLine().DisposeSprites();
                message.SetLine(null);
            }
        }
    }

    /// <summary>
    /// Frees the sprites before emptying the list. Only the list on screen needs `RefreshChat`
    /// afterwards.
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

    /// <summary>
    /// Wraps the name in a new `ReportEntry`. The second constructor argument is false for three
    /// special names and true for all others.
    /// </summary>
    internal static ReportEntry AddChannel(string name, bool join, bool open)
    {
        return AddChannel(new ReportEntry(name, name != StringTable.Get(-1423552955) && name != StringTable.Get(-1423578420) && name != StringTable.Get(-1423574225)), join, open);
    }

    /// <summary>
    /// Registers a channel, or reuses the known one with the same name, decides whether it gets a
    /// tab, and returns it. `join` adds a tab without checks. `open` adds one only if
    /// `TryReport(false)` succeeds and returns null otherwise. Two special names always get a tab
    /// and are selected.
    /// </summary>
    internal static ReportEntry AddChannel(ReportEntry channel, bool join, bool open)
    {
        // This special channel is refused unless `ApiConstants.ShowSpectatorChat` is set or `SpectatorSession.Target` is
        // non-null. Callers then get null.
        if (channel.Name == StringTable.Get(-1423574225) && !ApiConstants.ShowSpectatorChat && SpectatorSession.Target == null)
        {
            return null;
        }
        // A channel listed in `HiddenChannelNames` is opened even when the caller only asked to
        // register it, as long as the call is not a join.
        open |= HiddenChannelNames.Contains(channel.Name) && !join;
        // Channels are matched by name. A second add returns the first instance, updating only
        // `Topic` and the count, and only when the incoming entry has either.
        ReportEntry existing = ChannelList.Find(c => c.Name == channel.Name);
        if (existing == null)
        {
            existing = channel;
            // A new entry's `isReported` is taken from the `join` flag.
            existing.isReported = join;
            ChannelList.Add(existing);
        }
        else if (!string.IsNullOrEmpty(channel.Topic) || channel.UserCount > 0)
        {
            existing.Topic = channel.Topic;
            existing.UserCount = channel.UserCount;
        }
        // Names without a leading '#', which `SendMessage` treats as private targets, are pinned.
        if (existing.Name[0] != '#')
        {
            existing.IsPinned = true;
        }
        // Every channel except one special name is marked temporary. The leave command in
        // `SendMessage` acts only on temporary channels.
        existing.IsTemporary = existing.Name != StringTable.Get(-1423578420);
        if (existing.Name == StringTable.Get(-1423578420) || existing.Name == StringTable.Get(-1423574225))
        {
            existing.IsPinned = true;
            ChannelTabs.Add(existing.Name, existing, true);
            ChannelTabs.Select(existing);
        }
        else if (open)
        {
            // If reporting fails, no tab is added and the caller gets null, but the entry stays in
            // `ChannelList`.
            if (!existing.TryReport(false))
            {
                return null;
            }
            ChannelTabs.Add(existing.Name, existing, false);
        }
        else if (join)
        {
            ChannelTabs.Add(existing.Name, existing, false);
        }
        // Tab sprites are added to `chatSprites` so they slide with the chat. They are set to rest
        // height and kept transparent while the chat is hidden.
        ChannelTabs.Sprites.ForEach(sprite =>
        {
            chatSprites.Add(sprite);
            sprite.Position.Y = sprite.InitialPosition.Y;
            if (!IsChatVisible())
            {
                sprite.Alpha = 0f;
            }
        });
        // Restores the last used channel once, at the first add whose name matches the saved
        // setting.
        if (!InitialChannelSelected && (string)ApiConstants.ChatLastChannel == existing.Name)
        {
            ChannelTabs.Select(existing);
            InitialChannelSelected = true;
        }
        return existing;
    }

    /// <summary>
    /// Looks the channel up by name and removes it with `force` true, so even the special channel
    /// is fully removed. Unknown names are ignored.
    /// </summary>
    public static void RemoveChannel(string name)
    {
        ReportEntry channel = ChannelList.Find(c => c.Name == name);
        if (channel == null)
        {
            return;
        }
        RemoveChannel(channel, false, true);
    }

    /// <summary>
    /// Closes a channel: report state, tab and the `HiddenChannelNames` entry always go. Removal
    /// from `ChannelList` and from the saved setting depends on the channel and on `forget`.
    /// </summary>
    public static void RemoveChannel(ReportEntry channel, bool forget, bool force)
    {
        // Without `force`, the special channel also guarded in `AddChannel` only loses its tab and
        // report state, and stays in `ChannelList`.
        if (channel.Name == StringTable.Get(-1423574225) && !force)
        {
            channel.Retract();
            HiddenChannelNames.Remove(channel.Name);
            ChannelTabs.Remove(channel);
            return;
        }
        // A log post for the closed channel is sent before it is retracted.
        PostChannelLog(channel);
        channel.Retract();
        HiddenChannelNames.Remove(channel.Name);
        // Only pinned channels, or pending ones never reported, leave `ChannelList`. Others stay
        // known without a tab.
        if (channel.IsPinned || channel.isPending && !channel.isReported)
        {
            ChannelList.Remove(channel);
        }
        if (forget)
        {
            // With `forget`, the name and a constant separator string are cut out of the saved
            // channel setting by plain text replacement.
            ApiConstants.ChatChannels.Value = ApiConstants.ChatChannels.Value.Replace(channel.Name, string.Empty).Replace(StringTable.Get(-1423556202), string.Empty);
        }
        ChannelTabs.Remove(channel);
        // Closing the current tab moves the selection one tab onward.
        if (CurrentChannel == channel)
        {
            ChannelTabs.MoveSelection(1);
        }
    }

    /// <summary>
    /// Runs on tab selection. It saves the old channel's unsent text, switches `CurrentChannel` and
    /// `CurrentMessages`, rebuilds the view, and may save the choice.
    /// </summary>
    private void OnChannelChanged(object sender, EventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        if (CurrentChannel != null)
        {
            string text = InputManager.ChatInput.Text;
            // The input is kept as a per-channel draft in `statusText` unless it starts with
            // either of two prefixes.
            if (!text.StartsWith(StringTable.Get(-1423683389)) && !text.StartsWith(StringTable.Get(-1423697340)))
            {
                CurrentChannel.statusText = InputManager.ChatInput.Text;
            }
        }
        CurrentChannel = sender as ReportEntry;
        if (CurrentChannel == null)
        {
            return;
        }
        // Restores the new channel's draft into the input.
        InputManager.SetChatText(CurrentChannel.statusText, true);
        CurrentChannel.TryReport(false);
        // The old list's sprites are freed before the switch. The new list is cut to 500 with
        // `RemoveRange`, because it is not `CurrentMessages` yet.
        ReleaseSprites(CurrentMessages);
        TrimMessages(CurrentChannel.messages, false);
        CurrentMessages = CurrentChannel.messages;
        RefreshChat();
        // The saved channel setting is written only after the initial selection has happened,
        // after 20000 on the `DisplayInfo.Time` clock, or when nothing is stored yet. Tabs opened
        // during start-up therefore don't overwrite the stored channel before `AddChannel`
        // restores it.
        if (InitialChannelSelected || DisplayInfo.Time > 20000 || ApiConstants.ChatLastChannel.Value.Length == 0)
        {
            // Only '#' channels are remembered as the last channel.
            if (CurrentChannel.Name[0] == '#')
            {
                ApiConstants.ChatLastChannel.Value = CurrentChannel.Name;
            }
        }
        // Each selection may also schedule a log post.
        SchedulePostChannelLog();
    }

    private void OnSortChanged(object sender, EventArgs e)
    {
        // The tab value is the `UserListSort` number, as set in the constructor.
        sortMode = (UserListSort)sender;
        ApiConstants.UserSortMode.Value = sortMode;
        lastUserListUpdate = 0;
        // Jumps to the top and clears `LastScrollTime`, so the new order applies at once instead
        // of waiting for the scroll hold to end.
        userListScroll.ScrollTo(Vector2.Zero, 0f);
        userListScroll.LastScrollTime = -1;
        InvalidateUserList();
        switch (sortMode)
        {
            case UserListSort.Rank:
                // Users with `InGame` unset sort last, by name. Among the rest, `Rank` 0 sorts after
                // non-zero values, with name breaking ties.
                userComparison = (x, y) =>
                {
                    if (!x.InGame && !y.InGame)
                    {
                        return x.GetDisplayName().CompareTo(y.GetDisplayName());
                    }
                    if (!x.InGame)
                    {
                        return 1;
                    }
                    if (!y.InGame)
                    {
                        return -1;
                    }
                    // Example: `Rank` 0 against 5 puts the 0 user after the other; 3 against 5
                    // puts 3 first; 4 against 4 falls back to names.
                    int result = x.Rank.CompareTo(y.Rank);
                    if (x.Rank == 0 && y.Rank == 0)
                    {
                        return x.GetDisplayName().CompareTo(y.GetDisplayName());
                    }
                    if (x.Rank == 0)
                    {
                        return 1;
                    }
                    if (y.Rank == 0)
                    {
                        return -1;
                    }
                    if (result == 0)
                    {
                        return x.GetDisplayName().CompareTo(y.GetDisplayName());
                    }
                    return result;
                };
                break;
            case UserListSort.Country:
                userComparison = CompareByCountry;
                break;
            case UserListSort.Timezone:
                // Sorts by `TimeZone`, then by name.
                userComparison = (x, y) =>
                {
                    int result = x.TimeZone.CompareTo(y.TimeZone);
                    if (result == 0)
                    {
                        return x.GetDisplayName().CompareTo(y.GetDisplayName());
                    }
                    return result;
                };
                break;
            default:
                userComparison = CompareByName;
                break;
        }
    }

    private static int CompareByName(OnlineUser x, OnlineUser y)
    {
        return x.GetDisplayName().CompareTo(y.GetDisplayName());
    }

    /// <summary>
    /// Users with a null `Country` on either side compare by name only.
    /// </summary>
    private static int CompareByCountry(OnlineUser x, OnlineUser y)
    {
        int result = 0;
        if (x.Country != null && y.Country != null)
        {
            result = x.Country.CompareTo(y.Country);
        }
        if (result == 0)
        {
            return x.GetDisplayName().CompareTo(y.GetDisplayName());
        }
        return result;
    }

    internal static void Refresh()
    {
    }

    /// <summary>
    /// Draws the message view, then either the world map or the user list, then the filter row. All
    /// of them fade with `userCountText`, whose alpha follows the extended-mode fade.
    /// </summary>
    public void DrawChat()
    {
        if (DisplayInfo.CompactLayout && !DisplayInfo.KeepChatShown)
        {
            return;
        }
        chatScroll.Draw();
        if (GetDisplayMode() == ChatDisplayMode.Extended)
        {
            // In extended mode the user list loses height for each extra row of tabs.
            userListScroll.SetArea(new osu.Graphics.Primitives.RectangleF(10f, 60f, DisplayInfo.Area.GetWidth() - 15, 259 - ChannelTabs.ExtraRowsHeight()));
        }
        if (ApiConstants.UserSortMode.Value == UserListSort.WorldMap)
        {
            worldMap.Sprites.Alpha = userCountText.Alpha;
            userListScroll.Content.Alpha = 0f;
            worldMap.Draw();
        }
        else
        {
            userListScroll.Content.Alpha = userCountText.Alpha;
            userListScroll.Draw();
        }
        filterContainer.Draw();
        filterContainer.Alpha = userCountText.Alpha;
    }

    /// <summary>
    /// Only flips the setting. `UpdateToggleButtons` changes the button's look.
    /// </summary>
    internal static void OnAutoHideClicked(object sender, EventArgs e)
    {
        GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);
        ApiConstants.AutoChatHide.Value = !ApiConstants.AutoChatHide;
    }

    internal static void OnTickerClicked(object sender, EventArgs e)
    {
        GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);
        ApiConstants.Ticker.Toggle();
    }

    /// <summary>
    /// The null checks allow a call before the buttons exist.
    /// </summary>
    internal static void UpdateToggleButtons()
    {
        if (tickerButton != null)
        {
            tickerButton.HoverEffect = new Transformation(ApiConstants.Ticker ? Color.White : Color.Gray, ApiConstants.Ticker ? Color.White : Color.Pink, 0, 100);
            tickerButton.FadeColour(ApiConstants.Ticker ? Color.White : Color.Gray, 100, false, EasingType.None);
            tickerButton.SetTexture(TextureLoader.Load(ApiConstants.Ticker ? StringTable.Get(-1423556302) : StringTable.Get(-1423556311), TextureKind.Osu, null));
        }
        if (autoHideButton != null)
        {
            autoHideButton.HoverEffect = new Transformation(ApiConstants.AutoChatHide ? Color.White : Color.Gray, ApiConstants.AutoChatHide ? Color.White : Color.Pink, 0, 100);
            autoHideButton.FadeColour(ApiConstants.AutoChatHide ? Color.White : Color.Gray, 100, false, EasingType.None);
            autoHideButton.SetTexture(TextureLoader.Load(ApiConstants.AutoChatHide ? StringTable.Get(-1423556249) : StringTable.Get(-1423556324), TextureKind.Osu, null));
        }
    }

    private static void OnChatButtonClicked(object sender, EventArgs e)
    {
        GameClock.PlaySound(null, StringTable.Get(-1423599487), 1f, false);
        ToggleChat();
    }

    /// <summary>
    /// Returns true when the key is consumed. Checks run in order: the typing lockout, the toggle
    /// bindings on first press, then chat keys while the chat is visible.
    /// </summary>
    internal static bool HandleKey(object sender, Keys key, bool firstPress)
    {
        if (IsChatVisible())
        {
            // While the text box is busy (`Composing`) or a key was typed within `TypingIdleThreshold`
            // on the `DisplayInfo.Time` clock, every key is consumed.
            if (InputManager.ChatInput.Composing || InputManager.ChatInput.CompositionEndTime > 0 && DisplayInfo.Time - InputManager.ChatInput.CompositionEndTime < TypingIdleThreshold)
            {
                return true;
            }
        }
        if (firstPress)
        {
            // The toggle binding opens the chat only after `EnsureConnected` succeeds. When
            // offline it may start a reconnect instead, and the key is still consumed.
            if (key == BindingLocalizer.GetKey(osu.Input.Bindings.ToggleChat))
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
            if (key == BindingLocalizer.GetKey(osu.Input.Bindings.ToggleExtendedChat))
            {
                ToggleExtendedChat();
                return true;
            }
        }
        if (IsChatVisible())
        {
            if (HeldModifiers.Alt && !HeldModifiers.Shift && !HeldModifiers.Control && key >= Keys.D0 && key <= Keys.D9)
            {
                // Alt with a digit picks a tab: keys 1 to 9 give indexes 0 to 8, and 0 gives 9.
                // Example: Alt+3 selects the third tab. Indexes past the tab count fall through to
                // later checks.
                int index = key == Keys.D0 ? 9 : (int)key - (int)Keys.D1;
                if (index < ChannelTabs.Tabs.Count)
                {
                    ChannelTabs.Select(ChannelTabs.Tabs[index].Tag);
                    return true;
                }
            }
            if (firstPress)
            {
                if (HeldModifiers.Control)
                {
                    switch (key)
                    {
                        case Keys.Tab:
                            if (HeldModifiers.Shift)
                            {
                                ChannelTabs.MoveSelection(-1);
                            }
                            else
                            {
                                ChannelTabs.MoveSelection(1);
                            }
                            break;
                        case Keys.W:
                            // Ctrl+W closes the selected tab.
                            ChannelTabs.Close(ChannelTabs.Selected as ChannelTab);
                            break;
                        case Keys.N:
                            ChannelTabs.MoveSelection(1);
                            break;
                        case Keys.P:
                            ChannelTabs.MoveSelection(-1);
                            break;
                    }
                }
                if (HeldModifiers.Alt)
                {
                    if (key == Keys.Left)
                    {
                        ChannelTabs.MoveSelection(-1);
                    }
                    else if (key == Keys.Right)
                    {
                        ChannelTabs.MoveSelection(1);
                    }
                    // With `HeldModifiers.Alt` held, every first press is consumed, not only Left and Right.
                    return true;
                }
                switch (key)
                {
                    case Keys.Tab:
                        CompleteUsername();
                        return true;
                    case Keys.Enter:
                        // Empty input, or a silenced user, consumes Enter and changes nothing.
                        if (InputManager.ChatInput.Text.Length == 0 || !EventBus.CanTalk())
                        {
                            return true;
                        }
                        // With a single tab the text is cleared and the sound plays, but nothing
                        // is sent.
                        if (ChannelTabs.Tabs.Count != 1)
                        {
                            SendMessage(InputManager.ChatInput.Text, true);
                        }
                        InputManager.SetChatText(string.Empty, false);
                        GameClock.PlaySample(StringTable.Get(-1423566358), 100, TextureKind.All);
                        return true;
                    case Keys.Escape:
                        if (IsChatVisible())
                        {
                            // In a multiplayer state other than playing, Escape closes an extended
                            // chat first. From the normal chat it goes to `Menu` or asks the match
                            // to leave, depending on the state. Everywhere else it just closes the
                            // chat.
                            if (MultiplayerSession.State != MultiplayerState.None && MultiplayerSession.State != MultiplayerState.Playing && !DisplayInfo.KeepChatShown && DisplayInfo.Mode != osu.OsuModes.SelectMulti)
                            {
                                if (GetDisplayMode() == ChatDisplayMode.Extended)
                                {
                                    CloseChat();
                                }
                                else
                                {
                                    switch (MultiplayerSession.State)
                                    {
                                        case MultiplayerState.Menu:
                                            DisplayInfo.ChangeMode(osu.OsuModes.Menu, false);
                                            break;
                                        case MultiplayerState.Match:
                                            MatchSetup.OnLeaveRequested();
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
                    // Held PageUp repeats only while above the limit `MinScroll`, and held PageDown only
                    // while above the bottom. One page is 12 × `pageScrollLines`: 72 or 132.
                    if (firstPress || chatScroll.ScrollPosition.Y > chatScroll.MinScroll)
                    {
                        chatScroll.ScrollBy(-12 * pageScrollLines, 0f);
                    }
                    return true;
                case Keys.PageDown:
                    if (firstPress || chatScroll.ScrollPosition.Y < chatScroll.ContentDimensions.Y - chatScroll.GetAreaHeight())
                    {
                        chatScroll.ScrollBy(12 * pageScrollLines, 0f);
                    }
                    return true;
                // Down and Up browse `InputHistory` whenever the chat is visible, on first press
                // or repeat.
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

    /// <summary>
    /// Reopens in the mode used before hiding, or plain visible the first time.
    /// </summary>
    internal static void ShowChat()
    {
        if (previousDisplayMode != ChatDisplayMode.Hidden)
        {
            SetDisplayMode(previousDisplayMode);
            return;
        }
        SetDisplayMode(ChatDisplayMode.Visible);
    }

    /// <summary>
    /// Completes the word under the cursor against names (`ChatName`) of users with `Online` set.
    /// </summary>
    private static void CompleteUsername()
    {
        // Example: text "hi pep" with the caret at 4 moves `cursor` to 6, finds `start` 3 and
        // `end` 6, and completes the partial word "pep".
        string text = InputManager.ChatInput.Text;
        if (text.Length == 0)
        {
            return;
        }
        int cursor = InputManager.ChatInput.SelectionStart;
        while (cursor < text.Length && text[cursor] != ' ')
        {
            cursor++;
        }
        // The word runs from just after the previous space to the next space, both searched from
        // the character before `cursor`.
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
        List<OnlineUser> matches;
        // `EventBus.Users` is locked wherever this class reads or changes it.
        lock (EventBus.Users)
        {
            // Case-insensitive prefix match on `ChatName`, limited to online users, taken under
            // the user-list lock.
            matches = EventBus.Users.FindAll(user => user.ChatName.StartsWith(partial, StringComparison.InvariantCultureIgnoreCase) && user.Online);
        }
        if (matches.Count == 1)
        {
            // A single match replaces the partial word with the full name plus one of two constant
            // suffixes, chosen by whether the word starts the line. The caret moves forward by the
            // length gained.
            string completion = matches[0].ChatName + (start == 0 ? StringTable.Get(-1423577835) : StringTable.Get(-1423690172));
            InputManager.ChatInput.Text = InputManager.ChatInput.Text.Remove(start, end - start).Insert(start, completion);
            InputManager.ChatInput.SelectionStart = cursor + (completion.Length - partial.Length);
            InputManager.ChatInput.SelectionLength = 0;
            return;
        }
        if (matches.Count > 1)
        {
            // With several matches, the text gets the longest prefix they all share, compared
            // case-insensitively and built from the first match's characters. Example: "Peppy" and
            // "pepper" share "Pepp".
            string common = string.Empty;
            int position = 0;
            bool matching = true;
            while (matching)
            {
                if (position > matches[0].ChatName.Length - 1)
                {
                    break;
                }
                char c = matches[0].ChatName[position];
                for (int i = 1; i < matches.Count; i++)
                {
                    if (matches[i].ChatName.Length - 1 < position || char.ToLower(matches[i].ChatName[position]) != char.ToLower(c))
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
            InputManager.ChatInput.Text = InputManager.ChatInput.Text.Remove(start, end - start).Insert(start, common);
            InputManager.ChatInput.SelectionStart = cursor + (common.Length - partial.Length);
            InputManager.ChatInput.SelectionLength = 0;
            string names = string.Empty;
            for (int j = 0; j < matches.Count; j++)
            {
                // At most 20 names are listed, followed by a constant suffix.
                if (j == 20)
                {
                    names += StringTable.Get(-1423632008);
                    break;
                }
                names = names + matches[j].ChatName + StringTable.Get(-1423690172);
            }
            // The list of matches is added straight to `CurrentMessages`, bypassing the delivery
            // queue.
            CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_TabComplete) + names, string.Empty, Color.YellowGreen));
        }
    }

    internal static void OpenChat()
    {
        if (IsChatVisible())
        {
            return;
        }
        SetDisplayMode(ChatDisplayMode.Visible);
    }

    internal static void CloseChat()
    {
        if (!IsChatVisible())
        {
            return;
        }
        SetDisplayMode(ChatDisplayMode.Hidden);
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

    /// <summary>
    /// Toggles between extended and visible. From hidden it requests extended directly.
    /// </summary>
    internal static void ToggleExtendedChat()
    {
        if (GetDisplayMode() == ChatDisplayMode.Extended)
        {
            SetDisplayMode(ChatDisplayMode.Visible);
            return;
        }
        SetDisplayMode(ChatDisplayMode.Extended);
    }

    /// <summary>
    /// Runs after each mode change. It shows or hides the chat sprites when hidden is involved,
    /// fades the extended-list sprites when extended is involved, and recolours the online-users
    /// button. A switch from visible to extended does only the second part.
    /// </summary>
    private static void UpdateDisplayMode()
    {
        if (GetDisplayMode() == previousDisplayMode)
        {
            return;
        }
        // Shown sprites slide from 80 below up to their rest position `InitialPosition.Y`.
        // `selectionHighlight` is left out so it stays hidden until text is selected.
        if (previousDisplayMode == ChatDisplayMode.Hidden || GetDisplayMode() == ChatDisplayMode.Hidden)
        {
            if (IsChatVisible())
            {
                // Opening the chat closes the options panel.
                DisplayInfo.Options.Open = false;
                // `skipLayout` makes the trim use `RemoveRange` instead of `RemoveMessage`, since
                // `RefreshChat` rebuilds the layout next anyway.
                TrimMessages(CurrentMessages, true);
                RefreshChat();
                lock (SpriteContainer.SlideLock)
                {
                    foreach (Sprite sprite in chatSprites)
                    {
                        if (sprite != selectionHighlight)
                        {
                            sprite.FadeIn(300, EasingType.None, 0);
                            sprite.MoveToY(sprite.InitialPosition.Y, 400, EasingType.OutCubic);
                        }
                    }
                }
                // The ticker label is hidden while the chat is open.
                NowPlayingLabel.FadeOut(20, EasingType.None, 0);
                emojiButtons.ForEach(sprite => sprite.SetBypass(true));
                // The message view takes scroll focus while shown and releases it when hidden.
                chatScroll.Focus();
            }
            else
            {
                lock (ChatContainer.SpriteList)
                {
                    foreach (Sprite sprite in chatSprites)
                    {
                        sprite.FadeOut(300, EasingType.None, 0);
                        sprite.MoveToY(sprite.InitialPosition.Y + 80f, 400, EasingType.InCubic);
                    }
                }
                chatScroll.ReleaseFocus();
            }
            // Stamped for the 400 delay in `Update`.
            lastToggleTime = DisplayInfo.Time;
            toggleChatButton.SetTexture(TextureLoader.Load(IsChatVisible() ? StringTable.Get(-1423556113) : StringTable.Get(-1423552783), TextureKind.Osu, null));
            // Chat typing is switched on together with the chat and off when it hides.
            InputManager.SetChatTyping(IsChatVisible());
            GameClock.PlaySample(StringTable.Get(-1423599897), 100, TextureKind.All);
        }
        if (previousDisplayMode == ChatDisplayMode.Extended || GetDisplayMode() == ChatDisplayMode.Extended)
        {
            // Sprites tagged with this `Tag` value, in both containers, fade in and out with the
            // extended list.
            foreach (Sprite sprite in ChatContainer.GetSpritesByTag(StringTable.Get(-1423552936)))
            {
                if (GetDisplayMode() == ChatDisplayMode.Extended)
                {
                    sprite.FadeIn(300, EasingType.None, 0);
                }
                else
                {
                    sprite.FadeOut(300, EasingType.None, 0);
                }
            }
            // Extended-list sprites in the online-user container are faded in the same way.
            foreach (Sprite sprite in DisplayInfo.OnlineUserSprites.GetSpritesByTag(StringTable.Get(-1423552936)))
            {
                if (GetDisplayMode() == ChatDisplayMode.Extended)
                {
                    sprite.FadeIn(300, EasingType.None, 0);
                }
                else
                {
                    sprite.FadeOut(300, EasingType.None, 0);
                }
            }
            if (GetDisplayMode() == ChatDisplayMode.Extended)
            {
                DisplayInfo.Options.Open = false;
                userListScroll.Focus();
                // Entering extended mode forces a rebuild of the user list.
                InvalidateUserList();
            }
            else
            {
                userListScroll.ReleaseFocus();
                userListScroll.ResetHover();
            }
        }
        UpdateOnlineUsersButton();
    }

    private static bool EnsureConnected()
    {
        // When not connected, `DisplayInfo.Reconnect(false)` is called outside `Play`; the result is
        // false either way.
        if (!DisplayInfo.IsLoggedIn())
        {
            if (DisplayInfo.Mode != osu.OsuModes.Play)
            {
                DisplayInfo.Reconnect(false);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Mirrors extended mode on the button: white with no hover change when extended, otherwise
    /// grey that turns pink on hover.
    /// </summary>
    private static void UpdateOnlineUsersButton()
    {
        bool extended = GetDisplayMode() == ChatDisplayMode.Extended;
        onlineUsersButton.HoverEffect = new Transformation(extended ? Color.White : Color.Gray, extended ? Color.White : Color.Pink, 0, 100);
        onlineUsersButton.FadeColour(extended ? Color.White : Color.Gray, 100, false, EasingType.None);
    }

    /// <summary>
    /// Shows `message` in a locked special channel, selects that channel and queues the line from a
    /// constant sender name with highlighting allowed.
    /// </summary>
    internal static void ShowSystemMessage(string message)
    {
        ReportEntry channel = AddChannel(StringTable.Get(-1423556102), true, false);
        channel.SetLocked(true);
        ChannelTabs.Select(channel);
        QueueMessage(new ChatMessage(StringTable.Get(-1423552835), channel.Name, message), false, true);
    }

    /// <summary>
    /// Defers delivery to a later `ProcessPendingActions`; the closure keeps all three arguments.
    /// </summary>
    internal static void QueueMessage(ChatMessage message, bool isOutgoing, bool allowHighlight)
    {
        lock (pendingActions)
        {
            pendingActions.Enqueue(new ActionWrapper(() => DeliverMessage(message, isOutgoing, allowHighlight)));
        }
    }

    /// <summary>
    /// Like `ShowSystemMessage`, but into another locked channel, without selecting it, and with
    /// highlighting off.
    /// </summary>
    internal static void ShowNotice(string message)
    {
        AddChannel(StringTable.Get(-1423556147), true, false).SetLocked(true);
        QueueMessage(new ChatMessage(StringTable.Get(-1423552835), StringTable.Get(-1423556147), message), false, false);
    }

    /// <summary>
    /// True if the text contains the user's name as a word, the same name with underscores for
    /// spaces (tried only when a space follows its first character), or any highlight word.
    /// </summary>
    private static bool ContainsHighlight(string text)
    {
        if (ContainsWord((string)ApiConstants.Credentials.UserName, text))
        {
            return true;
        }
        if (ApiConstants.Credentials.UserName.Value.IndexOf(' ') > 0 && ContainsWord(ApiConstants.Credentials.UserName.Value.Replace(' ', '_'), text))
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
    /// Case-insensitive search for `word` as a whole word. Example: "cat" in "concat cat" is first
    /// found at 3 and rejected because 'n' precedes it. It is then found at 7, between a space and
    /// the end, so the result is true.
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
            // If the word both starts and ends with characters accepted by `IsUnspacedScript`, any
            // occurrence counts. Otherwise a neighbouring letter rejects it, unless that letter is
            // itself accepted there.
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
            // The search resumes after the rejected occurrence. The loop ends once at most one
            // character is left to search.
            start = index + word.Length;
        }
        while (start < length - 1);
        return false;
    }

    /// <summary>
    /// True for code units above 256 that lie outside the five listed ranges; characters in those
    /// ranges are treated like spaced letters. 256 and below always give false.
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

    /// <summary>
    /// Per-frame order: settle the mode, deliver one queued message, purge gone users, update the
    /// user list or map, announce friends, then handle scroll, messages, input and button
    /// visibility. Delivery comes before `UpdateChat`, so a delivered message is laid out in the
    /// same frame while the chat is visible.
    /// </summary>
    public override void Update()
    {
        // When the current mode is no longer allowed, the chat is toggled. A chat hidden where
        // hiding is refused gets reopened, and extended mode under `DisplayInfo.CompactLayout` gets closed.
        if (!CanSwitchTo(GetDisplayMode()))
        {
            ToggleChat();
        }
        ProcessPendingActions();
        CleanupUsers();
        if (ApiConstants.UserSortMode.Value != UserListSort.WorldMap)
        {
            userListScroll.Update();
        }
        else
        {
            worldMap.Update();
        }
        AnnounceFriends();
        UpdateScrollLimit();
        chatScroll.Update();
        // Area and alpha are re-read from the background every frame, so the view follows its
        // slide and fade.
        chatScroll.SetArea(ChatArea());
        chatScroll.SetContentAlpha(chatBackground.Alpha);
        UpdateChat();
        if (IsChatVisible())
        {
            // The user list and tabs are not updated until 400 `DisplayInfo.Time` units after the
            // last open or close.
            if (DisplayInfo.Time - lastToggleTime > 400)
            {
                UpdateUserList();
                ChannelTabs.Layout();
            }
            UpdateInput();
        }
        UpdateVisibility();
        base.Update();
    }

    /// <summary>
    /// Sets the upper scroll limit `MinScroll`. An empty list gets minus one view height.
    /// </summary>
    private static void UpdateScrollLimit()
    {
        // With an empty list, the view can scroll one view height above the content.
        if (CurrentMessages.Count == 0)
        {
            chatScroll.MinScroll = -chatScroll.GetAreaHeight();
            return;
        }
        NotificationMessage last = CurrentMessages[CurrentMessages.Count - 1];
        if (last.HasLine())
        {
            ChatLine line = last.GetLine();
            // The limit puts the newest line's bottom at the view's bottom and is never above 0.
            // Example: a line ending at 100 in a view 131 high gives -31, so a short list sits at
            // the bottom of the view.
            float limit = Math.Min(0f, line.GetPosition().Y + line.GetHeight() - chatScroll.GetAreaHeight());
            // The limit moves only when `RemainingScroll` is negative or the view is already at or past it, so
            // a user scrolled above it isn't pulled away.
            if (chatScroll.RemainingScroll < 0f || chatScroll.ScrollPosition.Y >= limit)
            {
                chatScroll.MinScroll = Math.Min(0f, line.GetPosition().Y + line.GetHeight() - chatScroll.GetAreaHeight());
            }
        }
    }

    private int UsersPerRow()
    {
        // Panels are 205 wide. Example: a width of 640 gives 3.12, rounded to 3.
        return (int)Math.Round(DisplayInfo.Area.GetWidth() / 205f);
    }

    private void CreateUserPanel(OnlineUser user, int index)
    {
        int perRow = UsersPerRow();
        // Panel slot from its index: index 7 with 3 per row lands at (205, 104).
        Vector2 position = new Vector2(index % perRow * 205, index / perRow * 52);
        // `PlacePanel` returning true means the panel was just built. It is wired for clicks, tagged with
        // the user, and placed again after its sprites are hidden.
        if (user.PlacePanel(position, true, index))
        {
            user.Panel.HandleInput = true;
            user.Panel.HandleClicks = true;
            user.Panel.AddClickHandler(new EventHandler(OnUserPanelClicked));
            user.Panel.Tag = user;
            user.PanelContainer = userListScroll.Content;
            user.Sprites.ForEach(sprite => sprite.SetBypass(false));
            user.PlacePanel(position, true, index);
        }
    }

    /// <summary>
    /// Called each visible frame once the toggle delay has passed. In extended mode it keeps the
    /// presence subscription, rebuilds the filtered list when due, and fills the scroll content
    /// with panels near the view. Outside extended mode it only releases the subscription after
    /// 40000.
    /// </summary>
    private void UpdateUserList()
    {
        if (GetDisplayMode() == ChatDisplayMode.Extended)
        {
            SetPresenceFilter((UserListFilter)ApiConstants.UserFilter == UserListFilter.Friends ? PresenceFilter.Friends : PresenceFilter.All);
            lastStatsRequestTime = DisplayInfo.Time;
            // `LastScrollTime` is a scroll timestamp. Within 10000 of it, or while panels are locked, the
            // list is not re-sorted, so panels don't jump under the user. -1 means no recent
            // scroll.
            bool scrolling = userListScroll.LastScrollTime > 0 && !(DisplayInfo.Time - userListScroll.LastScrollTime > 10000);
            int perRow = UsersPerRow();
            // With a row count other than 3, the content is scaled to fit the width: a width of
            // 1000 gives 5 per row and a scale of 1000 / 1050 ≈ 0.95.
            userListScroll.Content.ContentScale = perRow != 3 ? DisplayInfo.Area.GetWidth() / (25f + perRow * 205f) : 1f;
            // An unfocused window, or 60000 without input, counts as idle and makes the interval
            // four times longer: 20000.
            bool idle = !DisplayInfo.Host.IsFocused() || DisplayInfo.TimeSinceInput() > 60000;
            // A rebuild is due when the interval has passed or `lastUserListUpdate` was cleared.
            if (DisplayInfo.Time - lastUserListUpdate > userListUpdateInterval * (idle ? 4 : 1) || lastUserListUpdate == 0)
            {
                lastUserListUpdate = DisplayInfo.Time;
                userListUpdateInterval = 5000;
                if (!scrolling && !panelsLocked)
                {
                    lock (EventBus.Users)
                    {
                        EventBus.Users.Sort(userComparison);
                    }
                }
                int total;
                int loadedCount;
                while (true)
                {
                    total = 0;
                    string filter = searchBox.Text.GetText().ToLower();
                    bool searching = filter.Length > 0;
                    filteredUsers.Clear();
                    // A friends filter or an active search makes the mode buttons ignored, and
                    // each button gets `SetBypass` with that flag.
                    bool ignoreModes = (UserListFilter)ApiConstants.UserFilter == UserListFilter.Friends | searching;
                    osuFilterButton.SetBypass(ignoreModes);
                    taikoFilterButton.SetBypass(ignoreModes);
                    catchFilterButton.SetBypass(ignoreModes);
                    maniaFilterButton.SetBypass(ignoreModes);
                    loadedCount = 0;
                    lock (EventBus.Users)
                    {
                        foreach (OnlineUser user in EventBus.Users)
                        {
                            // Only users with `Id` ≥ 1 and `Online` set are counted; `loadedCount`
                            // covers those with `HasStats`.
                            if (user.Id >= 1 && user.Online)
                            {
                                if (user.HasStats)
                                {
                                    loadedCount++;
                                }
                                // A search replaces the dropdown filter and matches lower-cased
                                // display names of users that have stats. Without a search, the
                                // dropdown filter and the mode filters apply. Each matching user
                                // gets a panel slot at its index in `filteredUsers`.
                                if ((!searching || user.HasStats && user.GetDisplayName().ToLower().Contains(filter))
                                    && (searching || (UserListFilter)ApiConstants.UserFilter != UserListFilter.Friends || user.IsFriend)
                                    && (searching || (UserListFilter)ApiConstants.UserFilter != UserListFilter.Near || Math.Abs(user.Latitude - DisplayInfo.LocalUser.Latitude) < nearDistance && Math.Abs(user.Longitude - DisplayInfo.LocalUser.Longitude) < nearDistance)
                                    && (searching || (UserListFilter)ApiConstants.UserFilter != UserListFilter.Country || user.Country == DisplayInfo.LocalUser.Country)
                                    && (ignoreModes || playModeFilters[(int)user.PlayMode]))
                                {
                                    CreateUserPanel(user, filteredUsers.Count);
                                    filteredUsers.Add(user);
                                }
                                total++;
                            }
                        }
                    }
                    // The pass repeats only for the `Near` filter with more than 1000 loaded
                    // users, fewer than 5 matches and `nearDistance` below 5. Each retry widens
                    // the distance by 0.01.
                    if ((UserListFilter)ApiConstants.UserFilter != UserListFilter.Near || loadedCount <= 1000 || filteredUsers.Count >= 5 || !(nearDistance < 5f))
                    {
                        break;
                    }
                    nearDistance += 0.01f;
                }
                // Stats for panels on screen are requested through the scheduler. The action reads
                // the static `visibleUsers` when it runs.
                DisplayInfo.Scheduler.Dispatch(new ActionWrapper(() => RequestStats(visibleUsers, false)), true);
                // The total counts every online user with `Id` ≥ 1, not only the filtered ones.
                userCountText.SetText(string.Format(Localization.GetString(OsuString.ChatEngine_UsersConnected), total.ToString(StringTable.Get(-1423577686), DisplayInfo.Culture)));
                // Content height is whole rows plus one row: 10 users at 3 per row give 10 / 3 =
                // 3, so 3 × 52 + 52 = 208.
                userListScroll.ContentDimensions = new Vector2(perRow, filteredUsers.Count / perRow * 52 + 52);
                // More than 500 counted users without `HasStats` set trigger `UserStatsRequests.RequestMissing()`.
                if (total - loadedCount > 500)
                {
                    UserStatsRequests.RequestMissing();
                }
            }
            // Each frame the content is rebuilt from the panels in a window from 200 above to 400
            // below the scroll position. Example: scroll 520 with 3 per row covers indexes 18 up
            // to 53, since 320 / 52 × 3 ≈ 18.46 and 920 / 52 × 3 ≈ 53.07.
            userListScroll.ClearContent(false, false);
            visibleUsers.Clear();
            int first = (int)Math.Max(0f, (userListScroll.ScrollPosition.Y - 200f) / 52f * perRow);
            int last = (int)Math.Min(filteredUsers.Count, (userListScroll.ScrollPosition.Y + 400f) / 52f * perRow);
            for (int index = first; index < last; index++)
            {
                OnlineUser user = filteredUsers[index];
                // Panels are created on demand for users the scroll reaches.
                if (user.Panel == null)
                {
                    CreateUserPanel(user, index);
                }
                visibleUsers.Add(user);
                userListScroll.Content.Add<Sprite>(user.Sprites);
            }
            return;
        }
        // 40000 after the last extended frame, the presence filter drops to `None` and the
        // filtered list is emptied.
        if (lastStatsRequestTime > 0 && lastStatsRequestTime + 40000 < DisplayInfo.Time)
        {
            lastStatsRequestTime = 0;
            SetPresenceFilter(PresenceFilter.None);
            if (filteredUsers.Count > 0)
            {
                filteredUsers.Clear();
            }
        }
    }

    /// <summary>
    /// Renders the input line each visible frame. It shows the silence notice, or on a text change
    /// re-parses the text, rebuilds emoji sprites and applies the horizontal scroll, and then
    /// places the selection bar or the caret.
    /// </summary>
    private void UpdateInput()
    {
        inputChanged = false;
        if (!EventBus.CanTalk())
        {
            InputLabel.InitialColour = Color.Red;
            InputCursor.FadeOut(0, EasingType.None, 0);
            // Whole minutes left, rounded up: 90 seconds give 2.
            int minutes = (int)Math.Ceiling(EventBus.SilenceEnd.Subtract(DateTime.Now).TotalMinutes);
            string silenceText;
            InputLabel.SetText(silenceText = string.Format(Localization.GetString(OsuString.ChatEngine_SilenceNotification), minutes));
            // Storing the notice as `lastInputText` forces a full re-render once the silence ends.
            lastInputText = silenceText;
            return;
        }
        InputLabel.InitialColour = Color.White;
        string input = InputManager.ChatInput.Text;
        if (input != lastInputText)
        {
            lastInputText = input;
            inputChanged = true;
            inputScrollOffset = 0;
            MessageParse formatted = TextMarkup.Parse(input, 0, emojiWidth);
            bool showedPrefix = false;
            // Old emoji sprites are removed from both lists and from the container, and disposed,
            // before new ones are made.
            inputEmojiSprites.ForEach(sprite =>
            {
                chatSprites.Remove(sprite);
                ChatContainer.Remove(sprite);
                sprite.Dispose();
            });
            inputEmojiSprites.Clear();
            formatted.FeedBackPair.ForEach(fragment =>
            {
                // A fragment of exactly two characters that starts with this high surrogate is
                // drawn as an emoji sprite. The first such fragment switches the label to the
                // parsed output.
                if (fragment.Text.IndexOf('\uD83D') == 0 && fragment.Text.Length == 2)
                {
                    if (!showedPrefix)
                    {
                        showedPrefix = true;
                        input = formatted.Output;
                        InputLabel.SetText(StringTable.Get(-1423670710) + input);
                    }
                    // Placed at the measured width of the label up to the fragment, minus 2.
                    Vector2 offset = new Vector2(InputLabel.MeasureText(0, fragment.Position + 1).X - 2f, 0f);
                    int code = fragment.Text[1];
                    string codeText = code.ToString();
                    Sprite emoji = new Sprite(TextureLoader.Load(StringTable.Get(-1423552880) + codeText, TextureKind.Emoji, null), Anchor.Screen, osu.Graphics.Sprites.Origins.TopLeft, Alignment.Default, InputLabel.Position + offset, 0.975f, true, Color.White, null);
                    chatSprites.Add(emoji);
                    inputEmojiSprites.Add(emoji);
                    ChatContainer.Add(emoji);
                }
            });
            if (!showedPrefix)
            {
                InputLabel.SetText(StringTable.Get(-1423670710) + input);
            }
            // While the text is wider than the area minus 60, four more characters are cut from
            // the front.
            inputTextWidth = InputLabel.MeasureText(inputScrollOffset, InputLabel.GetText().Length - inputScrollOffset).X;
            while (inputTextWidth > DisplayInfo.Area.GetWidth() - 60)
            {
                inputScrollOffset += 4;
                inputTextWidth = InputLabel.MeasureText(inputScrollOffset, InputLabel.GetText().Length - inputScrollOffset).X;
            }
            // When scrolled, the label shows the input without its first `inputScrollOffset`
            // characters and without the prefix.
            if (inputScrollOffset > 0)
            {
                input = input.Remove(0, inputScrollOffset);
                InputLabel.SetText(input);
            }
        }
        lastCursorIndex = cursorIndex;
        // Maps the text box's caret to a label index: plus 1 when unscrolled, otherwise minus the
        // offset, and never below 0. Example: caret 5 gives 6 unscrolled and 1 with an offset of
        // 4.
        cursorIndex = Math.Max(0, InputManager.ChatInput.SelectionStart + (inputScrollOffset == 0 ? 1 : -inputScrollOffset));
        // The selection length is clipped to the characters left in the label.
        int selectionLength = Math.Min(InputManager.ChatInput.SelectionLength, InputLabel.GetText().Length - cursorIndex);
        if (selectionLength > 0)
        {
            selectionHighlight.InitialPosition = InputLabel.Position;
            // Any measuring exception is swallowed. The bar then keeps the label's position and
            // its previous width.
            try
            {
                selectionHighlight.InitialPosition.X += InputLabel.MeasureText(0, cursorIndex).X - 2f;
                selectionHighlight.VectorScale = new Vector2(InputLabel.MeasureText(cursorIndex, selectionLength).X - 4f, 32f) * 1.6f;
            }
            catch (Exception)
            {
            }
            selectionHighlight.Position = selectionHighlight.InitialPosition;
            InputCursor.FadeOut(50, EasingType.None, 0);
            selectionHighlight.FadeIn(50, EasingType.None, 0);
            lastCursorIndex = -1;
            cursorIndex = -1;
        }
        else
        {
            selectionHighlight.FadeOut(50, EasingType.None, 0);
            if (InputCursor.Transformations.Count == 0)
            {
                // When the caret has no transformations, a looping fade from 1 to 0.4 over 1000 is
                // added, which makes it blink.
                InputCursor.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0.4f, DisplayInfo.Time, DisplayInfo.Time + 1000, EasingType.None) { Easing = EasingType.Out, Loop = true });
            }
            if (lastCursorIndex != cursorIndex)
            {
                // The caret goes 1 past the measured text, or 2 at the very end, minus 3.5.
                InputCursor.Position.X = (cursorIndex == InputLabel.GetText().Length ? 2 : 1) + InputLabel.Position.X + InputLabel.MeasureText(0, Math.Min(InputLabel.GetText().Length, cursorIndex)).X - 3.5f;
                InputCursor.InitialPosition.X = InputCursor.Position.X;
            }
        }
        inputComposition.Position.X = InputCursor.Position.X;
        inputComposition.Update();
    }

    /// <summary>
    /// Lays out, at the bottom, every message after the last one that already has a line, then
    /// follows them down if the view was near the end.
    /// </summary>
    private static void DrawNewMessages(List<NotificationMessage> messages, bool nudge)
    {
        int first = messages.Count - 1;
        while (first >= 0 && !messages[first].HasLine())
        {
            first--;
        }
        first++;
        if (first < messages.Count)
        {
            float previousBottom = chatScroll.ContentDimensions.Y - chatScroll.GetAreaHeight();
            for (int index = first; index < messages.Count; index++)
            {
                LayoutMessage(index, true);
            }
            float bottom = chatScroll.ContentDimensions.Y - chatScroll.GetAreaHeight();
            float height = messages[messages.Count - 1].GetLine().GetHeight();
            // The view scrolls to the end when it was within the newest line's height of the old
            // bottom and is not already past the new one. With `nudge` it passes -0.01 to
            // `ScrollToEnd`.
            if (previousBottom - chatScroll.ScrollPosition.Y < height && chatScroll.ScrollPosition.Y < bottom)
            {
                chatScroll.ScrollToEnd(nudge ? -0.01f : 0f);
            }
        }
    }

    /// <summary>
    /// Walks back from the newest message, laying out lines without one above their successor,
    /// until a line reaches the top of the view. Older history therefore gets sprites only as the
    /// view reaches it.
    /// </summary>
    private static void DrawOlderMessages(List<NotificationMessage> messages)
    {
        for (int index = messages.Count - 1; index >= 0 && (!messages[index].HasLine() || messages[index].GetLine().GetPosition().Y > chatScroll.ScrollPosition.Y); index--)
        {
            NotificationMessage message = messages[index];
            if (!message.HasLine())
            {
                LayoutMessage(index, false);
                if (message.GetLine().GetPosition().Y <= chatScroll.ScrollPosition.Y)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Caps a list at 500. The list on screen loses items through `RemoveMessage`, which keeps
    /// lines and scroll in step, unless `skipLayout` is set; other lists use one `RemoveRange`.
    /// Example: 503 messages on screen take three `RemoveMessage(0)` calls.
    /// </summary>
    private static void TrimMessages(List<NotificationMessage> messages, bool skipLayout)
    {
        if (messages == null || messages.Count <= 500)
        {
            return;
        }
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

    /// <summary>
    /// New lines are laid out first so the older pass can stack above them; the 500 cap applies
    /// last.
    /// </summary>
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

    /// <summary>
    /// Shows the newest message's name and text in `NowPlayingLabel` when the ticker is on and that
    /// message is new. While the chat is hidden, the label takes the message colour and fades out
    /// over 8000.
    /// </summary>
    private void UpdateTicker()
    {
        if (CurrentMessages == null)
        {
            return;
        }
        if (ApiConstants.Ticker && CurrentMessages.Count > 0 && lastTickerMessage != CurrentMessages[CurrentMessages.Count - 1])
        {
            lastTickerMessage = CurrentMessages[CurrentMessages.Count - 1];
            // The label sits higher in `Edit` mode.
            NowPlayingLabel.Position = DisplayInfo.Mode == osu.OsuModes.Edit ? editorTickerPosition : tickerPosition;
            if (lastTickerMessage != null && lastTickerMessage.Text.Length > 0)
            {
                NowPlayingLabel.SetText(lastTickerMessage.Name + StringTable.Get(-1423690172) + lastTickerMessage.Text);
                if (!IsChatVisible())
                {
                    NowPlayingLabel.InitialColour = lastTickerMessage.Colour;
                    NowPlayingLabel.FadeOutFromOne(8000);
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
    /// Delivers at most one queued message per frame. While `GameContext2.UndisturbedPlay` is set and the chat
    /// is hidden, messages wait unless `ApiConstants.ChatDuringPlay` is set.
    /// </summary>
    private void ProcessPendingActions()
    {
        // Messages flow when the chat is shown, when play is not undisturbed, or when chat during
        // play is allowed.
        if (IsChatVisible() || !GameContext2.UndisturbedPlay || ApiConstants.ChatDuringPlay)
        {
            if (pendingActions.Count > 0)
            {
                lock (pendingActions)
                {
                    // The delivery runs while the queue lock is held.
                    pendingActions.Dequeue().Invoke();
                }
            }
        }
    }

    private static void CleanupUsers()
    {
        // Users without `Online` are purged once the counter `GoneCount` passes 100, outside
        // `GameContext2.UndisturbedPlay`.
        if (EventBus.GoneCount > 100 && !GameContext2.UndisturbedPlay)
        {
            lock (EventBus.Users)
            {
                EventBus.Users.RemoveAll(user => !user.Online);
            }
            EventBus.GoneCount = 0;
        }
    }

    /// <summary>
    /// Requests stats in batches of 32. Example: 70 users send 32, 32 and 6. Users are included
    /// only if their panel exists and `IsDrawn` is set, unless `force` is true.
    /// </summary>
    internal static void RequestStats(List<OnlineUser> users, bool force)
    {
        // Empty input sends nothing.
        if (users.Count == 0)
        {
            return;
        }
        List<int> ids = new List<int>(users.Count);
        foreach (OnlineUser user in users)
        {
            // The non-short-circuit `|` still reads the panel state when `force` is true. Forced
            // calls include users without a panel.
            if ((user.Panel != null && user.Panel.IsDrawn) | force)
            {
                ids.Add(user.Id);
                user.SetStatsPending(true, false);
                if (ids.Count == 32)
                {
                    EventBus.Send(EventKind.UserStatsRequest, new UserIdsPayload(ids));
                    ids = new List<int>();
                }
            }
        }
        if (ids.Count > 0)
        {
            EventBus.Send(EventKind.UserStatsRequest, new UserIdsPayload(ids));
        }
    }

    /// <summary>
    /// While disconnected, the cached value is reset to `None`, so the next call after connecting
    /// sends again.
    /// </summary>
    private void SetPresenceFilter(PresenceFilter filter)
    {
        if (!EventBus.IsConnected)
        {
            presenceFilter = PresenceFilter.None;
            return;
        }
        if (presenceFilter == filter)
        {
            return;
        }
        EventBus.Send(EventKind.ReceiveUpdates, (int)filter);
        presenceFilter = filter;
    }

    /// <summary>
    /// Sends batched friend-online and friend-offline notifications once 1000 has passed since the
    /// latest change, but only while the notify setting is on.
    /// </summary>
    private void AnnounceFriends()
    {
        if (!ApiConstants.NotifyFriends)
        {
            return;
        }
        if (friendsOnlineTime > 0 && DisplayInfo.Time - friendsOnlineTime > 1000 && friendsOnline.Count > 0)
        {
            friendsOnlineTime = 0;
            string names = friendsOnline[0];
            for (int index = 1; index < friendsOnline.Count; index++)
            {
                names = names + StringTable.Get(-1423692582) + friendsOnline[index];
            }
            // With a single friend, clicking the notification opens a private chat with them; with
            // several, it opens the extended list filtered to friends.
            OnlineUser friend = friendsOnline.Count == 1 ? EventBus.FindUser(friendsOnline[0]) : null;
            DebugConsole.ShowNotification(string.Format(Localization.GetString(OsuString.ChatEngine_FriendsOnline), names), Color.YellowGreen, 8000, new ActionWrapper(() =>
            {
                if (friend != null)
                {
                    OpenPrivateChat(friend);
                    OpenChat();
                    return;
                }
                SetDisplayMode(ChatDisplayMode.Extended);
                userFilterDropdown.TrySelect(UserListFilter.Friends, false);
            }));
            friendsOnline.Clear();
        }
        if (friendsOfflineTime > 0 && DisplayInfo.Time - friendsOfflineTime > 1000 && friendsOffline.Count > 0)
        {
            friendsOfflineTime = 0;
            string names = friendsOffline[0];
            for (int index = 1; index < friendsOffline.Count; index++)
            {
                names = names + StringTable.Get(-1423692582) + friendsOffline[index];
            }
            DebugConsole.ShowNotification(string.Format(Localization.GetString(OsuString.ChatEngine_FriendsOffline), names), Color.OrangeRed, 8000, null);
            friendsOffline.Clear();
        }
    }

    /// <summary>
    /// Decides each frame whether the toggle buttons show. It also closes the chat when offline or
    /// in compact layout without `KeepChatShown`, and runs auto-hide during play.
    /// </summary>
    private void UpdateVisibility()
    {
        bool hideButtons = true;
        bool cinema = (ModUtils.ActiveMods & Mods.Cinema) > 0;
        if (!EventBus.IsConnected || DisplayInfo.CompactLayout && !DisplayInfo.KeepChatShown)
        {
            CloseChat();
            hideButtons = true;
        }
        else if (DisplayInfo.Mode == osu.OsuModes.Play && (!InputManager.IsWatching() || cinema))
        {
            bool hide;
            // In play, buttons hide only while the chat is closed and there is no track or play is
            // paused, and then only in undisturbed play, after a fail, or with `Mods.Cinema`.
            if (!IsChatVisible() && (!GameClock.HasTrack() || GameContext2.IsPaused))
            {
                hide = (GameContext2.UndisturbedPlay || GameContext2.HasFailed || GameContext2.HasFailed) | cinema;
            }
            else
            {
                hide = false;
            }
            hideButtons = hide;
            // Auto-hide closes the chat while `GameContext2.UndisturbedPlay` is set. It reopens it only if
            // auto-hide closed it, never a chat the user closed.
            if (ApiConstants.AutoChatHide)
            {
                if (GameContext2.UndisturbedPlay && IsChatVisible())
                {
                    if (!autoHidden)
                    {
                        autoHidden = true;
                        CloseChat();
                    }
                }
                else if (!GameContext2.UndisturbedPlay && !IsChatVisible() && autoHidden)
                {
                    autoHidden = false;
                    ShowChat();
                }
            }
        }
        else
        {
            bool hide;
            if (DisplayInfo.TopDialog == null)
            {
                // Outside play with no dialog open, buttons hide while the chat is closed in any
                // mode except the listed ones and `BeatmapImport`; `Menu` counts only after
                // `StartupState.MenuPassed`. An open dialog always hides them.
                if (!IsChatVisible()
                    && (DisplayInfo.Mode != osu.OsuModes.Menu || StartupState.MenuPassed)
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
        // Each button fades out when the input text would reach it. Only the online-users result
        // feeds the decision below.
        bool overlapping = UpdateButtonOverlap(onlineUsersButton, fadeDuration);
        // Acts when the wanted state differs from `buttonsShown`, or when buttons should show but
        // the input overlaps them. Shown buttons give this screen input priority 12, hidden ones
        // 0.
        if (!hideButtons & overlapping || hideButtons == buttonsShown)
        {
            buttonsShown = !hideButtons;
            if (!buttonsShown)
            {
                toggleChatButton.FadeOut(50, EasingType.None, 0);
                onlineUsersButton.FadeOut(50, EasingType.None, 0);
                DisplayInfo.Host.InputPriorities.Set(this, 0);
                return;
            }
            toggleChatButton.FadeIn(50, EasingType.None, 0);
            // The online-users button fades back in only when the chat is closed or the input does
            // not overlap it.
            if (!IsChatVisible() || !overlapping)
            {
                onlineUsersButton.FadeIn(50, EasingType.None, 0);
            }
            DisplayInfo.Host.InputPriorities.Set(this, 12);
        }
    }

    /// <summary>
    /// Overlap means the input width exceeds the space left of the button's x plus 30. At width
    /// 640, a button at 150 is overlapped beyond 460.
    /// </summary>
    private bool UpdateButtonOverlap(Sprite button, int duration)
    {
        bool overlapping = inputTextWidth > DisplayInfo.Area.GetWidth() - (button.Position.X + 30f);
        if (overlapping)
        {
            button.FadeOut(duration, EasingType.None, 0);
            return overlapping;
        }
        if (inputChanged)
        {
            button.FadeIn(duration, EasingType.None, 0);
        }
        return overlapping;
    }

    /// <summary>
    /// Places message `index` either at the bottom of the content (`ContentDimensions.Y`) or directly above the
    /// next message. So when `atBottom` is false, message `index + 1` must already have a line.
    /// `DrawOlderMessages` and `RefreshChat` keep to this by laying out from the newest message
    /// backwards.
    /// </summary>
    private static void LayoutMessage(int index, bool atBottom)
    {
        // The last message is always placed at the bottom.
        ChatLine line = CurrentMessages[index].GetLine();
        atBottom |= index == CurrentMessages.Count - 1;
        line.SetPosition(new Vector2(0f, atBottom ? chatScroll.ContentDimensions.Y : CurrentMessages[index + 1].GetLine().GetPosition().Y - line.GetHeight()));
        // There is no room above the top of the content. Every laid-out message after this one
        // moves down by the overflow, the scroll position and content height grow by the same
        // amount so the view doesn't jump, and this line is pinned at 0. Example: y = -12 moves
        // later lines, `ScrollPosition.Y` and `ContentDimensions.Y` all by +12.
        if (line.GetPosition().Y < 0f)
        {
            for (int i = index + 1; i < CurrentMessages.Count; i++)
            {
                NotificationMessage message = CurrentMessages[i];
                if (message.HasLine())
                {
                    ChatLine other = message.GetLine();
                    other.SetPosition(other.GetPosition() + new Vector2(0f, -line.GetPosition().Y));
                }
            }
            chatScroll.ScrollPosition.Y += -line.GetPosition().Y;
            chatScroll.ContentDimensions += new Vector2(0f, -line.GetPosition().Y);
            line.SetPosition(new Vector2(line.GetPosition().X, 0f));
        }
        chatScroll.Content.Add<Sprite>(line.Sprites);
        // Only bottom placement grows the content; a line stacked above its successor fits into
        // space already counted.
        if (atBottom)
        {
            chatScroll.ContentDimensions += new Vector2(0f, line.GetHeight());
        }
    }

    /// <summary>
    /// Rebuilds the view from scratch. It clears the content, estimates 12 per message for all but
    /// the newest, lays out the newest at that height and scrolls to the end. Older lines come
    /// later from `DrawOlderMessages`, and `LayoutMessage` shifts everything down if the estimate
    /// runs short. Example: 10 messages put the newest at 108.
    /// </summary>
    private static void RefreshChat()
    {
        // Returns early during construction, before `chatScroll` exists.
        if (chatScroll == null)
        {
            return;
        }
        chatScroll.ClearContent(true, true);
        if (CurrentMessages == null)
        {
            return;
        }
        chatScroll.ContentDimensions.Y = Math.Max(0, (CurrentMessages.Count - 1) * 12);
        if (CurrentMessages.Count > 0)
        {
            // Lines from earlier layouts are disposed, so each message starts without one.
            ReleaseSprites(CurrentMessages);
            LayoutMessage(CurrentMessages.Count - 1, false);
        }
        UpdateScrollLimit();
        // Ends scrolled to the bottom, but not above `MinScroll`.
        chatScroll.ScrollPosition.Y = Math.Max(chatScroll.MinScroll, chatScroll.ContentDimensions.Y - chatScroll.GetAreaHeight());
        chatScroll.HoldPosition();
    }

    /// <summary>
    /// Removes one message from the list on screen and closes the gap. A laid-out line frees its
    /// own height, and a message without a line is counted as 12. Later lines move up by that
    /// amount and the content shrinks.
    /// </summary>
    private static void RemoveMessage(int index)
    {
        NotificationMessage message = CurrentMessages[index];
        Vector2 offset = Vector2.Zero;
        if (message.HasLine())
        {
            ChatLine line = message.GetLine();
            offset.Y = line.GetHeight();
            line.DisposeSprites();
            chatScroll.Content.RemoveRange<Sprite>(line.Sprites);
        }
        else
        {
            offset.Y = 12f;
        }
        CurrentMessages.RemoveAt(index);
        // The scroll position also moves up when the removed spot lies above the bottom of the
        // view, measured by the next message's y or the content end, so the lines on screen stay
        // still.
        if ((index >= CurrentMessages.Count ? chatScroll.ContentDimensions.Y : CurrentMessages[index].HasLine() ? CurrentMessages[index].GetLine().GetPosition().Y : 0f) < chatScroll.ScrollPosition.Y + chatScroll.GetAreaHeight())
        {
            chatScroll.ScrollPosition -= offset;
        }
        chatScroll.ContentDimensions -= offset;
        for (int i = index; i < CurrentMessages.Count; i++)
        {
            if (CurrentMessages[i].HasLine())
            {
                ChatLine line = CurrentMessages[i].GetLine();
                line.SetPosition(line.GetPosition() - offset);
            }
        }
    }

    /// <summary>
    /// Null does nothing. Names not in `HiddenChannelNames` are opened through `AddChannel`, and
    /// then the given entry is selected.
    /// </summary>
    internal static void ShowChannel(ReportEntry channel)
    {
        if (channel == null)
        {
            return;
        }
        if (!HiddenChannelNames.Contains(channel.Name))
        {
            AddChannel(channel.Name, false, true);
        }
        ChannelTabs.Select(channel);
    }

    /// <summary>
    /// Opens a chat link. Internal-scheme actions run in the client, known site links may open
    /// in-game pages or select a local beatmap, and everything else goes to `DisplayInfo.OpenUrl`.
    /// </summary>
    internal static void OpenLink(string url, bool force)
    {
        // Links opened before `StartupState.LinkStartTime` are rescheduled to run 170 after it.
        if (DisplayInfo.Time < StartupState.LinkStartTime)
        {
            DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(() => OpenLink(url, force)), StartupState.LinkStartTime - DisplayInfo.Time + 170, false);
            return;
        }
        // Any exception in this block, for example `int.Parse` on a malformed id, is swallowed,
        // and the link is opened through `DisplayInfo.OpenUrl` below.
        try
        {
            // A constant substring is stripped first. The patterns below each test the site host
            // followed by one path form.
            string link = url.Replace(StringTable.Get(-1423556132), string.Empty);
            string linkType = null;
            Match match;
            // The host is regex-escaped, and then one constant replacement is applied to the
            // escaped text.
            string host = Regex.Escape(WebServerAddress.Url).Replace(StringTable.Get(-1423556564), StringTable.Get(-1423556576));
            Regex pattern = new Regex(host + StringTable.Get(-1423556557));
            match = pattern.Match(link);
            // The first pattern that matches wins and later ones are skipped, so `match` still
            // holds the successful match for the group reads below. The first two patterns take
            // the type from group 1; the others set a constant type.
            if (match.Success)
            {
                linkType = match.Groups[1].Value;
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.Get(-1423556589));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = match.Groups[1].Value;
                }
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.Get(-1423556481));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = StringTable.Get(-1423654347);
                }
            }
            if (linkType == null)
            {
                pattern = new Regex(host + StringTable.Get(-1423556437));
                match = pattern.Match(link);
                if (match.Success)
                {
                    linkType = StringTable.Get(-1423631707);
                }
            }
            // The last two host patterns are tried only when the link lacks a constant substring.
            if (!link.Contains(StringTable.Get(-1423556453)))
            {
                if (linkType == null)
                {
                    pattern = new Regex(host + StringTable.Get(-1423556378));
                    match = pattern.Match(link);
                    if (match.Success)
                    {
                        linkType = StringTable.Get(-1423631683);
                    }
                }
                if (linkType == null)
                {
                    pattern = new Regex(host + StringTable.Get(-1423556390));
                    match = pattern.Match(link);
                    if (match.Success)
                    {
                        linkType = StringTable.Get(-1423680374);
                    }
                }
            }
            // Links with the internal prefix are split on '/': part 0 is the action and part 1 its
            // argument. Each action is handled here and the method returns, even when the action
            // is unknown.
            if (link.StartsWith(StringTable.Get(-1423624430)))
            {
                string[] parts = link.Replace(StringTable.Get(-1423624430), string.Empty).Split(new char[] { '/' });
                string action = parts[0];
                if (action == StringTable.Get(-1423631683))
                {
                    // `int.Parse` on a bad id throws into the catch below, which falls through to
                    // opening the URL.
                    WebPages.Open(WebLinkKind.Beatmap, int.Parse(parts[1]), null, null, force);
                }
                else if (action == StringTable.Get(-1423680374) || action == StringTable.Get(-1423555780))
                {
                    WebPages.Open(WebLinkKind.Set, int.Parse(parts[1]), null, null, force);
                }
                else if (action == StringTable.Get(-1423555787))
                {
                    JoinMatch(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                }
                else if (action == StringTable.Get(-1423603764))
                {
                    // Timestamp links act only in the editor; anywhere else a toast is shown.
                    if (DisplayInfo.Mode != osu.OsuModes.Edit)
                    {
                        DebugConsole.ShowToast(Localization.GetString(OsuString.ChatEngine_MustBeEditMode), 2000, ToastKind.Default);
                        return;
                    }
                    // The window is restored when the playfield is hidden, before seeking.
                    if (DisplayInfo.PlayfieldHidden && DisplayInfo.Window.Visible)
                    {
                        DisplayInfo.Scheduler.Dispatch(new ActionWrapper(() =>
                        {
                            DisplayInfo.Window.WindowState = System.Windows.Forms.FormWindowState.Normal;
                        }), false);
                    }
                    Editor.SeekToTimestamp(System.Web.HttpUtility.UrlDecode(parts[1]));
                }
                else if (action == StringTable.Get(-1423555830))
                {
                    ShowChannel(AddChannel(parts[1], false, true));
                }
                else if (action == StringTable.Get(-1423555839))
                {
                    OnlineUser user;
                    int userId;
                    // A numeric argument is looked up as a user id, and anything else as a name.
                    if (int.TryParse(parts[1], out userId))
                    {
                        user = EventBus.FindUser(userId, true);
                    }
                    else
                    {
                        user = EventBus.FindUser(parts[1]);
                    }
                    if (user != null)
                    {
                        SpectatorSession.Start(user);
                    }
                    else
                    {
                        DebugConsole.ShowMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline));
                    }
                }
                return;
            }
            // With no known type, a pattern with two groups is tried as a match link, with group 1
            // as the id and group 2 as the password.
            if (linkType == null)
            {
                pattern = new Regex(StringTable.Get(-1423555824));
                match = pattern.Match(link);
                if (match.Success)
                {
                    JoinMatch(match.Groups[1].Value, match.Groups[2].Value);
                    return;
                }
            }
            // In song select, a known local beatmap or set is selected instead of opening
            // anything.
            SongSelectScreen browser = DisplayInfo.Screen as SongSelectScreen;
            if (browser != null)
            {
                BeatmapSet beatmapSet = null;
                if (linkType == StringTable.Get(-1423680374))
                {
                    beatmapSet = AppState.FindBySetId(int.Parse(match.Groups[2].Value));
                }
                else if (linkType == StringTable.Get(-1423631683))
                {
                    beatmapSet = AppState.GetBeatmapById(int.Parse(match.Groups[2].Value));
                }
                if (beatmapSet != null)
                {
                    browser.SelectBeatmap(beatmapSet);
                    return;
                }
            }
            // Beatmap, set, topic and post links open in-game only with the Supporter flag.
            // Otherwise they fall through to `DisplayInfo.OpenUrl`.
            if (linkType != null && ((UserRights)EventBus.Privileges & UserRights.Supporter) > 0)
            {
                if (linkType == StringTable.Get(-1423680374))
                {
                    WebPages.Open(WebLinkKind.Set, int.Parse(match.Groups[2].Value), null, new EventHandler(OnBeatmapNotFound), false);
                    return;
                }
                if (linkType == StringTable.Get(-1423631683))
                {
                    WebPages.Open(WebLinkKind.Beatmap, int.Parse(match.Groups[2].Value), null, new EventHandler(OnBeatmapNotFound), false);
                    return;
                }
                if (linkType == StringTable.Get(-1423654347))
                {
                    WebPages.Open(WebLinkKind.Topic, int.Parse(match.Groups[1].Value), null, new EventHandler((sender, e) => DisplayInfo.OpenUrl(url)), false);
                    return;
                }
                if (linkType == StringTable.Get(-1423631707))
                {
                    WebPages.Open(WebLinkKind.Post, int.Parse(match.Groups[1].Value), null, new EventHandler((sender, e) => DisplayInfo.OpenUrl(url)), false);
                    return;
                }
            }
        }
        catch
        {
        }
        // URLs without either of two prefixes get the first prefix added.
        if (!url.StartsWith(StringTable.Get(-1423624251)) && !url.StartsWith(StringTable.Get(-1423624206)))
        {
            url = StringTable.Get(-1423624251) + url;
        }
        DisplayInfo.OpenUrl(url);
    }

    private static void OnBeatmapNotFound(object sender, EventArgs e)
    {
        DebugConsole.ShowMessage(Localization.GetString(OsuString.ChatEngine_CouldntFindThisBeatmap));
    }

    public static void JoinMatch(string matchId, string password)
    {
        // Joining needs `EventBus.CheckLoggedIn(true)`, no current match, no editor and a numeric id.
        if (!EventBus.CheckLoggedIn(true))
        {
            return;
        }
        if (MatchSetup.CurrentMatch != null)
        {
            DebugConsole.ShowMessage(Localization.GetString(OsuString.ChatEngine_AlreadyInMatch));
            return;
        }
        if (DisplayInfo.Mode == osu.OsuModes.Edit)
        {
            DebugConsole.ShowMessage(StringTable.Get(-1423555723));
            return;
        }
        int id;
        if (!int.TryParse(matchId, out id))
        {
            return;
        }
        MultiplayerSession.Join(id, password);
    }

    /// <summary>
    /// Clicks on the user's own panel go to `DisplayInfo.OnOwnPanelClicked`. For anyone else the
    /// menu is shown, with the second argument false only when the click came from a `TextSprite`.
    /// </summary>
    internal static void OnUserPanelClicked(object sender, EventArgs e)
    {
        Sprite panel = sender as Sprite;
        if (panel == null || panel.Tag == null)
        {
            return;
        }
        OnlineUser user = panel.Tag as OnlineUser;
        if (user == null)
        {
            return;
        }
        if (user == DisplayInfo.LocalUser)
        {
            DisplayInfo.OnOwnPanelClicked(null, null);
            return;
        }
        UserMenu.Show(user, !(sender is TextSprite));
    }

    /// <summary>
    /// Does nothing when the state is unchanged. Otherwise it shows a toast, updates `FriendIds`
    /// and sends the add or remove event.
    /// </summary>
    internal static void SetFriend(OnlineUser user, bool isFriend)
    {
        if (user.IsFriend == isFriend)
        {
            return;
        }
        user.IsFriend = isFriend;
        if (user.IsFriend)
        {
            DebugConsole.ShowToast(StringTable.Get(-1423555697) + user.GetDisplayName() + StringTable.Get(-1423692362), 2000, ToastKind.Default);
            FriendIds.Add(user.Id);
            EventBus.Send(EventKind.FriendAdd, new UserIdPayload(user.Id));
            return;
        }
        DebugConsole.ShowToast(StringTable.Get(-1423555601) + user.GetDisplayName() + StringTable.Get(-1423692362), 2000, ToastKind.Default);
        FriendIds.Remove(user.Id);
        EventBus.Send(EventKind.FriendRemove, new UserIdPayload(user.Id));
    }

    internal static void SendMessage(string message, bool addToHistory)
    {
        // Sends to the current channel.
        SendMessage(message, CurrentChannel.Name, addToHistory);
    }

    /// <summary>
    /// Handles outgoing chat: local commands first, then the server send and the local echo.
    /// </summary>
    internal static void SendMessage(string message, string target, bool addToHistory)
    {
        // Without a game server, with key-mash text during play, or with empty text, nothing is
        // sent.
        if (!EventBus.HasGameServer)
        {
            return;
        }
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
            // Everything from the first newline on is dropped, so only the first line is sent.
            message = message.Remove(message.IndexOf('\n'));
        }
        if (addToHistory)
        {
            // Entries newer than the browsing position are discarded before the line is inserted
            // at 0. Example: history [c, b, a] with `historyIndex` 2 becomes [new, a].
            if (InputHistory.Count > 0)
            {
                InputHistory.RemoveRange(0, historyIndex);
            }
            historyIndex = 0;
            InputHistory.Insert(historyIndex, message);
        }
        // When offline, a warning line is added, but processing continues.
        if (!EventBus.IsConnected)
        {
            CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_NotConnected), string.Empty, Color.Red));
        }
        // Commands start with '/'. Any target without a leading '#' counts as private.
        bool isCommand = message[0] == '/';
        bool isPrivate = !(target[0] == '#');
        // A message with a constant prefix becomes two sends: a constant message, then the text
        // with that prefix removed, both without history.
        if (message.StartsWith(StringTable.Get(-1423555639)))
        {
            SendMessage(StringTable.Get(-1423555620), target, false);
            SendMessage(message.Replace(StringTable.Get(-1423555639), string.Empty), target, false);
            return;
        }
        // Two special channels never send; text for them is dropped without a local echo.
        if (target == StringTable.Get(-1423552893) || target == StringTable.Get(-1423556147))
        {
            return;
        }
        ReportEntry targetChannel = ChannelList.Find(c => c.Name == target);
        if (isCommand)
        {
            // The command is the text between '/' and the first space, and the argument is the
            // trimmed rest. "/abc def ghi" gives "abc" and "def ghi"; with no space the argument
            // is null.
            int space = message.IndexOf(' ');
            string command = space > 0 ? message.Substring(1, space - 1) : message.Substring(1);
            string argument = space > 0 ? message.Substring(space + 1).Trim() : null;
            if (command == StringTable.Get(-1423556058))
            {
                if (argument == null)
                {
                    return;
                }
                // The argument has the form "name@scopes". Without '@', a constant default scope
                // string is used.
                string[] parts = argument.Split(new char[] { '@' });
                if (parts.Length < 2)
                {
                    parts = new string[] { parts[0], StringTable.Get(-1423555882) };
                }
                Ignore(EventBus.FindUser(parts[0]), parts[1]);
                return;
            }
            else if (command == StringTable.Get(-1423556037))
            {
                if (argument == null)
                {
                    return;
                }
                Unignore(EventBus.FindUser(argument));
                return;
            }
            else if (command == StringTable.Get(-1423598808))
            {
                UpdateNowPlaying(true, false);
                return;
            }
            else if (command == StringTable.Get(-1423556086))
            {
                // The argument, possibly null, is sent as the away text.
                ChatMessage awayMessage = new ChatMessage(null, null, argument);
                EventBus.Send(EventKind.SetAwayMessage, awayMessage);
                return;
            }
            else if (command == StringTable.Get(-1423557269))
            {
                if (argument == null)
                {
                    return;
                }
                DisplayInfo.OpenUrl(string.Format(StringTable.Get(-1423555281), WebServerAddress.Url, argument, DisplayInfo.LanguageCode));
                return;
            }
            else if (command == StringTable.Get(-1423556095))
            {
                if (argument == null)
                {
                    return;
                }
                // Spectating is refused in the editor and during forced-fail play.
                if (DisplayInfo.Mode == osu.OsuModes.Edit || DisplayInfo.Mode == osu.OsuModes.Play && DisplayInfo.ForceFail)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_ExitEditorForSpectator), string.Empty, Color.Red));
                    return;
                }
                OnlineUser spectateTarget = EventBus.FindUser(argument);
                if (spectateTarget != null)
                {
                    SpectatorSession.Start(spectateTarget);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.Get(-1423556075))
            {
                SaveLog(target);
                return;
            }
            else if (command == StringTable.Get(-1423555993))
            {
                if (argument == null)
                {
                    return;
                }
                // Underscores in the name become spaces before the lookup.
                argument = argument.Replace('_', ' ');
                OnlineUser newFriend = EventBus.FindUser(argument);
                if (newFriend == DisplayInfo.LocalUser)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_FriendAddSelf), string.Empty, Color.Red));
                    return;
                }
                if (newFriend != null)
                {
                    SetFriend(newFriend, true);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.Get(-1423555977))
            {
                OnlineUser oldFriend = EventBus.FindUser(argument);
                if (oldFriend == DisplayInfo.LocalUser)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_FriendRemoveSelf), string.Empty, Color.Red));
                    return;
                }
                if (oldFriend != null)
                {
                    SetFriend(oldFriend, false);
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.Get(-1423556025))
            {
                OnlineUser invitee = EventBus.FindUser(argument);
                if (invitee == null || !invitee.InGame)
                {
                    CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
                    return;
                }
                // An invite is sent only while in a match; otherwise the command ends silently
                // after the lookup.
                if (MatchSetup.CurrentMatch != null)
                {
                    EventBus.Send(new ServerRequest(EventKind.MatchInvite, new UserIdPayload(invitee.Id), false));
                    CurrentMessages.Add(new NotificationMessage(string.Format(Localization.GetString(OsuString.ChatEngine_UserInvited), invitee.GetDisplayName()), string.Empty, Color.YellowGreen));
                }
                return;
            }
            else if (command == StringTable.Get(-1423556008) || command == StringTable.Get(-1423555921) || command == StringTable.Get(-1423555933))
            {
                // With no argument, the last private sender is used. An unknown name still opens a
                // chat through a new `OnlineUser`.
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
                OnlineUser queryUser = EventBus.FindUser(argument);
                if (queryUser != null)
                {
                    OpenPrivateChat(queryUser);
                    return;
                }
                OpenPrivateChat(new OnlineUser(argument));
                return;
            }
            else if (command == StringTable.Get(-1423555911))
            {
                // Only private chats can be closed with this command.
                if (target[0] == '#')
                {
                    return;
                }
                RemoveChannel(target);
                return;
            }
            else if (command == StringTable.Get(-1423555955))
            {
                ApiConstants.BlockNonFriendPM.Toggle();
                return;
            }
            else if (command == StringTable.Get(-1423555968))
            {
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_Help1), string.Empty, Color.YellowGreen));
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_Help2), string.Empty, Color.LightGray));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555322), Localization.GetString(OsuString.ChatEngine_Help3), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555227), Localization.GetString(OsuString.ChatEngine_Help4), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555249), Localization.GetString(OsuString.ChatEngine_Help5), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555259), Localization.GetString(OsuString.ChatEngine_Help6), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555248), Localization.GetString(OsuString.ChatEngine_Help7), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555163), Localization.GetString(OsuString.ChatEngine_Help8), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555143), Localization.GetString(OsuString.ChatEngine_Help9), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(string.Empty, StringTable.Get(-1423555172), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555584), Localization.GetString(OsuString.ChatEngine_Help10), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555477), Localization.GetString(OsuString.ChatEngine_Help11), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555457), Localization.GetString(OsuString.ChatEngine_Help12), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555510), Localization.GetString(OsuString.ChatEngine_HelpNowPlaying), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555520), Localization.GetString(OsuString.ChatEngine_HelpReply), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555409), Localization.GetString(OsuString.ChatEngine_HelpSavelog), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555394), Localization.GetString(OsuString.ChatEngine_HelpSpectate), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555446), Localization.GetString(OsuString.ChatEngine_HelpDisablePrivateMessage), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555426), Localization.GetString(OsuString.ChatEngine_HelpInvite), Color.OrangeRed));
                return;
            }
            else if (command == StringTable.Get(-1423555945))
            {
                ClearMessages(CurrentMessages);
                return;
            }
            else if (command == StringTable.Get(-1423581826))
            {
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_HelpKeys), string.Empty, Color.YellowGreen));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555440), Localization.GetString(OsuString.ChatEngine_HelpPageUpDown), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555334), Localization.GetString(OsuString.ChatEngine_HelpAutocomplete), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555344), Localization.GetString(OsuString.ChatEngine_HelpToggleChat), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555383), Localization.GetString(OsuString.ChatEngine_HelpToggleOnlineUsers), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555362), Localization.GetString(OsuString.ChatEngine_HelpCopyPaste), Color.OrangeRed));
                CurrentMessages.Add(new NotificationMessage(StringTable.Get(-1423555375), Localization.GetString(OsuString.ChatEngine_HelpJumpTab), Color.OrangeRed));
                return;
            }
            else if (command == StringTable.Get(-1423657875) || command == StringTable.Get(-1423555861))
            {
                if (argument == null)
                {
                    return;
                }
                // The reply is all text after the first space: "/x hello there" sends "hello
                // there" to `lastPrivateMessageSender` and echoes it locally.
                string reply = message.Remove(0, message.IndexOf(' ') + 1);
                if (lastPrivateMessageSender != null)
                {
                    if (EventBus.FindUser(lastPrivateMessageSender) != null)
                    {
                        ChatMessage privateMessage = new ChatMessage(null, lastPrivateMessageSender, reply);
                        EventBus.Send(EventKind.SendPrivateMessage, privateMessage);
                        QueueMessage(privateMessage, true, true);
                        return;
                    }
                    CurrentMessages.Add(new NotificationMessage(string.Format(Localization.GetString(OsuString.ChatEngine_LastPrivateMessageWentOffline), lastPrivateMessageSender), string.Empty, Color.Red));
                    return;
                }
                CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_LastPrivateMessageNotExist), string.Empty, Color.Red));
                return;
            }
            else if (command == StringTable.Get(-1423555841))
            {
                // Unlike the other commands, this one rewrites the message and falls through to be
                // sent, using the text after the command.
                if (message.Trim().Length < 5 || argument == null)
                {
                    return;
                }
                // Wraps the argument in a constant prefix and suffix. `DeliverMessage` later
                // recognises that prefix as an action.
                message = StringTable.Get(-1423574844) + message.Substring(space + 1) + StringTable.Get(-1423574825);
            }
            else if (command == StringTable.Get(-1423555852) || command == StringTable.Get(-1423555892))
            {
                if (argument == null)
                {
                    DisplayInfo.ShowDialog(new ChannelPicker());
                    return;
                }
                // Channel names get a constant prefix if it is missing, and the channel is then
                // opened and selected.
                if (!argument.StartsWith(StringTable.Get(-1423699491)))
                {
                    argument = StringTable.Get(-1423699491) + argument;
                }
                ReportEntry joined = AddChannel(argument, false, true);
                if (joined != null)
                {
                    ChannelTabs.Select(joined);
                }
                return;
            }
            else if (command == StringTable.Get(-1423631707) || command == StringTable.Get(-1423555901))
            {
                // Only a temporary or unknown target can be left. With no argument, the current
                // target is used.
                if (targetChannel != null && !targetChannel.IsTemporary)
                {
                    return;
                }
                if (argument == null)
                {
                    argument = target;
                }
                if (!argument.StartsWith(StringTable.Get(-1423699491)))
                {
                    argument = StringTable.Get(-1423699491) + argument;
                }
                RemoveChannel(argument);
                return;
            }
            else
            {
                // Unknown commands are dropped silently.
                return;
            }
        }
        // Private messages to someone other than the user go to the server and may be logged.
        // Public ones go out unless the target is one special name.
        if (isPrivate && target != DisplayInfo.LocalUser.GetDisplayName())
        {
            EventBus.Send(EventKind.SendPrivateMessage, new ChatMessage(null, target, message));
            if (ApiConstants.LogPrivateMessages && target != StringTable.Get(-1423552835))
            {
                AppendLog(target, message, true);
            }
        }
        else if (!isPrivate && target != StringTable.Get(-1423554781))
        {
            EventBus.Send(EventKind.SendPublicMessage, new ChatMessage(null, target, message));
        }
        // Every message that gets this far is echoed locally as outgoing.
        QueueMessage(new ChatMessage((object)ApiConstants.Credentials.UserName, target, message), true, true);
    }

    /// <summary>
    /// True when the normalised name is in any of the three ignore lists. Null is never ignored.
    /// </summary>
    internal static bool IsIgnored(OnlineUser user)
    {
        if (user == null)
        {
            return false;
        }
        string name = user.GetDisplayName().Replace(' ', '_').ToLower();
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

    internal static void Unignore(OnlineUser user)
    {
        if (user != null)
        {
            string name = user.GetDisplayName().Replace(' ', '_').ToLower();
            // The non-short-circuit `|` removes the name from all three lists, not just the first
            // one that holds it.
            if (ignoredInChannels.Remove(name) | ignoredHighlights.Remove(name) | ignoredPrivate.Remove(name))
            {
                CurrentMessages.Add(new NotificationMessage(string.Format(Localization.GetString(OsuString.ChatEngine_Unignore), user.GetDisplayName()), string.Empty, Color.Yellow));
                return;
            }
            CurrentMessages.Add(new NotificationMessage(string.Format(Localization.GetString(OsuString.ChatEngine_UnignoreFailed), user.GetDisplayName()), string.Empty, Color.Yellow));
            return;
        }
        CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
    }

    /// <summary>
    /// Adds the user to each list whose scope keyword appears in `scopes`, then reports which lists
    /// were added to or that nothing changed.
    /// </summary>
    internal static void Ignore(OnlineUser user, string scopes)
    {
        if (user != null)
        {
            bool added = false;
            string description = string.Empty;
            string name = user.GetDisplayName().Replace(' ', '_').ToLower();
            if (scopes.Contains(StringTable.Get(-1423554765)) && !ignoredInChannels.Contains(name))
            {
                added = true;
                ignoredInChannels.Add(name);
                description += StringTable.Get(-1423554805);
            }
            if (scopes.Contains(StringTable.Get(-1423631754)) && !ignoredHighlights.Contains(name))
            {
                added = true;
                ignoredHighlights.Add(name);
                description += StringTable.Get(-1423554788);
            }
            if (scopes.Contains(StringTable.Get(-1423631707)) && !ignoredPrivate.Contains(name))
            {
                added = true;
                ignoredPrivate.Add(name);
                description += StringTable.Get(-1423554709);
            }
            if (added)
            {
                // The collected descriptions are joined, with their first two characters dropped.
                CurrentMessages.Add(new NotificationMessage(string.Format(StringTable.Get(-1423554689), user.GetDisplayName()), StringTable.Get(-1423554726) + description.Substring(2) + StringTable.Get(-1423686694), Color.Yellow));
                return;
            }
            CurrentMessages.Add(new NotificationMessage(string.Format(Localization.GetString(OsuString.ChatEngine_IgnoreFailed), user.GetDisplayName()), string.Empty, Color.Yellow));
            return;
        }
        CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_UserNotOnline), string.Empty, Color.Red));
    }

    /// <summary>
    /// Id 2 opens a constant URL instead of a chat. A user still shown with
    /// `OnlineUser.PlaceholderName` and without stats gets a stats request and is retried every 500
    /// until the name arrives.
    /// </summary>
    internal static void OpenPrivateChat(OnlineUser user)
    {
        if (user.Id == 2)
        {
            DisplayInfo.OpenUrl(StringTable.Get(-1423554733));
            return;
        }
        if (!user.HasStats && user.GetDisplayName() == OnlineUser.PlaceholderName)
        {
            user.SetStatsPending(true, false);
            DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(() => OpenPrivateChat(user)), 500, false);
            return;
        }
        // A private chat is a locked channel named after the user, which is selected and given a
        // hint line.
        ReportEntry channel = AddChannel(user.GetDisplayName(), true, false);
        if (channel != null)
        {
            channel.SetLocked(true);
            ChannelTabs.Select(channel);
            CurrentMessages.Add(new NotificationMessage(Localization.GetString(OsuString.ChatEngine_CloseTab), string.Empty, Color.Wheat));
        }
    }

    /// <summary>
    /// A zero interval makes the next extended frame rebuild, and -1 ends the scroll hold so that
    /// rebuild may re-sort.
    /// </summary>
    internal static void InvalidateUserList()
    {
        userListUpdateInterval = 0;
        userListScroll.LastScrollTime = -1;
    }

    /// <summary>
    /// Detects text typed with play keys. During the user's own play, text longer than 4 characters
    /// in which every character is whitespace or equals a bound key's name counts as a mash.
    /// Example: with Z and X bound, "zxzxz" is a mash, while "zx" is too short.
    /// </summary>
    private static bool IsKeyMash(string message)
    {
        if (DisplayInfo.Mode != osu.OsuModes.Play || InputManager.IsWatching())
        {
            return false;
        }
        int length = message.Length;
        int matches = 0;
        if (KeyBindingLabels == null)
        {
            KeyBindingLabels = new string[9];
            switch (GameContext2.GetPlayMode())
            {
                case PlayModes.Osu:
                    KeyBindingLabels[0] = BindingLocalizer.GetKey(osu.Input.Bindings.OsuLeft).ToString();
                    KeyBindingLabels[1] = BindingLocalizer.GetKey(osu.Input.Bindings.OsuRight).ToString();
                    break;
                case PlayModes.Taiko:
                    KeyBindingLabels[2] = BindingLocalizer.GetKey(osu.Input.Bindings.TaikoInnerLeft).ToString();
                    KeyBindingLabels[3] = BindingLocalizer.GetKey(osu.Input.Bindings.TaikoInnerRight).ToString();
                    KeyBindingLabels[4] = BindingLocalizer.GetKey(osu.Input.Bindings.TaikoOuterLeft).ToString();
                    KeyBindingLabels[5] = BindingLocalizer.GetKey(osu.Input.Bindings.TaikoOuterRight).ToString();
                    break;
                case PlayModes.CatchTheBeat:
                    KeyBindingLabels[6] = BindingLocalizer.GetKey(osu.Input.Bindings.FruitsDash).ToString();
                    KeyBindingLabels[7] = BindingLocalizer.GetKey(osu.Input.Bindings.FruitsLeft).ToString();
                    KeyBindingLabels[8] = BindingLocalizer.GetKey(osu.Input.Bindings.FruitsRight).ToString();
                    break;
            }
        }
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                // Keys compare by their enum name, so only single-letter names such as `Z` can
                // match one character.
                if (char.ToUpper(message[i]).ToString() == KeyBindingLabels[j] || char.IsWhiteSpace(message[i]))
                {
                    matches++;
                    break;
                }
            }
        }
        return length > 4 && matches == length;
    }

    /// <summary>
    /// Writes the on-screen messages to a new file whose name comes from `channelName` (with
    /// invalid filename characters replaced) and the current time. Only the file name depends on
    /// `channelName`; the content always comes from `CurrentMessages`.
    /// </summary>
    private static void SaveLog(string channelName)
    {
        if (!Directory.Exists(StringTable.Get(-1423554660)))
        {
            Directory.CreateDirectory(StringTable.Get(-1423554660));
        }
        string path = string.Format(StringTable.Get(-1423554669), Regex.Replace(channelName, string.Format(StringTable.Get(-1423554614), Regex.Escape(new string(Path.GetInvalidFileNameChars()))), StringTable.Get(-1423690164)), DateTime.Now);
        using (StreamWriter writer = File.CreateText(path))
        {
            string previous = string.Empty;
            foreach (NotificationMessage message in CurrentMessages)
            {
                if (message.Parsed != null)
                {
                    string line = string.Format(StringTable.Get(-1423692171), message.Name, message.Parsed.Input);
                    // Consecutive identical lines are written once. Only messages with parsed text
                    // `Parsed` are saved.
                    if (!(line == previous))
                    {
                        previous = line;
                        writer.WriteLine(previous);
                    }
                }
            }
        }
        // Clicking the notification opens the saved file.
        DebugConsole.ShowNotification(string.Format(Localization.GetString(OsuString.ChatEngine_ExportChat), path), Color.YellowGreen, 3000, new ActionWrapper(() => DisplayInfo.OpenPath(path, null)));
    }

    /// <summary>
    /// Appends one line to the per-channel log. Messages containing a constant substring use a
    /// shorter format without the sender.
    /// </summary>
    private static void AppendLog(string channelName, string message, bool isOutgoing)
    {
        if (!Directory.Exists(StringTable.Get(-1423554660)))
        {
            Directory.CreateDirectory(StringTable.Get(-1423554660));
        }
        string path = string.Format(StringTable.Get(-1423554594), Regex.Replace(channelName, string.Format(StringTable.Get(-1423554614), Regex.Escape(new string(Path.GetInvalidFileNameChars()))), StringTable.Get(-1423690164)));
        string line;
        if (message.Contains(StringTable.Get(-1423555027)))
        {
            line = string.Format(StringTable.Get(-1423555038), DateTime.Now, message);
        }
        else
        {
            line = string.Format(StringTable.Get(-1423555069), DateTime.Now, isOutgoing ? DisplayInfo.LocalUser.GetDisplayName() : channelName, message);
        }
        File.AppendAllText(path, line);
    }

    /// <summary>
    /// Builds three strings: the title (with the version added in play or the editor), the appended
    /// mod labels, and an action word chosen by mode.
    /// </summary>
    internal static string[] GetNowPlayingParts()
    {
        string[] parts = new string[3];
        if (AppState.GetBeatmap() != null)
        {
            parts[0] = AppState.GetBeatmap().Title + (DisplayInfo.Mode == osu.OsuModes.Play || DisplayInfo.Mode == osu.OsuModes.Edit ? StringTable.Get(-1423631700) + AppState.GetBeatmap().Version + StringTable.Get(-1423669871) : string.Empty);
        }
        parts[1] = string.Empty;
        parts[2] = StringTable.Get(-1423554947);
        osu.OsuModes mode = DisplayInfo.Mode;
        if (mode == osu.OsuModes.Edit)
        {
            parts[2] = StringTable.Get(-1423549964);
        }
        else if (mode == osu.OsuModes.Play)
        {
            switch (GameContext2.GetPlayMode())
            {
                case PlayModes.Taiko:
                    parts[1] += StringTable.Get(-1423555000);
                    break;
                case PlayModes.CatchTheBeat:
                    parts[1] += StringTable.Get(-1423554981);
                    break;
                case PlayModes.OsuMania:
                    parts[1] += StringTable.Get(-1423554907);
                    break;
                case PlayModes.Osu:
                    break;
            }
            if (GameContext2.CurrentScore != null)
            {
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Easy) > 0)
                {
                    parts[1] += StringTable.Get(-1423554896);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.NoFail) > 0)
                {
                    parts[1] += StringTable.Get(-1423554939);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Hidden) > 0)
                {
                    parts[1] += StringTable.Get(-1423554924);
                }
                // Some labels exclude each other: `Perfect` hides `SuddenDeath`, `Nightcore` hides
                // `DoubleTime`, and `Cinema` hides `Autoplay`.
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Perfect) > 0)
                {
                    parts[1] += StringTable.Get(-1423554841);
                }
                else if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.SuddenDeath) > 0)
                {
                    parts[1] += StringTable.Get(-1423554825);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.HardRock) > 0)
                {
                    parts[1] += StringTable.Get(-1423554877);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Nightcore) > 0)
                {
                    parts[1] += StringTable.Get(-1423554864);
                }
                else if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.DoubleTime) > 0)
                {
                    parts[1] += StringTable.Get(-1423550146);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.HalfTime) > 0)
                {
                    parts[1] += StringTable.Get(-1423550195);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Flashlight) > 0)
                {
                    parts[1] += StringTable.Get(-1423550182);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.SpunOut) > 0)
                {
                    parts[1] += StringTable.Get(-1423550103);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Cinema) > 0)
                {
                    parts[1] += StringTable.Get(-1423550087);
                }
                else if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Autoplay) > 0)
                {
                    parts[1] += StringTable.Get(-1423550135);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Target) > 0)
                {
                    parts[1] += StringTable.Get(-1423550121);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Relax) > 0)
                {
                    parts[1] += StringTable.Get(-1423550041);
                }
                if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Relax2) > 0)
                {
                    parts[1] += StringTable.Get(-1423550026);
                }
                // For mania the key count from `KeyCountCalculator.GetKeyCount` is appended.
                if (GameContext2.CurrentScore.playMode == PlayModes.OsuMania)
                {
                    int keyCount = KeyCountCalculator.GetKeyCount(AppState.GetBeatmap(), (Mods)GameContext2.CurrentScore.EnabledMods);
                    parts[1] += StringTable.Get(-1423550075) + keyCount.ToString() + StringTable.Get(-1423550054);
                }
            }
            // The action word differs between watching and playing.
            parts[2] = InputManager.IsWatching() ? StringTable.Get(-1423549979) : StringTable.Get(-1423550061);
        }
        return parts;
    }

    /// <summary>
    /// Returns null without a beatmap. When `parts` is missing, it is built here.
    /// </summary>
    internal static string FormatNowPlaying(string[] parts)
    {
        if (AppState.GetBeatmap() == null)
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
        // The link uses the beatmap id `BeatmapId` when positive, else the set id `BeatmapSetId`, else plain
        // title and mods.
        if (AppState.GetBeatmap().BeatmapId > 0)
        {
            link = string.Format(StringTable.Get(-1423550010), new object[] { WebServerAddress.Url, AppState.GetBeatmap().BeatmapSetId, AppState.GetBeatmap().BeatmapId, title, mods });
        }
        else if (AppState.GetBeatmap().BeatmapSetId > 0)
        {
            link = string.Format(StringTable.Get(-1423550402), new object[] { WebServerAddress.Url, AppState.GetBeatmap().BeatmapSetId, title, mods });
        }
        else
        {
            link = title + mods;
        }
        return StringTable.Get(-1423550435) + action + StringTable.Get(-1423690172) + link;
    }

    /// <summary>
    /// Updates presence on every call. With `announce`, the text is sent only when the title
    /// changed or 60000 has passed; `quiet` is not read here.
    /// </summary>
    internal static void UpdateNowPlaying(bool announce, bool quiet)
    {
        if (AppState.GetBeatmap() == null)
        {
            return;
        }
        string[] parts = GetNowPlayingParts();
        LocalPresence.Update(true, parts[2], AppState.GetBeatmap().Checksum, AppState.GetBeatmap().PlayMode, DisplayInfo.Mode == osu.OsuModes.Play ? AppState.GetBeatmap().Version : string.Empty);
        if (announce)
        {
            if (lastNowPlaying != parts[0] || DisplayInfo.Time - lastNowPlayingTime > 60000)
            {
                lastNowPlaying = parts[0];
                SendMessage(FormatNowPlaying(parts), false);
                lastNowPlayingTime = DisplayInfo.Time;
            }
        }
    }

    /// <summary>
    /// Moves to an older entry, storing the current text first. Example: with history [a, b], empty
    /// input and index 0, Up shows a; Up again shows b at index 1. Text typed at index 0 is first
    /// inserted as a new newest entry.
    /// </summary>
    internal static void HistoryUp()
    {
        if (InputHistory.Count == 0)
        {
            return;
        }
        if (InputManager.ChatInput.Text.Length > 0)
        {
            if (historyIndex == 0 && InputManager.ChatInput.Text != InputHistory[historyIndex])
            {
                InputHistory.Insert(historyIndex, InputManager.ChatInput.Text);
            }
            else
            {
                InputHistory[historyIndex] = InputManager.ChatInput.Text;
            }
        }
        else
        {
            // With empty input, the step starts one lower, so the first Up from an empty line
            // lands on index 0.
            historyIndex = Math.Max(-1, historyIndex - 1);
        }
        historyIndex = Math.Max(0, Math.Min(InputHistory.Count - 1, historyIndex + 1));
        if (historyIndex >= InputHistory.Count)
        {
            return;
        }
        if (InputHistory[historyIndex] != InputManager.ChatInput.Text)
        {
            InputManager.SetChatText(InputHistory[historyIndex], false);
        }
    }

    /// <summary>
    /// Moves to a newer entry, storing the edited text first. At index 0 it clears the input.
    /// </summary>
    internal static void HistoryDown()
    {
        if (InputManager.ChatInput.Text.Length > 0)
        {
            if (historyIndex == 0 && (InputHistory.Count == 0 || InputManager.ChatInput.Text != InputHistory[historyIndex]))
            {
                InputHistory.Insert(historyIndex, InputManager.ChatInput.Text);
            }
            else
            {
                InputHistory[historyIndex] = InputManager.ChatInput.Text;
            }
        }
        if (historyIndex == 0)
        {
            InputManager.SetChatText(string.Empty, false);
            return;
        }
        historyIndex = Math.Max(0, historyIndex - 1);
        if (historyIndex >= InputHistory.Count)
        {
            return;
        }
        if (InputHistory[historyIndex] != InputManager.ChatInput.Text)
        {
            InputManager.SetChatText(InputHistory[historyIndex], false);
        }
    }

    /// <summary>
    /// Adds a placeholder user for an unknown id and requests stats if the id is a friend's, all
    /// under the user-list lock.
    /// </summary>
    public static void AddUser(int userId)
    {
        lock (EventBus.Users)
        {
            OnlineUser user = EventBus.FindUser(userId, false);
            if (user == null)
            {
                EventBus.AddUser(user = new OnlineUser(userId, null));
            }
            if (FriendIds.Contains(user.Id))
            {
                user.SetStatsPending(true, false);
            }
        }
    }

    public static void AddUser(UserStatsPayload stats)
    {
        // The request tracker is notified first; then the known user is updated, or a new one is
        // added from the payload.
        UserStatsRequests.OnStats(stats);
        lock (EventBus.Users)
        {
            OnlineUser user = EventBus.FindUser(stats.acwo, true);
            if (user != null)
            {
                user.UpdateStats(stats);
                return;
            }
            EventBus.AddUser(new OnlineUser(stats));
        }
    }

    /// <summary>
    /// Handles a friend coming online. If an offline notice for them is still pending, it is
    /// cancelled instead of announcing them online.
    /// </summary>
    public static void OnFriendOnline(OnlineUser user)
    {
        if (FriendIds.Contains(user.Id))
        {
            user.IsFriend = true;
            friendsOnlineTime = DisplayInfo.Time;
            if (friendsOffline.Contains(user.GetDisplayName()))
            {
                friendsOffline.Remove(user.GetDisplayName());
                return;
            }
            if (!friendsOnline.Contains(user.GetDisplayName()))
            {
                friendsOnline.Add(user.GetDisplayName());
            }
        }
    }

    /// <summary>
    /// Presence for unknown users is ignored.
    /// </summary>
    public static void UpdateUserPresence(UserStatusPayload presence)
    {
        OnlineUser user = EventBus.FindUser(presence.mpc, true);
        if (user != null)
        {
            user.UpdatePresence(presence);
        }
    }

    public static void OnUserQuit(int userId, QuitState state)
    {
        OnlineUser user = EventBus.FindUser(userId, false);
        if (user != null)
        {
            switch (state)
            {
                // `IrcRemaining` and `OsuRemaining` only set `InGame`; `Gone` removes the user.
                case QuitState.IrcRemaining:
                    user.InGame = false;
                    break;
                case QuitState.OsuRemaining:
                    user.InGame = true;
                    break;
                case QuitState.Gone:
                    if (user.IsFriend)
                    {
                        friendsOfflineTime = DisplayInfo.Time;
                        if (friendsOnline.Contains(user.GetDisplayName()))
                        {
                            friendsOnline.Remove(user.GetDisplayName());
                        }
                        if (!friendsOffline.Contains(user.GetDisplayName()))
                        {
                            friendsOffline.Add(user.GetDisplayName());
                        }
                    }
                    if (user.Sprites != null)
                    {
                        foreach (Sprite sprite in user.Sprites)
                        {
                            // Panels fade out over 500 when `IsListed` is set; otherwise they vanish at
                            // once.
                            if (user.IsListed)
                            {
                                sprite.FadeOut(500, EasingType.None, 0);
                            }
                            else
                            {
                                sprite.Alpha = 0f;
                            }
                            sprite.AlwaysDraw = false;
                        }
                    }
                    EventBus.RemoveUser(user);
                    break;
            }
            // When the departing user is `SpectatorSession.Target`, `SpectatorSession.Stop(true)` runs under the `SpectatorSession.Lock` lock.
            if (state == QuitState.Gone || state == QuitState.IrcRemaining)
            {
                if (SpectatorSession.Target == user)
                {
                    lock (SpectatorSession.Lock)
                    {
                        SpectatorSession.Stop(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Empties the user list and its panels and resets the counters, so the next extended frame
    /// rebuilds.
    /// </summary>
    public static void ClearUsers()
    {
        userListScroll.ClearContent(true, true);
        lock (EventBus.Users)
        {
            EventBus.Users.Clear();
        }
        EventBus.GoneCount = 0;
        EventBus.PendingStats.Clear();
        lastUserListUpdate = 0;
    }

    /// <summary>
    /// Removes the two special channels. The loop runs over a copy, so `ChannelList` can change
    /// during it.
    /// </summary>
    public static void RemoveSpecialChannels()
    {
        ReportEntry[] channels = new ReportEntry[ChannelList.Count];
        ChannelList.CopyTo(channels, 0);
        for (int i = channels.Length - 1; i >= 0; i--)
        {
            ReportEntry channel = channels[i];
            if (channel.Name == StringTable.Get(-1423578420) || channel.Name == StringTable.Get(-1423574225))
            {
                ChannelTabs.Remove(channel);
                ChannelList.Remove(channel);
            }
        }
    }

    /// <summary>
    /// Only ids not yet in `FriendIds` trigger `OnFriendOnline`, and only for users already known.
    /// </summary>
    public static void AddFriends(List<int> ids)
    {
        lock (EventBus.Users)
        {
            foreach (int id in ids)
            {
                if (FriendIds.Add(id))
                {
                    OnlineUser user = EventBus.FindUser(id, true);
                    if (user != null)
                    {
                        OnFriendOnline(user);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the list from the setting: space-separated words, skipping empty pieces and
    /// repeats.
    /// </summary>
    public static void LoadHighlightWords()
    {
        highlightWords.Clear();
        foreach (string word in ApiConstants.HighlightWords.Value.Split(new char[] { ' ' }))
        {
            if (word.Length > 0 && !highlightWords.Contains(word))
            {
                highlightWords.Add(word);
            }
        }
    }

    /// <summary>
    /// Entries have the form "name@scopes" and are separated by spaces, with a default scope when
    /// '@' is missing. Names are lower-cased into each matching list once.
    /// </summary>
    public static void LoadIgnoreList()
    {
        ignoredInChannels.Clear();
        ignoredHighlights.Clear();
        ignoredPrivate.Clear();
        foreach (string entry in ApiConstants.IgnoreList.Value.Split(new char[] { ' ' }))
        {
            if (entry.Length != 0)
            {
                string[] parts = entry.Split(new char[] { '@' });
                if (parts.Length < 2)
                {
                    parts = new string[] { parts[0], StringTable.Get(-1423555882) };
                }
                parts[0] = parts[0].ToLower();
                if (parts[1].Contains(StringTable.Get(-1423554765)) && !ignoredInChannels.Contains(parts[0]))
                {
                    ignoredInChannels.Add(parts[0].ToLower());
                }
                if (parts[1].Contains(StringTable.Get(-1423631754)) && !ignoredHighlights.Contains(parts[0]))
                {
                    ignoredHighlights.Add(parts[0].ToLower());
                }
                if (parts[1].Contains(StringTable.Get(-1423631707)) && !ignoredPrivate.Contains(parts[0]))
                {
                    ignoredPrivate.Add(parts[0].ToLower());
                }
            }
        }
    }

    /// <summary>
    /// Reloads the highlight words, `HiddenChannelNames` from the channel setting, and the ignore
    /// lists.
    /// </summary>
    public static void LoadSettings()
    {
        LoadHighlightWords();
        HiddenChannelNames.Clear();
        foreach (string name in ApiConstants.ChatChannels.Value.Split(new char[] { ' ' }))
        {
            if (name.Length > 0 && !HiddenChannelNames.Contains(name))
            {
                HiddenChannelNames.Add(name);
            }
        }
        LoadIgnoreList();
    }

    protected override void Dispose(bool disposing)
    {
        searchBox?.Dispose();
        chatScroll.Dispose();
        userListScroll.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Resizes the backgrounds, the ticker bounds and the tab rows for the window, then rebuilds
    /// the chat layout. Example: 1280 pixels with a ratio of 2 gives 1280 / 148 ≈ 8.6, so 8 tabs
    /// per row.
    /// </summary>
    internal static void UpdateLayout()
    {
        inputBackground.VectorScale = new Vector2(DisplayInfo.Area.GetWidth() * 1.6f, 22f);
        ChannelTabs.SetTabsPerRow((int)(DisplayInfo.Area.WidthPixels / (74f * DisplayInfo.Area.GetRatio())));
        userListBackground.VectorScale = new Vector2(DisplayInfo.Area.GetWidth(), 320f) * 1.6f;
        NowPlayingLabel.TextBounds = new Vector2(DisplayInfo.Area.GetWidth(), 13.5f);
        chatBackground.VectorScale = new Vector2(DisplayInfo.Area.GetWidth(), 160f) * 1.6f;
        RefreshChat();
    }

    /// <summary>
    /// Orders tabs with those named in `HiddenChannelNames` first, matched by label, and the rest
    /// after them in their current order.
    /// </summary>
    internal static void SortChannelTabs()
    {
        List<LabeledButton> tabs = new List<LabeledButton>();
        foreach (string name in HiddenChannelNames)
        {
            LabeledButton tab = ChannelTabs.Tabs.Find(t => t.Label.GetText() == name);
            if (tab != null)
            {
                tabs.Add(tab);
            }
        }
        foreach (LabeledButton tab in ChannelTabs.Tabs)
        {
            if (!tabs.Contains(tab))
            {
                tabs.Add(tab);
            }
        }
        ChannelTabs.Tabs = tabs;
        ChannelTabs.Layout();
    }

    /// <summary>
    /// Removes a user's messages from every channel. The list on screen goes through
    /// `RemoveMessage` to keep the layout right, and the index steps back to recheck the slot that
    /// moved up.
    /// </summary>
    internal static void RemoveMessagesFrom(int userId)
    {
        foreach (ReportEntry channel in ChannelList)
        {
            if (channel.messages == CurrentMessages)
            {
                for (int index = 0; index < CurrentMessages.Count; index++)
                {
                    NotificationMessage message = CurrentMessages[index];
                    if (message.Sender != null && message.Sender.Id == userId)
                    {
                        RemoveMessage(index);
                        index--;
                    }
                }
            }
            else
            {
                channel.messages.RemoveAll(message => message.Sender != null && message.Sender.Id == userId);
            }
        }
    }

    /// <summary>
    /// Turns a queued chat message into a stored line. It applies filters and ignore checks, finds
    /// or creates the channel, formats the text, picks a colour and raises `MessageReceived`.
    /// `ProcessPendingActions` runs it once per frame.
    /// </summary>
    private static void DeliverMessage(ChatMessage message, bool isOutgoing, bool allowHighlight)
    {
        string channelName = message.Target;
        string senderName = isOutgoing ? DisplayInfo.LocalUser.GetDisplayName() : message.Sender.ToString();
        string text = message.Text;
        string displayName = senderName;
        if (text.Length == 0)
        {
            return;
        }
        if (ApiConstants.ChatFilter)
        {
            text = WordFilter.Apply(text);
        }
        // Every character above '~' is replaced by a space wherever it occurs, and the message is
        // dropped when more than half of it was replaced. "héllo" loses 1 of 5 characters and is
        // kept as "h llo".
        if (ApiConstants.ChatRemoveForeign)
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
        if (channelName == StringTable.Get(-1423574225) && !ApiConstants.ShowSpectatorChat && SpectatorSession.Target == null)
        {
            return;
        }
        OnlineUser sender = null;
        if (!isOutgoing)
        {
            sender = EventBus.FindUser(message.SenderId, true);
            // Incoming messages from ignored names are dropped by type: public ones against one
            // list, private ones against another.
            if (!message.IsPrivate() && ignoredInChannels.Contains(senderName.ToLower().Replace(' ', '_')))
            {
                return;
            }
            if (message.IsPrivate() && ignoredPrivate.Contains(senderName.ToLower().Replace(' ', '_')))
            {
                return;
            }
        }
        ReportEntry channel = null;
        if (message.IsPrivate())
        {
            // A private chat is keyed by the other party: the target when outgoing, the sender
            // when incoming. A missing chat is created and locked.
            string privateChannelName = isOutgoing ? channelName : senderName;
            channel = ChannelList.Find(c => c.Name == privateChannelName);
            if (channel == null)
            {
                channel = AddChannel(privateChannelName, true, false);
                channel.SetLocked(true);
            }
        }
        else
        {
            channel = ChannelList.Find(c => c.Name == channelName);
        }
        // Public messages to unknown channels are dropped.
        if (channel == null)
        {
            return;
        }
        ChannelTabs.MarkUnread(channel);
        // Private messages from one special sender bring their channel into view.
        if (message.IsPrivate() && senderName == StringTable.Get(-1423552835))
        {
            ShowChannel(channel);
        }
        // Text that starts with the action prefix and is at least 8 long loses that prefix and the
        // surrounding control character 1, and is marked as an action. Any other text containing
        // that character, or starting with '/', is dropped.
        if (text.StartsWith(StringTable.Get(-1423574844)) && text.Length >= 8)
        {
            text = text.Substring(StringTable.Get(-1423574844).Length).Trim(new char[] { '\u0001' });
            displayName = StringTable.Get(-1423695636) + displayName;
            isAction = true;
        }
        else
        {
            if (text.IndexOf('\u0001') >= 0 || text.IndexOf('/') == 0)
            {
                return;
            }
            displayName += StringTable.Get(-1423683497);
        }
        MessageParse formatted;
        try
        {
            formatted = TextMarkup.Parse(text, 0, emojiWidth);
            // Fragments starting with a constant marker are removed when the channel named by
            // their text from index 11 on is unknown.
            formatted.FeedBackPair.RemoveAll(fragment => fragment.Text.StartsWith(StringTable.Get(-1423552849)) && ChannelList.Find(c => c.Name == fragment.Text.Substring(11)) == null);
        }
        catch
        {
            // A parse failure stores empty text.
            formatted = new MessageParse(string.Empty);
        }
        text = formatted.Output;
        List<NotificationMessage> messages = channel.messages;
        // Display names get a time prefix.
        displayName = DateTime.Now.ToString(StringTable.Get(-1423650179)) + StringTable.Get(-1423690172) + displayName;
        if (message.IsPrivate() && !isOutgoing)
        {
            if (!IsChatVisible() && ApiConstants.PrivateMessageNotify)
            {
                DebugConsole.ShowNotification(string.Format(Localization.GetString(OsuString.ChatEngine_PrivateMessageReceived), senderName), Color.DarkOrchid, 6000, new ActionWrapper(() =>
                {
                    if (sender != null)
                    {
                        OpenPrivateChat(sender);
                        OpenChat();
                    }
                }));
            }
            if (!DisplayInfo.Host.IsFocused() || DisplayInfo.PlayfieldHidden)
            {
                DisplayInfo.RequestAttention();
            }
            lastPrivateMessageSender = message.Sender.ToString();
        }
        // Highlighting is turned off only for actions that start with one constant string and
        // contain another, unless actions are allowed to highlight.
        allowHighlight &= ApiConstants.HighlightActions.Value || !isAction || !text.StartsWith(StringTable.Get(-1423552883)) || !text.Contains(StringTable.Get(-1423647377));
        Color colour;
        // The colour comes from the first matching rule: own messages, highlights, one special
        // sender, actions, private messages, unknown senders, then sender rights bits 16, 2, 8 and
        // `Supporter`. Example: rights 18 take the bit-16 colour.
        if (senderName == DisplayInfo.LocalUser.GetDisplayName() || senderName == DisplayInfo.LocalUser.ChatName)
        {
            colour = Color.White;
        }
        else if (allowHighlight && channelName != StringTable.Get(-1423552893) && !message.IsPrivate() && !isOutgoing && !ignoredHighlights.Contains(senderName.ToLower().Replace(' ', '_')) && ContainsHighlight(text))
        {
            colour = Color.YellowGreen;
            if (ApiConstants.HighlightNotify)
            {
                if (!IsChatVisible())
                {
                    DebugConsole.ShowNotification(string.Format(Localization.GetString(OsuString.ChatEngine_Mention), message.Sender), Color.DarkOrchid, 6000, new ActionWrapper(() =>
                    {
                        if (channel != null)
                        {
                            ChannelTabs.Select(channel);
                            OpenChat();
                        }
                    }));
                }
                if (!DisplayInfo.Host.IsFocused() || DisplayInfo.PlayfieldHidden)
                {
                    DisplayInfo.RequestAttention();
                }
            }
            // A copy goes to the locked highlight channel, prefixed with the source channel. That
            // channel is excluded from highlighting above, so the copy does not highlight again.
            ReportEntry highlights = AddChannel(StringTable.Get(-1423552893), true, false);
            highlights.SetLocked(true);
            ChannelTabs.MarkUnread(highlights);
            ChatMessage highlight = new ChatMessage(message.Sender, StringTable.Get(-1423552893), channelName + StringTable.Get(-1423690172) + text);
            highlight.SenderId = message.SenderId;
            QueueMessage(highlight, false, true);
        }
        else if (senderName == StringTable.Get(-1423552835))
        {
            colour = new Color(250, 129, 198);
        }
        else if (isAction)
        {
            colour = Color.White;
        }
        else if (message.IsPrivate())
        {
            colour = new Color(89, 116, 255);
        }
        else if (sender == null)
        {
            colour = new Color(255, 240, 154);
        }
        else if (((int)sender.Rights & 16) > 0)
        {
            colour = new Color(116, 208, 255);
        }
        else if (((int)sender.Rights & 2) > 0)
        {
            colour = Color.OrangeRed;
        }
        else if (((int)sender.Rights & 8) > 0)
        {
            colour = new Color(183, 232, 255);
        }
        else if (((int)sender.Rights & (int)UserRights.Supporter) > 0)
        {
            colour = new Color(255, 223, 46);
        }
        else
        {
            colour = new Color(255, 240, 154);
        }
        // Unknown senders get a new `OnlineUser` built from their name, and outgoing lines use the
        // local user.
        NotificationMessage entry = new NotificationMessage(sender ?? (isOutgoing ? DisplayInfo.LocalUser : new OnlineUser(senderName)), displayName, text, colour) { Parsed = formatted };
        messages.Add(entry);
        // Subscribers get a clone, not the stored entry.
        MessageReceived?.Invoke(channelName, message.SenderId, (NotificationMessage)entry.Clone());
        // Incoming private messages are logged with the raw `Text` text, not the filtered text
        // shown in chat.
        if (ApiConstants.LogPrivateMessages && senderName != StringTable.Get(-1423552835) && message.IsPrivate() && !isOutgoing)
        {
            AppendLog(senderName, message.Text, false);
        }
    }
}
