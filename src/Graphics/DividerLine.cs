using Microsoft.Xna.Framework;
using osu.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>A filled rectangle, mostly a thin line between parts of a screen; its size is in units.</summary>
internal sealed class DividerLine : Drawable2
{
    private readonly Vector2 size;

    internal DividerLine(Vector2 position, Vector2 size, float depth, Color colour)
        : base(position, depth, true, colour)
    {
        this.size = size;
    }

    internal override Vector2 GetSize() => size * TextureDensity;
}
