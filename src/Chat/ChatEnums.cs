using System;

/// <summary>How much of the chat shows: nothing, the chat, or the chat with the online users.</summary>
internal enum ChatDisplayMode
{
    Hidden,
    Visible,
    Extended
}

/// <summary>Which users the online-users panel lists.</summary>
internal enum UserListFilter
{
    All,
    Friends,
    Near,
    Country
}

/// <summary>The order of the online-users panel; the world map shows them on a map instead.</summary>
internal enum UserListSort
{
    Name,
    Rank,
    Country,
    Timezone,
    WorldMap
}

/// <summary>Whose presence the server sends unasked.</summary>
internal enum PresenceFilter
{
    None,
    All,
    Friends
}

/// <summary>What is left of a user who quit: the chat-only client, the game client, or nothing.</summary>
internal enum QuitState
{
    IrcRemaining,
    OsuRemaining,
    Gone
}

/// <summary>Where the multiplayer session is.</summary>
internal enum MultiplayerState
{
    None,
    Playing,
    Menu,
    Match
}

/// <summary>What a web link opened in the game points at.</summary>
internal enum WebLinkKind
{
    Beatmap,
    Set,
    Topic,
    Post
}

/// <summary>A user's rights, as bits; the chat colours names by them.</summary>
[Flags]
internal enum UserRights
{
    Supporter = 4
}
