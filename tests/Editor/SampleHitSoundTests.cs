/*
 * Checks the SampleHitSound storyboard trigger: how its text splits into a main set, an addition
 * set, an addition and an optional index, which texts are refused, and which played hit sounds
 * make an applied trigger start its transformations on a sprite.
 */
using System;
using Microsoft.Xna.Framework;
using osu.Audio;
using Xunit;
using Color = Microsoft.Xna.Framework.Graphics.Color;

public class SampleHitSoundTests : IDisposable
{
    /// <summary>
    /// Clears the sample callbacks after every test, so a trigger applied in one test cannot react
    /// to a sound played in another.
    /// </summary>
    public void Dispose() => AudioEngine.ClearSampleCallbacks();

    [Theory]
    [InlineData("Whistle", (int)SampleSet.All, (int)SampleSet.All, (int)HitSoundSet.Whistle, -1)]
    [InlineData("Drum", (int)SampleSet.Drum, (int)SampleSet.All, (int)HitSoundSet.None, -1)]
    [InlineData("DrumSoft", (int)SampleSet.Drum, (int)SampleSet.Soft, (int)HitSoundSet.None, -1)]
    // One set before an addition is the addition's set.
    [InlineData("SoftClap2", (int)SampleSet.All, (int)SampleSet.Soft, (int)HitSoundSet.Clap, 2)]
    [InlineData("NormalDrumFinish", (int)SampleSet.Normal, (int)SampleSet.Drum, (int)HitSoundSet.Finish, -1)]
    [InlineData("", (int)SampleSet.All, (int)SampleSet.All, (int)HitSoundSet.None, -1)]
    public void ReadsSetsAdditionAndIndex(string text, int first, int second, int addition, int index)
    {
        // Read is given the whole word with its "HitSound" prefix; the trigger keeps what follows
        // it.
        SampleHitSound trigger = (SampleHitSound)HitObject.Read("HitSound" + text);
        // A missing set reads as All and a missing addition as None; hasIndex is false unless
        // digits end the text.
        Assert.Equal(new object[] { (SampleSet)first, (SampleSet)second, (HitSoundSet)addition, index >= 0 }, new object[] { trigger.firstSet, trigger.secondSet, trigger.addition, trigger.hasIndex });
        // With no index given, index reads 0.
        Assert.Equal(Math.Max(index, 0), (int)trigger.index);
        // ToString gives back exactly the text that was read, so "SoftClap2" comes back as
        // "HitSoundSoftClap2".
        Assert.Equal("HitSound" + text, trigger.ToString());
    }

    [Theory]
    [InlineData("Whistlex")]
    [InlineData("2Soft")]
    [InlineData("WhistleNormal")]
    public void TextWithLeftoversIsRefused(string text)
    {
        // Trailing text, a leading number and a set after the addition all throw a plain
        // Exception; Assert.Throws fails if the thrown type is a subclass.
        Assert.Throws<Exception>(() => new SampleHitSound(text));
    }

    [Theory]
    [InlineData("Whistle", (int)SampleSet.Soft, (int)SampleSet.None, (int)(HitSoundSet.Normal | HitSoundSet.Whistle), 0, true)]
    [InlineData("Whistle", (int)SampleSet.Soft, (int)SampleSet.None, (int)(HitSoundSet.Normal | HitSoundSet.Clap), 0, false)]
    [InlineData("Soft", (int)SampleSet.Drum, (int)SampleSet.None, (int)HitSoundSet.Normal, 0, false)]
    // The addition set is matched by the main set of a sound with no addition set of its own.
    [InlineData("DrumClap", (int)SampleSet.Drum, (int)SampleSet.None, (int)HitSoundSet.Clap, 0, true)]
    [InlineData("DrumClap", (int)SampleSet.Normal, (int)SampleSet.Soft, (int)HitSoundSet.Clap, 0, false)]
    [InlineData("NormalDrumClap", (int)SampleSet.Normal, (int)SampleSet.Drum, (int)HitSoundSet.Clap, 0, true)]
    [InlineData("Finish3", (int)SampleSet.Normal, (int)SampleSet.None, (int)HitSoundSet.Finish, 3, true)]
    [InlineData("Finish3", (int)SampleSet.Normal, (int)SampleSet.None, (int)HitSoundSet.Finish, 0, false)]
    public void FiresOnlyForAMatchingHitSound(string text, int set, int additionSet, int sounds, int index, bool fires)
    {
        // The sprite starts with no transformations, so its count is 1 afterwards only if the
        // trigger copied its fade in.
        Sprite sprite = new Sprite(null, Vector2.Zero, 0, true, Color.White);
        HitObjectData data = new HitObjectData();
        data.Transformations.Add(new Transformation(AnimationType.Fade, 1, 0, 0, 100));
        new SampleHitSound(text).Apply(new Frame(), data, sprite);

        GameClock.PlayHitSound(new SampleInfo((HitSoundSet)sounds, (SampleSet)set, 100, index, (SampleSet)additionSet), 0, true);
        // For example, "Finish3" fires for index 3 but not for index 0, and "Soft" does not fire
        // for a sound in the Drum set.
        Assert.Equal(fires ? 1 : 0, sprite.Transformations.Count);
    }
}
