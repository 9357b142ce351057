namespace osu_common
{
    /// <summary>
    /// One hit object of a beatmap file: a line of its <c>[HitObjects]</c> section. In the key mode it is a note of a
    /// column; the modes' hit-object managers turn it into their own kinds (<see cref="Circle"/>, <see cref="HoldNote"/>...).
    /// </summary>
    internal class HitObject : HitContext
    {
        internal const int Slider = 2, Spinner = 8, Hold = 128;

        /// <summary>The key column in the key mode, set by its hit-object manager.</summary>
        internal int Column;
        /// <summary>The values of its line, for the kinds a manager makes of it.</summary>
        internal string[] Fields;

        internal HitObject()
        {
        }

        /// <summary>A copy of the beatmap's object as another kind.</summary>
        protected HitObject(HitObject source)
        {
            Position = source.Position;
            StartTime = source.StartTime;
            EndTime = source.EndTime;
            Type = source.Type;
            HitSound = source.HitSound;
            Column = source.Column;
        }

        internal float X { get => Position.X; set => Position.X = value; }

        internal bool IsType(int type) => (Type & type) != 0;

        internal NoteKind Kind => IsType(Hold) ? NoteKind.Hold : NoteKind.Normal;
    }
}

/// <summary>A key-mode note: tapped, or held to its end.</summary>
internal enum NoteKind
{
    Normal,
    Hold
}
