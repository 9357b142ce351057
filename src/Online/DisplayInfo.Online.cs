internal static partial class DisplayInfo
{
    /// <summary>The logged-in user; a user with no id before the login.</summary>
    internal static OnlineUser LocalUser = new OnlineUser();

    /// <summary>The chat overlay, when one is shown.</summary>
    internal static ChatOverlay Chat;
}
