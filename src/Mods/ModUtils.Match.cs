using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal static partial class ModUtils
{
    internal static Mods ModStatus { get => ActiveMods; set => ActiveMods = value; }

    /// <summary>The mods the match room offers and shows, in their order.</summary>
    internal static readonly Mods[] MatchMods = { Mods.Easy, Mods.NoFail, Mods.HalfTime, Mods.HardRock, Mods.SuddenDeath, Mods.DoubleTime, Mods.Hidden, Mods.Flashlight };

    /// <summary>One icon a mod of <paramref name="mods"/>, left to right from <paramref name="position"/>, each tagged <paramref name="tag"/>.</summary>
    internal static List<Sprite> CreateModSprites(Mods mods, Vector2 position, float scale, string tag)
    {
        List<Sprite> sprites = new List<Sprite>();
        foreach (Mods mod in MatchMods)
        {
            if ((mods & mod) == 0)
                continue;
            Sprite icon = new Sprite(TextureLoader.Load("selection-mod-" + mod.ToString().ToLowerInvariant(), TextureKind.Skin, null), Anchor.TopLeft, Origins.Centre, Alignment.Default,
                position + new Vector2(sprites.Count * 20 * scale, 0), 0.95f, true, Color.White, tag);
            icon.Scale = scale;
            icon.FadeIn(200, EasingType.None, 0);
            sprites.Add(icon);
        }
        return sprites;
    }
}
