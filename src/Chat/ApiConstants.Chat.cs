/// <summary>The chat's settings.</summary>
internal static partial class ApiConstants
{
    /// <summary>
    /// Each setting is created with the name it is kept under and the value it holds until set.
    /// </summary>
    internal static readonly Bindable<UserListFilter> UserFilter = new Bindable<UserListFilter>("UserFilter", UserListFilter.All);
    internal static readonly Bindable<UserListSort> UserSortMode = new Bindable<UserListSort>("UserSortMode", UserListSort.Rank);
    /// <summary>
    /// The string settings all start empty.
    /// </summary>
    internal static readonly Bindable<string> ChatLastChannel = new Bindable<string>("ChatLastChannel", string.Empty);
    internal static readonly Bindable<string> ChatChannels = new Bindable<string>("ChatChannels", string.Empty);
    internal static readonly Bindable<string> HighlightWords = new Bindable<string>("HighlightWords", string.Empty);
    internal static readonly Bindable<string> IgnoreList = new Bindable<string>("IgnoreList", string.Empty);
    /// <summary>
    /// Of these switches, only AutoChatHide, NotifyFriends, PrivateMessageNotify and
    /// HighlightNotify start on.
    /// </summary>
    internal static readonly BindableBool ChatFilter = new BindableBool("ChatFilter", false);
    internal static readonly BindableBool ChatRemoveForeign = new BindableBool("ChatRemoveForeign", false);
    internal static readonly BindableBool Ticker = new BindableBool("Ticker", false);
    internal static readonly BindableBool AutoChatHide = new BindableBool("AutoChatHide", true);
    internal static readonly BindableBool ShowSpectatorChat = new BindableBool("ShowSpectatorChat", false);
    internal static readonly BindableBool NotifyFriends = new BindableBool("NotifyFriends", true);
    internal static readonly BindableBool ChatDuringPlay = new BindableBool("ChatDuringPlay", false);
    internal static readonly BindableBool LogPrivateMessages = new BindableBool("LogPrivateMessages", false);
    internal static readonly BindableBool PrivateMessageNotify = new BindableBool("PrivateMessageNotify", true);
    internal static readonly BindableBool HighlightNotify = new BindableBool("HighlightNotify", true);
    internal static readonly BindableBool ChatRightToLeft = new BindableBool("ChatRightToLeft", false);
    internal static readonly BindableBool HighlightActions = new BindableBool("HighlightActions", false);
    internal static readonly BindableBool BlockNonFriendPM = new BindableBool("BlockNonFriendPM", false);

    /// <summary>
    /// Hands each chat setting to Keep along with the settings file, the strings first and then the
    /// switches. UserFilter and UserSortMode are not passed here. A setting added above reaches
    /// Keep only if it is also listed in one of these two arrays.
    /// </summary>
    private static void KeepChat(SettingsFile settings)
    {
        foreach (Bindable<string> setting in new[] { ChatLastChannel, ChatChannels, HighlightWords, IgnoreList })
            Keep(settings, setting);
        foreach (BindableBool setting in new[] { ChatFilter, ChatRemoveForeign, Ticker, AutoChatHide, ShowSpectatorChat, NotifyFriends, ChatDuringPlay, LogPrivateMessages, PrivateMessageNotify, HighlightNotify, ChatRightToLeft, HighlightActions, BlockNonFriendPM })
            Keep(settings, setting);
    }
}
