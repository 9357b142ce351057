using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using Un4seen.Bass;

sealed class SnowfallOverlay : GameComponent
{
    public SnowfallOverlay()
    {
        this.flakes = new SpriteContainer(true);
        this.flakes.HandleInput = false;
        // One pile column per unit of GetWidth() width, plus one so that index GetWidth() stays in range.
        this.columnCount = DisplayInfo.Area.GetWidth() + 1;
    }

    public override void Load()
    {
        // Load must run before Update, which indexes pileHeights.
        this.pileHeights = new float[this.columnCount];
        base.Load();
        RandomHelper.Reseed();
        this.flakeTexture = TextureLoader.Load(StringTable.Get(-1423598797), TextureKind.oszNewstyle, null);
        // Falls back to a texture chosen by play mode when the first lookup returns null.
        if (this.flakeTexture == null)
        {
            switch (GameContext2.GetPlayMode())
            {
                case PlayModes.CatchTheBeat:
                    this.flakeTexture = TextureLoader.Load(StringTable.Get(-1423598845), TextureKind.osz, null);
                    break;
                case PlayModes.Taiko:
                    this.flakeTexture = TextureLoader.Load(StringTable.Get(-1423598741), TextureKind.osz, null);
                    break;
                case PlayModes.OsuMania:
                    this.flakeTexture = TextureLoader.Load(StringTable.Get(-1423598734), TextureKind.osz, null);
                    break;
                default:
                    this.flakeTexture = TextureLoader.Load(StringTable.Get(-1423598755), TextureKind.osz, null);
                    break;
            }
        }
        this.flakeTemplate = new Sprite(this.flakeTexture, osu.Graphics.Sprites.Origins.Centre, Vector2.Zero, 1f, true, Color.White);
        this.flakeTemplate.Origin = osu.Graphics.Sprites.Origins.Centre;
        this.flakeTemplate.Additive = true;
        this.flakeTemplate.AlwaysDraw = true;
    }

    protected override void Dispose(bool disposing)
    {
        this.flakes.Dispose();
        base.Dispose(disposing);
    }

    public override void Reset()
    {
        this.flakes.Draw();
        base.Reset();
    }

    public override void Update()
    {
        if (DisplayInfo.IsFixedTick)
        {
            if (this.flakes.SpriteList.Count > 0)
            {
                Vector2 cursor = InputManager.CursorPosition / DisplayInfo.Area.GetRatio();
                // When the cursor moves, flakes that are still falling get a sideways push of 10
                // per unit it moved across.
                if (this.previousCursor != Vector2.Zero && this.previousCursor != cursor)
                {
                    this.flakes.SpriteList.ForEach(delegate(Drawable2 drawable)
                    {
                        if (drawable.AlwaysDraw)
                        {
                            int push = (int)((cursor.X - this.previousCursor.X) * 10f);
                            drawable.TagNumeric += push;
                        }
                    });
                }
                this.previousCursor = cursor;
                for (int i = 0; i < this.columnCount; i++)
                {
                    // Only columns that already have a pile move, 0.05 per update toward GetHeight();
                    // empty columns stay at 0.
                    if (this.pileHeights[i] > 0f && this.pileHeights[i] < DisplayInfo.Area.GetHeight())
                    {
                        this.pileHeights[i] += 0.05f;
                    }
                }
            }
            if (ApiConstants.SeasonalSnow.Value)
            {
                int level = 0;
                // If the read fails, level stays 0.
                try
                {
                    level = Bass.BASS_ChannelGetLevel(GameClock.CurrentTrack.GetStream());
                }
                catch
                {
                }
                int leftLevel = ChannelLevel.Left(level);
                int rightLevel = ChannelLevel.Right(level);
                // Spawn chance is 0.5 when GameClock.Kiai is true. Otherwise it is (leftLevel + rightLevel -
                // 30000) / 35536, clamped to 0.1–0.5 and then multiplied by 0.4, giving 0.04–0.2.
                // For example, a sum of 47768 gives 0.5 × 0.4 = 0.2.
                float chance = GameClock.Kiai ? 0.5f : Math.Min(0.5f, Math.Max(0.1f, (leftLevel + rightLevel - 30000) / 35536f)) * 0.4f;
                if (RandomHelper.NextFloat() > 1f - chance)
                {
                    Sprite flake = this.flakeTemplate.Clone();
                    // New flakes start at a random X across the width, 50 above the top.
                    flake.Position = new Vector2(RandomHelper.NextFloat(DisplayInfo.Area.GetWidth()), -50f);
                    flake.Alpha = RandomHelper.NextFloat(0.7f);
                    flake.Scale = RandomHelper.NextFloat(0.1f, 0.6f);
                    flake.TagNumeric = RandomHelper.Next(-500, 500);
                    flake.Tag = RandomHelper.Next(-2, 2);
                    this.flakes.Add(flake);
                }
            }
        }
        this.flakes.SpriteList.ForEach(delegate(Drawable2 drawable)
        {
            Sprite sprite = drawable as Sprite;
            if (drawable.AlwaysDraw)
            {
                // Flakes outside the width still stop at GetHeight(), but they never read or raise a
                // pile.
                bool insideWidth = drawable.Position.X >= 0f && drawable.Position.X < DisplayInfo.Area.GetWidth();
                int column = (int)Math.Min(this.columnCount - 1, Math.Max(0f, drawable.Position.X / 1f));
                float pileHeight = insideWidth ? this.pileHeights[column] : 0f;
                // bottom is the flake's lower edge: its centre plus half the scaled height Height /
                // TextureDensity.
                float bottom = drawable.Position.Y + drawable.Scale * (sprite.Height / Drawable2.TextureDensity / 2f);
                // Landing stops all drift, clears AlwaysDraw and starts FadeOut with 60000 and
                // EasingType.Gravity. Inside the width, the column's level becomes the flake's
                // centre plus a quarter of its height, so later flakes stack on it.
                if (bottom >= DisplayInfo.Area.GetHeight() || (pileHeight > 0f && pileHeight <= bottom))
                {
                    drawable.Tag = 0;
                    drawable.TagNumeric = 0;
                    drawable.AlwaysDraw = false;
                    drawable.FadeOut(60000, EasingType.Gravity, 0);
                    if (insideWidth)
                    {
                        this.pileHeights[column] = drawable.Position.Y + drawable.Scale * (sprite.Height / Drawable2.TextureDensity / 4f);
                    }
                }
                if (drawable.AlwaysDraw)
                {
                    // Tag steadily changes the sideways speed TagNumeric. X and rotation follow TagNumeric, and
                    // Y falls by FrameRatio on each update.
                    drawable.TagNumeric += (int)drawable.Tag;
                    drawable.Position.X += drawable.TagNumeric / 5000f * (float)DisplayInfo.FrameRatio;
                    drawable.Position.Y += (float)DisplayInfo.FrameRatio;
                    drawable.Rotation += drawable.TagNumeric / 10000f * (float)DisplayInfo.FrameRatio * 0.4f;
                }
            }
        });
        base.Update();
    }

    private Vector2 previousCursor;
    private float reserved;
    private SpriteContainer flakes;
    private Texture flakeTexture;
    private Sprite flakeTemplate;
    private int columnCount;
    private float[] pileHeights;
}
