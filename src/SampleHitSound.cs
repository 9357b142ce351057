/*
 * Parses a hitsound trigger spec: up to two sample set names, an addition name and a numeric
 * custom index, written in that order. It registers a sample callback that starts this object's
 * transformations when a played sample matches every part given. The constructor strips each
 * recognised part from the front in turn. It then requires ToString to rebuild the hit type name
 * followed by the input, and throws otherwise.
 */
using System;
using osu.Audio;

internal sealed class SampleHitSound : HitObject
{
    internal HitSoundSet addition;
    internal CustomSampleSet index;
    internal bool hasFirstSet;
    internal bool hasSecondSet;
    internal bool hasIndex;
    /// <summary>
    /// All means this set places no constraint on the sample.
    /// </summary>
    internal SampleSet firstSet = SampleSet.All;
    internal SampleSet secondSet = SampleSet.All;
    internal SampleHitSound(string s)
    {
        string sX = s;

        //Determine Hitsounds
        SampleSet tempSampleset;
        if (StringTools.TryParseEnum(sX, out tempSampleset) && tempSampleset != SampleSet.None)
        {
            firstSet = tempSampleset;
            hasFirstSet = true;
            // Cuts the recognised name's length off the front before looking for the next part.
            sX = sX.Substring(firstSet.ToString().Length, sX.Length - firstSet.ToString().Length);
            if (StringTools.TryParseEnum<SampleSet>(sX, out tempSampleset) && tempSampleset != SampleSet.None)
            {
                secondSet = tempSampleset;
                hasSecondSet = true;
                sX = sX.Substring(secondSet.ToString().Length, sX.Length - secondSet.ToString().Length);
            }
        }

        HitSoundSet tempHitsound;
        // None and Normal are not taken as an addition.
        if (StringTools.TryParseEnum(sX, out tempHitsound) && tempHitsound != HitSoundSet.None && tempHitsound != HitSoundSet.Normal)
        {
            addition = tempHitsound;
            sX = sX.Substring(addition.ToString().Length, sX.Length - addition.ToString().Length);
        }

        int tempCustomSampleSet;
        // Whatever is left must parse entirely as an integer to become the custom index.
        if (int.TryParse(sX, out tempCustomSampleSet))
        {
            index = (CustomSampleSet)tempCustomSampleSet;
            hasIndex = true;
        }

        // When an addition follows a single sample set, that set moves to second place, so it
        // constrains the sample's addition set instead of its main set. ToString still prints it
        // in the same spot, so the round-trip check passes.
        if (addition != HitSoundSet.None && hasFirstSet && !hasSecondSet)
        {
            secondSet = firstSet;
            firstSet = SampleSet.All;
            hasFirstSet = false;
            hasSecondSet = true;
        }

        // Round-trip check: any leftover text or text written differently from the enum names
        // makes the rebuilt string differ.
        if (!ToString().Equals(GetHitType().ToString() + s))
        {
            throw new Exception("Special formatting differs from actual format. - " + ToString());
        }
    }

    internal override HitType GetHitType()
    {
        return HitType.HitSound;
    }

    /// <summary>
    /// Each condition is skipped when its part is unset. The second set must match the sample's
    /// addition set, or its main set when the sample has no addition set. Only a sample passing
    /// every condition starts the transformations.
    /// </summary>
    internal override void Apply(Frame frame, HitObjectData data, Sprite sprite)
    {
        AudioEngine.AddSampleCallback(new SampleHandler(obj =>
        {
            if (firstSet != SampleSet.All && obj.SampleSet != firstSet)
                return;
            if (secondSet != SampleSet.All && obj.SampleAdditionSet != secondSet)
            {
                if (obj.SampleAdditionSet != SampleSet.None || obj.SampleSet != secondSet)
                    return;
            }
            if (addition != HitSoundSet.None && !HitSoundHelper.Matches(obj.ObjectHitsound, addition))
            {
                return;
            }
            if (hasIndex && obj.CustomIndex != index)
                return;

            StartTransformations(frame, data, sprite, false);
        }));
    }

    /// <summary>
    /// Hit type name followed by each present part in parse order; the constructor depends on this
    /// order for its check.
    /// </summary>
    public override string ToString()
    {
        HitType objectType = GetHitType();

        String collect = objectType.ToString();

        if (hasFirstSet)
            collect += firstSet.ToString();
        if (hasSecondSet)
            collect += secondSet.ToString();
        if (addition != HitSoundSet.None)
            collect += addition.ToString();
        if (hasIndex)
            collect += ((int)index).ToString();

        return collect;
    }
}
