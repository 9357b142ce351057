using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

/// <summary>
/// The drum mode's animated HUD figure: it idles, plays along, cheers in highlight sections, and celebrates a
/// milestone for a moment before going back to what it was doing.
/// </summary>
internal sealed class GameplayHud
{
    internal readonly SpriteContainer Layer = new SpriteContainer(true);
    private Sprite figure;
    private HudState lasting = HudState.Idle;
    private int momentEnds;

    internal HudState State { get; private set; } = HudState.Idle;

    internal void Load()
    {
        figure = new Sprite(TextureLoader.Load("hud-figure", TextureKind.Skin, null), Anchor.TopLeft, Origins.TopLeft, Alignment.Default, Vector2.Zero, 0.5f, true, Color.White);
        Layer.Add(figure);
    }

    internal void SetPosition(Vector2 position) => figure.Position = position;

    /// <summary>Goes to <paramref name="state"/>; a <paramref name="moment"/> lasts 600 ms, then the lasting state comes back.</summary>
    internal void SetState(HudState state, bool moment)
    {
        State = state;
        if (moment)
            momentEnds = DisplayInfo.Time + 600;
        else
            lasting = state;
    }

    internal void Update()
    {
        if (State != lasting && DisplayInfo.Time >= momentEnds)
            State = lasting;
        figure.InitialColour = State == HudState.Clear ? new Color(255, 215, 0) : State == HudState.Kiai ? Color.Orange : Color.White;
    }

    internal void Draw() => Layer.Draw();

    internal void Dispose() => Layer.Dispose();

}

/// <summary>What the HUD figure does.</summary>
internal enum HudState
{
    Idle = 1,
    Playing = 2,
    Kiai = 3,
    Clear = 4
}

/// <summary>
/// Text drawn in a skin font (the score font): a text sprite with the font's name, its glyph overlap and its
/// look-up kind.
/// </summary>
internal class NumberSprite : TextSprite
{
    internal NumberSprite(string text, string font, int overlap, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour, bool shadow, TextureKind kind)
        : base(text, 12, position, depth, alwaysDraw, colour)
    {
        Field = field;
        Origin = origin;
    }
}

/// <summary>A score shown in the score font.</summary>
internal sealed class ScoreSpriteText : NumberSprite
{
    internal ScoreSpriteText(string text, string font, int overlap, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour, bool shadow, TextureKind kind)
        : base(text, font, overlap, field, origin, alignment, position, depth, alwaysDraw, colour, shadow, kind)
    {
    }
}
