using osu;

internal static partial class DisplayInfo
{
    /// <summary>The logged-in user; a user with no id before the login.</summary>
    internal static OnlineUser LocalUser = new OnlineUser();

    /// <summary>The chat overlay, when one is shown.</summary>
    internal static ChatOverlay Chat;

    /// <summary>A white texture of one pixel, stretched into bars and backgrounds.</summary>
    internal static readonly Texture WhitePixel = new Texture("white", 1, 1);

    internal static void SetMode(OsuModes mode, bool force, int delay) => SetGameMode(mode, force, delay);
}
