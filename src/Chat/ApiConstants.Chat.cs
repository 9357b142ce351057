/// <summary>The chat's settings.</summary>
internal static partial class ApiConstants
{
    internal static readonly Bindable<UserListFilter> abrg = new Bindable<UserListFilter>("UserFilter", UserListFilter.All);
    internal static readonly Bindable<UserListSort> abrh = new Bindable<UserListSort>("UserSortMode", UserListSort.Rank);
    internal static readonly Bindable<string> abqs = new Bindable<string>("ChatLastChannel", string.Empty);
    internal static readonly Bindable<string> abqr = new Bindable<string>("ChatChannels", string.Empty);
    internal static readonly Bindable<string> abqx = new Bindable<string>("HighlightWords", string.Empty);
    internal static readonly Bindable<string> abqy = new Bindable<string>("IgnoreList", string.Empty);
    internal static readonly BindableBool abmq = new BindableBool("ChatFilter", false);
    internal static readonly BindableBool abmt = new BindableBool("ChatRemoveForeign", false);
    internal static readonly BindableBool abot = new BindableBool("Ticker", false);
    internal static readonly BindableBool abmi = new BindableBool("AutoChatHide", true);
    internal static readonly BindableBool abol = new BindableBool("ShowSpectatorChat", false);
    internal static readonly BindableBool abod = new BindableBool("NotifyFriends", true);
    internal static readonly BindableBool abog = new BindableBool("ChatDuringPlay", false);
    internal static readonly BindableBool abnw = new BindableBool("LogPrivateMessages", false);
    internal static readonly BindableBool abms = new BindableBool("PrivateMessageNotify", true);
    internal static readonly BindableBool abmr = new BindableBool("HighlightNotify", true);
    internal static readonly BindableBool abro = new BindableBool("ChatRightToLeft", false);
    internal static readonly BindableBool absb = new BindableBool("HighlightActions", false);
    internal static readonly BindableBool abme = new BindableBool("BlockNonFriendPM", false);

    internal static Bindable<string> abre => Credentials.UserName;
    internal static Credentials abrb => Credentials;

    private static void KeepChat(SettingsFile settings)
    {
        foreach (Bindable<string> setting in new[] { abqs, abqr, abqx, abqy })
            Keep(settings, setting);
        foreach (BindableBool setting in new[] { abmq, abmt, abot, abmi, abol, abod, abog, abnw, abms, abmr, abro, absb, abme })
            Keep(settings, setting);
    }
}
