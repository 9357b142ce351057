using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>A user of the game server, as its presence and stats tell; the local user shows it in a panel.</summary>
internal partial class OnlineUser
{
    public int Id;
    public string Name = string.Empty;
    public int Rank;
    public int Country;
    public float Accuracy;
    public int PlayCount;

    internal readonly List<Sprite> Sprites = new List<Sprite>();
    private TextSprite panelName;
    private TextSprite panelInfo;

    internal string GetDisplayName() => Name;

    /// <summary>Builds the user's panel at <paramref name="position"/>: the name over the rank and accuracy.</summary>
    internal void ShowPanel(Vector2 position, bool large, int depth)
    {
        Sprites.Clear();
        Sprites.Add(panelName = new TextSprite(string.Empty, large ? 20 : 16, position, 0.96f, true, Color.White));
        Sprites.Add(panelInfo = new TextSprite(string.Empty, 12, position + new Vector2(0, 20), 0.96f, true, Color.LightGray));
        Refresh();
    }

    /// <summary>Shows the user's present name and stats in the panel.</summary>
    internal void Refresh()
    {
        panelName?.SetText(Name);
        panelInfo?.SetText("#" + Rank + " " + Accuracy.ToString("0.00") + "%");
    }
}
