using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

/// <summary>A sprite that shows its textures in turn, a frame every <see cref="FrameDelay"/> ms of the game clock.</summary>
internal sealed class Sprite2 : Sprite
{
    private readonly Texture[] frames;
    internal double FrameDelay = 1000 / 60.0;
    /// <summary>The frames run backwards.</summary>
    internal bool Reverse;
    /// <summary>It follows the game clock; else the frames stand still.</summary>
    internal bool RunAnimation = true;
    private int startTime;

    internal Sprite2(Texture[] textures, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag)
        : base(textures[0], field, origin, alignment, position, depth, alwaysDraw, colour, tag)
    {
        frames = textures;
    }


    /// <summary>Starts the frames from the first now.</summary>
    internal void ResetAnimation() => startTime = GameClock.CurrentTime;
    internal void SetReverse(bool reverse) => Reverse = reverse;
    internal void SetFrameDelay(double delay) => FrameDelay = delay;

    public override UpdateResult Update()
    {
        if (RunAnimation && frames.Length > 1)
        {
            int index = (int)(Math.Max(0, GameClock.CurrentTime - startTime) / FrameDelay) % frames.Length;
            Texture = frames[Reverse ? frames.Length - 1 - index : index];
        }
        return base.Update();
    }
}
