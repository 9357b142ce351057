namespace osu.Graphics.Sprites
{
    /// <summary>Which point of a sprite its position names.</summary>
    internal enum Origins
    {
        TopLeft,
        TopCentre,
        TopRight,
        Centre,
        BottomLeft,
        BottomRight,
        CentreLeft,
        CentreRight,
        BottomCentre
    }
}

/// <summary>
/// The corner or middle of the screen that a sprite's position is measured from; from a right or bottom edge
/// the position counts inwards. Debug is the bottom-left corner, where the debug output runs.
/// </summary>
internal enum Anchor
{
    TopLeft,
    TopRight,
    BottomRight,
    Centre,
    Debug,
    Screen,
    Standard,
    Stage,
    BottomLeft,
    /// <summary>Playfield units: the sprite stands where the playfield puts the point.</summary>
    Gamefield,
    ScreenScaled,
    Absolute = TopLeft,
    Relative = TopRight
}

/// <summary>How a sprite's texture is sampled; the renderer stand-in keeps it only.</summary>
internal enum Alignment
{
    Default,
    Standard,
    None,
    Centre,
    Continuous,
    Game
}

/// <summary>The typeface of a text sprite.</summary>
internal enum AnchorMode
{
    Normal,
    Bold,
    Large,
    Left,
    Right
}

/// <summary>How the lines of a text sprite are placed inside its bounds.</summary>
internal enum ListAlignment
{
    Left,
    TopLeft,
    Centre,
    Right
}

/// <summary>What a transformation changes on its sprite.</summary>
internal enum AnimationType
{
    Fade,
    Scale,
    Rotation,
    Movement,
    MovementX,
    MovementY,
    Colour
}

/// <summary>The curve a transformation follows from its start value to its end value.</summary>
internal enum EasingType
{
    None,
    In,
    Out,
    OutQuad,
    OutCirc,
    OutElastic,
    Gravity,
    OutCubic,
    InCubic,
    OutQuint,
    InOutCubic,
    FadeIn,
    FadeOut
}

/// <summary>The glyphs of the icon font.</summary>
internal enum IconKind
{
    star,
    star_o,
    chevron_down,
    chevron_right
}

/// <summary>Where art is looked up: the game's own art, the skin, a beatmap's files, or a full path.</summary>
internal enum TextureKind
{
    All,
    Game,
    Osu,
    Skin,
    GameAndSkin,
    osz,
    oszNewstyle,
    External,
    Emoji,
    Any = All
}

/// <summary>Whether a sprite was drawn by its last update.</summary>
internal enum UpdateResult
{
    Hidden,
    Visible
}

/// <summary>A fade in progress, or how a screen change is shown.</summary>
internal enum TransitionMode
{
    None,
    Visible,
    Hidden,
    Instant,
    Idle = None,
    FadeOut
}

/// <summary>A half of the screen.</summary>
internal enum Side
{
    Left,
    Right
}
