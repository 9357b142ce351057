using System;
using Microsoft.Xna.Framework;
using osu.Graphics;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// Particles thrown out from one point in random directions: each flies its reach (eased out), falls by the
/// gravity and fades over the burst's lifetime, after which the burst is dropped.
/// </summary>
internal sealed class ParticleBurst : Drawable2
{
    private readonly Texture texture;
    private readonly Vector2[] directions;
    private readonly float distance;
    private readonly float gravity;
    private readonly int startTime = DisplayInfo.Time;

    internal bool Additive;

    /// <summary>How much the particles' reach varies: 0 all fly the full distance, 1 anywhere up to it.</summary>
    internal float Spread;

    internal int Lifetime = 1000;

    internal ParticleBurst(int count, float distance, float gravity, Texture texture, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : base(position, depth, alwaysDraw, colour)
    {
        this.texture = texture;
        this.distance = distance;
        this.gravity = gravity;
        Field = field;
        Origin = origin;
        directions = new Vector2[count];
        for (int i = 0; i < count; i++)
        {
            double angle = RandomHelper.NextFloat((float)(2 * Math.PI));
            directions[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (1 - RandomHelper.NextFloat() * 1);
        }
    }

    internal override Vector2 GetSize() => texture == null ? Vector2.Zero : new Vector2(texture.Width, texture.Height);

    private float Age => Math.Min(1, (DisplayInfo.Time - startTime) / (float)Lifetime);

    public override UpdateResult Update()
    {
        if (Age >= 1)
            AlwaysDraw = false;
        return base.Update();
    }

    public override bool Draw()
    {
        if (!IsVisible || Age >= 1)
            return false;
        float t = Age;
        float reach = Transformation.Ease(EasingType.Out, t) * distance;
        Vector2 centre = Position;
        bool drawn = false;
        foreach (Vector2 direction in directions)
        {
            Position = centre + direction * reach * (1 - Spread + Spread * direction.Length()) + new Vector2(0, gravity * t * t);
            drawn |= Renderer.Draw(GetScreenRectangle(), Alpha * (Container?.Alpha ?? 1) * (1 - t));
        }
        Position = centre;
        return drawn;
    }
}
