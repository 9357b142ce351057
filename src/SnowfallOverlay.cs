using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

sealed class SnowfallOverlay : bdv
{
    public SnowfallOverlay()
    {
        this.flakes = new SpriteContainer(true);
        this.flakes.meo = false;
        // One pile column per unit of xoz() width, plus one so that index xoz() stays in range.
        this.columnCount = DisplayInfo.tfa.xoz() + 1;
    }

    public override void Load()
    {
        // Load must run before Update, which indexes pileHeights.
        this.pileHeights = new float[this.columnCount];
        base.Load();
        new aal();
        this.flakeTexture = TextureLoader.suc(StringTable.hzm(-1423598797), TextureKind.oszNewstyle, null);
        // Falls back to a texture chosen by play mode when the first lookup returns null.
        if (this.flakeTexture == null)
        {
            switch (GameContext2.flr())
            {
                case PlayModes.CatchTheBeat:
                    this.flakeTexture = TextureLoader.suc(StringTable.hzm(-1423598845), TextureKind.osz, null);
                    break;
                case PlayModes.Taiko:
                    this.flakeTexture = TextureLoader.suc(StringTable.hzm(-1423598741), TextureKind.osz, null);
                    break;
                case PlayModes.OsuMania:
                    this.flakeTexture = TextureLoader.suc(StringTable.hzm(-1423598734), TextureKind.osz, null);
                    break;
                default:
                    this.flakeTexture = TextureLoader.suc(StringTable.hzm(-1423598755), TextureKind.osz, null);
                    break;
            }
        }
        this.flakeTemplate = new Sprite(this.flakeTexture, osu.Graphics.Sprites.Origins.Centre, Vector2.Zero, 1f, true, Color.White);
        this.flakeTemplate.adxf = osu.Graphics.Sprites.Origins.Centre;
        this.flakeTemplate.adwk = true;
        this.flakeTemplate.isn = true;
    }

    protected override void __n3a649ed879dfcad4080fad15(bool disposing)
    {
        this.flakes.Dispose();
        base.__n3a649ed879dfcad4080fad15(disposing);
    }

    public override void Reset()
    {
        this.flakes.mgi();
        base.Reset();
    }

    public override void Update()
    {
        if (DisplayInfo.tcz)
        {
            if (this.flakes.mes.Count > 0)
            {
                Vector2 vector = InputManager.udr / DisplayInfo.tfa.xpb();
                // When the scale changes, flakes that are still falling get a sideways push of 10
                // per unit of change in X scale.
                if (this.previousScale != Vector2.Zero && this.previousScale != vector)
                {
                    this.flakes.mes.ForEach(delegate(Drawable2 drawable)
                    {
                        if (drawable.isn)
                        {
                            int num = (int)((vector.X - this.previousScale.X) * 10f);
                            drawable.isr += num;
                        }
                    });
                }
                this.previousScale = vector;
                for (int i = 0; i < this.columnCount; i++)
                {
                    // Only columns that already have a pile move, 0.05 per update toward xpa();
                    // empty columns stay at 0.
                    if (this.pileHeights[i] > 0f && this.pileHeights[i] < DisplayInfo.tfa.xpa())
                    {
                        this.pileHeights[i] += 0.05f;
                    }
                }
            }
            if (ApiConstants.abql.aehu())
            {
                int num2 = 0;
                // If the read fails, num2 stays 0.
                try
                {
                    num2 = BassInterop.ChannelGetLevel(GameClock.CurrentTrack.GetStream());
                }
                catch
                {
                }
                int num3 = abg.lvx(num2);
                int num4 = abg.lvh(num2);
                // Spawn chance is 0.5 when GameClock.Kiai is true. Otherwise it is (num3 + num4 -
                // 30000) / 35536, clamped to 0.1–0.5 and then multiplied by 0.4, giving 0.04–0.2.
                // For example, a sum of 47768 gives 0.5 × 0.4 = 0.2.
                float num5 = GameClock.Kiai ? 0.5f : Math.Min(0.5f, Math.Max(0.1f, (float)(num3 + num4 - 30000) / 35536f)) * 0.4f;
                if (brh.aage() > 1f - num5)
                {
                    Sprite flake = this.flakeTemplate.__n11ea44717cb55426037e49e1();
                    // New flakes start at a random X across the width, 50 above the top.
                    flake.isz = new Vector2(brh.aagf((float)DisplayInfo.tfa.xoz()), -50f);
                    flake.isy = brh.aagf(0.7f);
                    flake.isx = brh.aagf(0.1f, 0.6f);
                    flake.isr = brh.aagd(-500, 500);
                    flake.isq = brh.aagd(-2, 2);
                    this.flakes.mga(flake);
                }
            }
        }
        this.flakes.mes.ForEach(delegate(Drawable2 drawable)
        {
            Sprite sprite = drawable as Sprite;
            if (drawable.isn)
            {
                // Flakes outside the width still stop at xpa(), but they never read or raise a
                // pile.
                bool flag = drawable.isz.X >= 0f && drawable.isz.X < DisplayInfo.tfa.xoz();
                int num = (int)Math.Min((float)(this.columnCount - 1), Math.Max(0f, drawable.isz.X / 1f));
                float num2 = flag ? this.pileHeights[num] : 0f;
                // num3 is the flake's lower edge: its centre plus half the scaled height adwq /
                // 1.6.
                float num3 = drawable.isz.Y + drawable.isx * (sprite.adwq / 1.6f / 2f);
                // Landing stops all drift, clears isn and starts iua with 60000 and
                // EasingType.Gravity. Inside the width, the column's level becomes the flake's
                // centre plus a quarter of its height, so later flakes stack on it.
                if (num3 >= DisplayInfo.tfa.xpa() || (num2 > 0f && num2 <= num3))
                {
                    drawable.isq = 0;
                    drawable.isr = 0;
                    drawable.isn = false;
                    drawable.iua(60000, EasingType.Gravity, 0);
                    if (flag)
                    {
                        this.pileHeights[num] = drawable.isz.Y + drawable.isx * (sprite.adwq / 1.6f / 4f);
                    }
                }
                if (drawable.isn)
                {
                    // isq steadily changes the sideways speed isr. X and rotation follow isr, and
                    // Y falls by tcl on each update.
                    drawable.isr += (int)drawable.isq;
                    drawable.isz.X += (float)drawable.isr / 5000f * (float)DisplayInfo.tcl;
                    drawable.isz.Y += (float)DisplayInfo.tcl;
                    drawable.isw += (float)drawable.isr / 10000f * (float)DisplayInfo.tcl * 0.4f;
                }
            }
        });
        base.Update();
    }

    private Vector2 previousScale;
    private float reserved;
    private SpriteContainer flakes;
    private Texture flakeTexture;
    private Sprite flakeTemplate;
    private int columnCount;
    private float[] pileHeights;
}
