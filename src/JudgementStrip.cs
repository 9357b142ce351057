/*
 * Draws a dark bar near the bottom of the screen holding a row of small square cells, then colours
 * one cell per judged hit, cycling through the cells in order. Build fills Sprites, so it must run
 * before ApplyHitResult, which uses Sprites and NextIndex together as a ring buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal class JudgementStrip : Drawable
{
	internal JudgementStrip(ScreenContext context, ItemSettings settings)
		: base(context, settings)
	{
	}

	protected float CellSize()
	{
		return 9f * HudScale();
	}

	internal override void Build()
	{
		float stripWidth = DisplayInfo.Area.GetWidth() / 3 * this.HudScale();
		Sprite background = new Sprite(DisplayInfo.WhitePixel, Anchor.BottomLeft, Origins.BottomLeft, Alignment.Centre, new Vector2((DisplayInfo.Area.GetWidth() - stripWidth) / 2f, 480f), 0.8f, true, Color.Black, null)
		{
			Alpha = 0.6f,
			VectorScale = new Vector2(stripWidth, this.CellSize() + 1f) * 1.6f
		};
		DrawQueue.Add(background);
		// Counts the cells that fit at CellSize plus a 1-unit gap, then spreads the leftover width
		// over the count-1 gaps; e.g. width 200 and cell 9 give 20 cells and spacing
		// (200-180-19)/19 ≈ 0.053.
		int count = (int)(stripWidth / (this.CellSize() + 1f));
		float spacing = (stripWidth - (float)count * this.CellSize() - (float)(count - 1)) * 1f / (float)(count - 1);
		if (DisplayInfo.CompactLayout)
		{
			spacing *= 3f;
		}
		this.Sprites = new Sprite[count];
		float x = (DisplayInfo.Area.GetWidth() - stripWidth) / 2f;
		for (int i = 0; i < count; i++)
		{
			Sprite cell = new Sprite(DisplayInfo.WhitePixel, Anchor.BottomLeft, Origins.BottomLeft, Alignment.Centre, new Vector2(x, 480f), 0.9f, true, Color.Black, null)
			{
				VectorScale = new Vector2(this.CellSize(), this.CellSize()) * 1.6f
			};
			DrawQueue.Add(cell);
			this.Sprites[i] = cell;
			x += this.CellSize() + 1f + spacing;
		}
	}

	internal void FadeStrip()
	{
		Sprite[] array = this.Sprites;
		for (int i = 0; i < array.Length; i++)
		{
			// Every hit dims all cells by 0.08, so after 12 later hits a cell set to 1 is down to
			// 0.04.
			array[i].Alpha -= 0.08f;
		}
	}

	internal override void ApplyHitResult(HitResult result)
	{
		this.VisibleUntil = GameClock.CurrentTime + 4000;
		this.Show();
		Color color;
		// Negative results all share one red, skipping the switch.
		if (result < 0)
		{
			color = new Color(255, 9, 9);
		}
		else
		{
			// Clears the three large-hit flags so those variants reach the same cases as the plain
			// results.
			switch (result & ~(HitResult.LargeHitBoth | HitResult.LargeHitFirst | HitResult.LargeHitSecond))
			{
			case HitResult.Hit300:
			case HitResult.Hit300 | HitResult.MuAddition:
			case HitResult.Hit300 | HitResult.KatuAddition:
			case HitResult.Hit300 | HitResult.GekiAddition:
			case HitResult.DrumRoll:
			case HitResult.DenDenHit:
			case HitResult.DenDenComplete:
				color = this.Colour300;
				break;
			case HitResult.Hit100:
			case HitResult.Hit100 | HitResult.MuAddition:
			case HitResult.Hit100 | HitResult.KatuAddition:
			case HitResult.Hit100Partial:
				color = this.Colour100;
				break;
			case HitResult.FruitTickTiny:
			case HitResult.Hit50:
			case HitResult.Hit50 | HitResult.MuAddition:
				color = this.Colour50;
				break;
			case HitResult.ManiaPerfect:
				color = new Color(255, 133, 0);
				break;
			case HitResult.ManiaGreat:
				color = new Color(255, 209, 55);
				break;
			case HitResult.ManiaGood:
				color = new Color(121, 208, 32);
				break;
			case HitResult.ManiaOk:
				color = new Color(31, 104, 198);
				break;
			case HitResult.ManiaBad:
				color = new Color(109, 120, 135);
				break;
			// Unlisted results leave before any fading or index change, so the strip is shown but
			// no cell changes.
			default:
				return;
			}
		}
		// Wraps before writing, so writes run 0 to Length-1 and then start over at 0.
		if (this.NextIndex >= this.Sprites.Length)
		{
			this.NextIndex = 0;
		}
		// Fading first keeps the newest cell at full alpha.
		this.FadeStrip();
		this.Sprites[this.NextIndex].InitialColour = color;
		this.Sprites[this.NextIndex].Alpha = 1f;
		this.NextIndex++;
	}

	protected Sprite[] Sprites;

	protected int NextIndex;
}
