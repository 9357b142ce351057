using System.Collections.Generic;

namespace osu.Audio
{
    internal enum HitType
    {
        HitSound
    }

    /// <summary>
    /// A storyboard trigger: a condition that, each time it is met, starts a group of transformations on its event's
    /// sprite. Its text in the events section is the trigger's type name and its condition (<c>T,HitSoundWhistle</c>).
    /// </summary>
    internal abstract class HitObject
    {
        internal abstract HitType GetHitType();

        /// <summary>Makes the trigger fire on <paramref name="sprite"/> of <paramref name="frame"/> from now on.</summary>
        internal abstract void Apply(Frame frame, HitObjectData data, Sprite sprite);

        /// <summary>The trigger for a trigger's text, e.g. <c>HitSoundSoftWhistle2</c>; none for another kind.</summary>
        internal static HitObject Read(string text)
        {
            string name = HitType.HitSound.ToString();
            return text.StartsWith(name) ? new SampleHitSound(text.Substring(name.Length)) : null;
        }

        /// <summary>
        /// Starts the group's transformations on the sprite, their times counted from the audio clock's time, when
        /// that time lies in the group's window; <paramref name="keep"/> false first drops those a firing before
        /// started.
        /// </summary>
        protected void StartTransformations(Frame frame, HitObjectData data, Sprite sprite, bool keep)
        {
            int now = GameClock.CurrentTime;
            if (now < data.StartTime || (data.EndTime > data.StartTime && now > data.EndTime))
                return;
            if (!keep)
                sprite.Transformations.RemoveAll(data.Started.Contains);
            data.Started.Clear();
            foreach (Transformation t in data.Transformations)
            {
                Transformation started = t.Clone();
                started.StartTime += now;
                started.EndTime += now;
                data.Started.Add(started);
                sprite.Transformations.Add(started);
            }
        }
    }

    /// <summary>A trigger's group: its transformations (times from the firing) and the window it may fire in.</summary>
    internal sealed class HitObjectData
    {
        internal int StartTime;
        internal int EndTime;
        internal readonly List<Transformation> Transformations = new List<Transformation>();
        internal readonly List<Transformation> Started = new List<Transformation>();
    }
}
