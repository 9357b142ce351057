using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A user as the chat sees them: what the server's stats and presence tell, whether they are a friend, and the panel
/// the online-users list shows for them.
/// </summary>
internal partial class OnlineUser
{
    /// <summary>The name of a user whose name has not come yet.</summary>
    internal static readonly string PlaceholderName = string.Empty;

    internal UserRights Rights;
    internal PlayModes PlayMode;
    internal int TimeZone;
    internal float Longitude;
    internal float Latitude;
    internal string Status = string.Empty;

    /// <summary>A friend of the local user.</summary>
    internal bool IsFriend;

    /// <summary>On the game client, not only the chat.</summary>
    internal bool InGame = true;

    /// <summary>Its stats have come.</summary>
    internal bool HasStats;

    /// <summary>Still online.</summary>
    internal bool Online = true;

    /// <summary>The background of its panel in the online-users list.</summary>
    internal Sprite Panel;
    internal SpriteContainer PanelContainer;

    internal OnlineUser()
    {
    }

    internal OnlineUser(string name) : this(0, name)
    {
    }

    internal OnlineUser(int id, string name)
    {
        Id = id;
        Name = name ?? PlaceholderName;
    }

    internal OnlineUser(UserStatsPayload stats) : this(stats.acwo, stats.Name)
    {
        UpdateStats(stats);
    }

    /// <summary>The panel fades out when it is shown in a list.</summary>
    internal bool IsListed => PanelContainer != null;

    /// <summary>The name as typed in chat: spaces as underscores.</summary>
    internal string ChatName => GetDisplayName().Replace(' ', '_');

    /// <summary>Places its list panel (a background under <see cref="ShowPanel"/>'s sprites) at <paramref name="position"/>; true when the panel was made now.</summary>
    internal bool PlacePanel(Vector2 position, bool large, int index)
    {
        bool made = Panel == null;
        if (made)
        {
            ShowPanel(position, large, index);
            Sprites.Insert(0, Panel = new Sprite(DisplayInfo.WhitePixel, position, 0.95f, true, new Color(40, 40, 80, 220)) { VectorScale = new Vector2(200, 48) * Drawable2.TextureDensity });
        }
        Vector2 move = position - Panel.Position;
        foreach (Sprite sprite in Sprites)
            sprite.Position = sprite.InitialPosition = sprite.Position + move;
        return made;
    }

    internal void UpdateStats(UserStatsPayload stats)
    {
        Name = stats.Name ?? Name;
        Country = stats.Country;
        Rights = stats.Rights;
        PlayMode = stats.PlayMode;
        Rank = stats.Rank;
        TimeZone = stats.TimeZone;
        Longitude = stats.Longitude;
        Latitude = stats.Latitude;
        HasStats = true;
        SetStatsPending(false, true);
        Refresh();
    }

    internal void UpdatePresence(UserStatusPayload presence)
    {
        Status = presence.Status;
        PlayMode = presence.PlayMode;
        Refresh();
    }

    /// <summary>Marks its stats as asked for and not yet come, or (<paramref name="answered"/>) as come.</summary>
    internal void SetStatsPending(bool pending, bool answered)
    {
        lock (EventBus.PendingStats)
        {
            if (pending && !answered)
                EventBus.PendingStats.Add(Id);
            else
                EventBus.PendingStats.Remove(Id);
        }
    }

    public override string ToString() => GetDisplayName();
}
