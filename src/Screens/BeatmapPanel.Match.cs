using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using OpenTK;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

/// <summary>Whether the panel's beatmap can be played.</summary>
internal enum PanelState
{
    Available,
    Unavailable
}

/// <summary>
/// A beatmap panel standing alone (the match room's): a bar with the beatmap's title, subtitle and difficulty, whose
/// texts go where the bar goes.
/// </summary>
internal sealed partial class BeatmapPanel : IDisposable
{
    internal Color BaseColour = new Color(0, 0, 0, 200);
    internal Vector2d StoredPosition;

    /// <summary>Stays where it is put: it is not moved as part of a list.</summary>
    internal bool Fixed;
    private readonly List<Sprite> sprites = new List<Sprite>();
    private readonly TextSprite difficulty;

    internal BeatmapPanel(BeatmapSet beatmap, object owner, PlayModes mode)
    {
        Beatmap = beatmap;
        Background = new Sprite(DisplayInfo.WhitePixel, Vector2.Zero, 0.5f, true, BaseColour) { VectorScale = new Vector2(300, 50) * Drawable2.TextureDensity };
        Text = new FollowingText(Background, new Vector2(5, 3), beatmap.Title, 16);
        sprites.Add(Background);
        sprites.Add(Text);
        sprites.Add(new FollowingText(Background, new Vector2(5, 21), beatmap.Subtitle, 12));
        sprites.Add(difficulty = new FollowingText(Background, new Vector2(5, 35), string.Empty, 10));
    }

    internal TextSprite Title => Text;

    /// <summary>Panels keep no state between screens here: each screen makes its own.</summary>
    internal static void ResetState()
    {
    }

    internal void SetMultiplayer(bool value) { }

    /// <summary>An unavailable beatmap's texts are greyed.</summary>
    internal void SetState(PanelState state) => sprites.ForEach(s => { if (s != Background) s.InitialColour = state == PanelState.Available ? Color.White : Color.LightGray; });

    internal void SetBackgroundAlpha(float alpha) => Background.Alpha = alpha;

    internal void MoveTo(Vector2d position) => Background.MoveTo(new Vector2((float)position.X, (float)position.Y), 300, EasingType.Out);

    /// <summary>Shows the beatmap's difficulty values (a beatmap with a file only).</summary>
    internal void UpdateStars(bool animate)
    {
        if (Beatmap.Filename != null)
            difficulty.SetText(BeatmapSet.GetDifficultyText(Beatmap.GetDifficulty()));
    }

    internal void AddToContainer(SpriteContainer container) => container.Add(sprites);

    internal void RemoveFromContainer(SpriteContainer container) => sprites.ForEach(container.Remove);

    public void Dispose() => sprites.ForEach(s => s.Dispose());

    /// <summary>A text kept at an offset from the sprite it follows.</summary>
    private sealed class FollowingText : TextSprite
    {
        private readonly Sprite leader;
        private readonly Vector2 offset;

        internal FollowingText(Sprite leader, Vector2 offset, string text, float size)
            : base(text ?? string.Empty, size, leader.Position + offset, leader.Depth + 0.001f, true, Color.White)
        {
            this.leader = leader;
            this.offset = offset;
        }

        public override UpdateResult Update()
        {
            UpdateResult result = base.Update();
            Position = leader.Position + offset;
            return result;
        }
    }
}
