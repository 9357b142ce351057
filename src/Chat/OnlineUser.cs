using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A user the server tells of: name and id, what the server's stats and presence say of them, whether they are a
/// friend, and the panel the online-users list shows for them.
/// </summary>
internal partial class OnlineUser
{
    /// <summary>The name shown for a user whose name has not come yet.</summary>
    internal const string PlaceholderName = "...";

    internal int Id;
    internal string Name;
    internal string Country;
    internal bjy Rights;
    internal PlayModes PlayMode;
    internal int Rank;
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

    internal Sprite Panel;
    internal SpriteContainer PanelContainer;
    internal List<Sprite> Sprites;
    private TextSprite details;

    internal OnlineUser(string name) : this(0, name)
    {
    }

    internal OnlineUser(int id, string name)
    {
        Id = id;
        Name = name;
    }

    internal OnlineUser(bzw stats) : this(stats.acwo, stats.Name)
    {
        UpdateStats(stats);
    }

    internal static string qyp => PlaceholderName;
    internal int qxg => Id;
    internal string qxo => Country;
    internal string qyt => Country;
    internal bjy qxq => Rights;
    internal PlayModes qxs => PlayMode;
    internal int qxt => Rank;
    internal IComparable qyk => TimeZone;
    internal float qyr => Longitude;
    internal float qys => Latitude;
    internal bool qxj { get => IsFriend; set => IsFriend = value; }
    internal bool qxk { get => InGame; set => InGame = value; }
    internal bool qyq => HasStats;
    internal bool qyv => Online;
    internal Sprite qxy => Panel;
    internal SpriteContainer qyb { set => PanelContainer = value; }
    internal List<Sprite> qye => Sprites;

    /// <summary>The panel fades out when it is shown in a list.</summary>
    internal bool qyl => PanelContainer != null;

    internal string GetDisplayName() => Name ?? PlaceholderName;
    internal string qyx() => GetDisplayName();

    /// <summary>The name as typed in chat: spaces as underscores.</summary>
    internal string qxi => GetDisplayName().Replace(' ', '_');

    /// <summary>Places its panel at <paramref name="position"/>, with the rank and country line if <paramref name="details"/>; true when the panel was made now.</summary>
    internal bool ShowPanel(Vector2 position, bool details, int index)
    {
        bool made = Panel == null;
        if (made)
        {
            Panel = new Sprite(DisplayInfo.WhitePixel, position, 0.96f, true, new Color(40, 40, 80, 220)) { VectorScale = new Vector2(200, 48) * Drawable2.TextureDensity };
            Sprites = new List<Sprite> { Panel, new TextSprite(GetDisplayName(), 12, position + new Vector2(4, 2), 0.97f, true, Color.White) };
            if (details)
                Sprites.Add(this.details = new TextSprite(string.Empty, 9, position + new Vector2(4, 24), 0.97f, true, Color.LightGray));
        }
        Vector2 move = position - Panel.Position;
        foreach (Sprite sprite in Sprites)
            sprite.Position = sprite.InitialPosition = sprite.Position + move;
        UpdatePanel();
        return made;
    }

    internal bool qzk(Vector2 position, bool details, int index) => ShowPanel(position, details, index);

    private void UpdatePanel()
    {
        (Sprites?[1] as TextSprite)?.SetText(GetDisplayName());
        details?.SetText(HasStats ? "#" + Rank + " " + Country + " " + Status : string.Empty);
    }

    internal void UpdateStats(bzw stats)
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
        UpdatePanel();
    }

    internal void qzf(bzw stats) => UpdateStats(stats);

    internal void UpdatePresence(adp presence)
    {
        Status = presence.Status;
        PlayMode = presence.PlayMode;
        UpdatePanel();
    }

    internal void qzg(adp presence) => UpdatePresence(presence);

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

    internal void qzx(bool pending, bool answered) => SetStatsPending(pending, answered);

    public override string ToString() => GetDisplayName();
}
