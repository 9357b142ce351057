/// <summary>
/// Keeps a slider's per-node NormalSamples, HitSounds and AdditionSamples lists in step after one
/// of them is edited. An empty list clears all three and flags the slider as using default samples;
/// otherwise an empty companion list is filled with one slider-wide SampleSet or HitSoundFlags
/// value per entry.
/// </summary>
internal class SampleSetSync : SelectableItemsBase
{
	protected System.Collections.Generic.List<ViewContext.SampleEntry> PrimaryEntries;
	protected System.Collections.Generic.List<ViewContext.SampleEntry> SecondaryEntries;
	protected System.Collections.Generic.List<ViewContext.SampleEntry> TertiaryEntries;
	protected System.Collections.Generic.List<ViewContext.SampleEntry> QuaternaryEntries;
	protected System.Collections.Generic.List<ViewContext.SampleLink> PrimaryLinks;
	protected System.Collections.Generic.List<ViewContext.SampleLink> SecondaryLinks;

	internal SampleSetSync(ViewContext context, ContentDescriptor descriptor = ContentDescriptor.Default) : base(context, descriptor)
	{
	}

	protected void SyncSampleLists<T>(Slider slider, System.Collections.Generic.List<T> samples)
	{
		// The samples argument is matched by reference against the slider's own lists to tell
		// which one was edited.
		if (samples.Count == 0)
		{
			slider.NormalSamples.Clear();
			slider.HitSounds.Clear();
			slider.AdditionSamples.Clear();
			slider.usesDefaultSamples = true;
			return;
		}
		if (object.Equals(samples, slider.HitSounds))
		{
			// Entries already present are kept; only empty counterparts get one slider.SampleSet per
			// hit sound.
			if (slider.NormalSamples.Count == 0)
			{
				for (int i = 0; i < samples.Count; i++)
				{
					slider.NormalSamples.Add(slider.SampleSet);
					slider.AdditionSamples.Add(slider.SampleSet);
				}
			}
			slider.usesDefaultSamples = false;
			return;
		}
		System.Collections.Generic.List<osu.Audio.SampleSet> list;
		// Editing NormalSamples fills AdditionSamples; any other list fills NormalSamples, and
		// HitSounds grows alongside either one.
		if (object.Equals(samples, slider.NormalSamples))
		{
			list = slider.AdditionSamples;
		}
		else
		{
			list = slider.NormalSamples;
		}
		// Lists that already hold entries are left alone. For three samples and an empty
		// companion, three SampleSet and three HitSoundFlags entries are added.
		if (list.Count == 0)
		{
			for (int i = 0; i < samples.Count; i++)
			{
				list.Add(slider.SampleSet);
				slider.HitSounds.Add(slider.HitSoundFlags);
			}
			slider.usesDefaultSamples = false;
		}
	}
}
