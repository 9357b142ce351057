/*
 * Computes osu!mania difficulty for one beatmap and lists the mods it can be computed with.
 * GenerateSkills builds a single PerformanceObject for the key count of the given mods.
 * CreateHitObjectPairs links each hit object to the one before it, using TimeScale and the
 * object's column. CreateDifficultyAttributes turns that single object's difficulty into a star
 * rating, and AddDifficultyAttributes can also write the star rating, scaled length and score
 * multiplier into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using osu_common;

internal sealed class ManiaDifficultyCalculator : DifficultyCalculator
{
	public ManiaDifficultyCalculator(BeatmapSet beatmapSet) : base(beatmapSet)
	{
	}

	protected override PlayModes GetPlayMode()
	{
		return PlayModes.OsuMania;
	}

	public override ModInstance[] GetAvailableMods()
	{
		// Key-count mods are offered only when Beatmap reports a mode other than OsuMania.
		return ManiaDifficultyCalculator.GetMods(this.Beatmap.GetPlayMode() != PlayModes.OsuMania);
	}

	public static Mods GetAllowedMods()
	{
		return Mods.Easy | Mods.HardRock | Mods.DoubleTime | Mods.HalfTime | Mods.Key4 | Mods.Key5 | Mods.Key6 | Mods.Key7 | Mods.Key8 | Mods.Key9 | Mods.KeyCoop | Mods.Key1 | Mods.Key3 | Mods.Key2;
	}

	private static ModInstance[] GetBaseMods()
	{
		return new ModInstance[]
		{
			new ModsKey(Mods.DoubleTime),
			new ModsKey(Mods.HalfTime),
			new ModsKey(Mods.Easy),
			new ModsKey(Mods.HardRock)
		};
	}

	private static ModInstance[] GetMods(bool includeKeyMods)
	{
		// The four base mods always come first, and any key mods are appended after them.
		List<ModInstance> list = Enumerable.ToList<ModInstance>(ManiaDifficultyCalculator.GetBaseMods());
		if (!includeKeyMods)
		{
			return list.ToArray();
		}
		// For each key count from 1 to 9, this adds the single key mod and then that count
		// combined with KeyCoop. That is 18 extra entries, for 22 in total.
		return Enumerable.ToArray<ModInstance>(Enumerable.Concat<ModInstance>(list, new ModInstance[]
		{
			new ModsKey(Mods.Key1),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key1,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key2),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key2,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key3),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key3,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key4),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key4,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key5),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key5,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key6),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key6,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key7),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key7,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key8),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key8,
				Mods.KeyCoop
			}),
			new ModsKey(Mods.Key9),
			new MultiKeyMod(new Mods[]
			{
				Mods.Key9,
				Mods.KeyCoop
			})
		}));
	}

	internal override ItemSettings CreateDefaultHandler()
	{
		return new ScoreProcessor(false);
	}

	protected override double AddDifficultyAttributes(Dictionary<string, string> attributeValues)
	{
		DefaultTaikoAttributes attributes = (DefaultTaikoAttributes)this.CalculateAttributes();
		// A null dictionary skips these writes, but the attributes are still calculated and the
		// star rating is still returned.
		if (attributeValues != null)
		{
			attributeValues.Add(StringTable.Get(-1423562465), attributes.StarRating.ToString(StringTable.Get(-1423614045), DisplayInfo.NumberFormat));
			// Total length is divided by TimeScale and then rounded up. For example, 100 with a
			// TimeScale of 1.5 gives 66.67, which becomes 67.
			attributeValues.Add(StringTable.Get(-1423562480), Math.Ceiling(this.BeatmapInfo.TotalLength / this.TimeScale).ToString(StringTable.Get(-1423614045), DisplayInfo.NumberFormat));
			// Hidden, HardRock, DoubleTime, Flashlight and FadeIn are cleared from the active mods
			// before the score multiplier is looked up.
			attributeValues.Add(StringTable.Get(-1423562371), ModUtils.GetScoreMultiplier(this.BeatmapInfo.ActiveMods & ~(Mods.Hidden | Mods.HardRock | Mods.DoubleTime | Mods.Flashlight | Mods.FadeIn), PlayModes.OsuMania, this.Beatmap).ToString(StringTable.Get(-1423614045), DisplayInfo.NumberFormat));
		}
		return attributes.StarRating;
	}

	protected override DifficultyAttributes CreateDifficultyAttributes(DifficultyObject[] difficultyObjects)
	{
		// With no hit objects, the returned attributes carry only Mods, and difficultyObjects is
		// never indexed.
		if (this.HitObjects.Count == 0)
		{
			DefaultTaikoAttributes attributes = new DefaultTaikoAttributes();
			attributes.Mods = this.BeatmapInfo.ActiveMods;
			return attributes;
		}
		DefaultTaikoAttributes result = new DefaultTaikoAttributes();
		// Only the first difficulty object counts. For example, a difficulty of 250 gives 250 ×
		// 0.018 = 4.5 stars.
		result.StarRating = difficultyObjects[0].GetDifficulty() * 0.018;
		result.Mods = this.BeatmapInfo.ActiveMods;
		return result;
	}

	protected override DifficultyObject[] GenerateSkills(Mods mods)
	{
		return new DifficultyObject[]
		{
			new PerformanceObject(mods, KeyCountCalculator.GetKeyCount(this.Beatmap, mods))
		};
	}

	protected override bool IsKeyModeMismatch(Mods mods)
	{
		// Only the key-count and KeyCoop bits are compared, so other mods such as DoubleTime never
		// cause a mismatch. Active Key4 against requested Key7 returns true.
		return (this.BeatmapInfo.ActiveMods & (Mods.Key4 | Mods.Key5 | Mods.Key6 | Mods.Key7 | Mods.Key8 | Mods.Key9 | Mods.KeyCoop | Mods.Key1 | Mods.Key3 | Mods.Key2)) != (mods & (Mods.Key4 | Mods.Key5 | Mods.Key6 | Mods.Key7 | Mods.Key8 | Mods.Key9 | Mods.KeyCoop | Mods.Key1 | Mods.Key3 | Mods.Key2));
	}

	protected override IEnumerable<HitObjectPair> CreateHitObjectPairs()
	{
		List<HitObjectPair> list = new List<HitObjectPair>();
		// Starting at 1 gives every pair a predecessor, so a map with zero or one objects yields
		// an empty list.
		for (int i = 1; i < this.HitObjects.Count; i = i + 1)
		{
			// list.Count is the index the new pair will take in list.
			list.Add(new HitObjectPairBuilder(this.HitObjects[i], this.HitObjects[i - 1], this.TimeScale, list, list.Count, this.HitObjects[i].Column));
		}
		return list;
	}
}
