/*
 * Reads the storyboard part of a beatmap file line by line and builds sprites, each with its fade
 * and colour commands, grouped by layer. Read carries three pieces of state across lines: whether
 * it is inside the events section, the sprite being filled, and the open trigger group. It takes
 * each line's count of leading spaces and underscores as the line's depth. AddSprite loads the
 * image from the beatmap's folder and files the sprite under its layer. ReadCommand turns one
 * command line into a Transformation. ApplyTriggers later hands each stored trigger its group and
 * its sprite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using osu.Audio;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace osu.GameplayElements.Events
{
    /// <summary>The storyboard's layers, back to front.</summary>
    internal enum StoryLayer
    {
        Background,
        Fail,
        Pass,
        Foreground
    }

    /// <summary>
    /// A beatmap's storyboard: its events by layer, and which layers are shown. Read from the <c>[Events]</c> section
    /// of the beatmap file in its plainest form: <c>Sprite,layer,origin,"file",x,y</c>, under it (one space or
    /// underscore in) <c>F,easing,start,end,from[,to]</c>, <c>C,easing,start,end,r,g,b[,r,g,b]</c> and
    /// <c>T,trigger[,start,end]</c>, and under a trigger (two in) the commands it starts, timed from its firing.
    /// </summary>
    internal sealed class StoryboardEvents
    {
        internal readonly List<Frame>[] EventsByLayer = { new List<Frame>(), new List<Frame>(), new List<Frame>(), new List<Frame>() };
        internal readonly bool[] LayerVisible = { true, true, true, true };

        internal static StoryboardEvents Read(string path)
        {
            StoryboardEvents events = new StoryboardEvents();
            Frame frame = null;
            HitObjectData group = null;
            bool inEvents = false;
            foreach (string raw in File.ReadAllLines(path))
            {
                // Any line that starts with a bracket is a section header: it turns reading on for
                // [Events] and off for any other section. The [Events] line itself then passes on
                // as a depth-0 line that is not a sprite, which only clears the current sprite.
                if (raw.StartsWith("["))
                    inEvents = raw.Trim() == "[Events]";
                if (!inEvents || raw.Trim().Length == 0 || raw.StartsWith("//"))
                    continue;
                // Spaces and underscores are counted together, so " F" and "_F" have depth 1,
                // while "  F" and " _F" have depth 2.
                int depth = raw.Length - raw.TrimStart(' ', '_').Length;
                string[] p = raw.TrimStart(' ', '_').Split(',');
                // Any line at depth 0 or 1 other than a trigger closes the open trigger, so a
                // depth-1 command after a trigger goes back to the sprite.
                if (depth < 2 && p[0] != "T")
                    group = null;
                if (depth == 0)
                    frame = p[0] == "Sprite" ? events.AddSprite(p, Path.GetDirectoryName(path)) : null;
                else if (frame != null && depth == 1 && p[0] == "T")
                {
                    // Start and end are read only when the end is present. "T,x,100,200" gives 100
                    // to 200, while "T,x,100" gives 0 and 0.
                    group = new HitObjectData { StartTime = p.Length > 3 ? Int(p[2]) : 0, EndTime = p.Length > 3 ? Int(p[3]) : 0 };
                    // The trigger is stored with its group here and takes effect only when
                    // ApplyTriggers runs.
                    frame.Triggers.Add(new KeyValuePair<HitObject, HitObjectData>(HitObject.Read(p[1]), group));
                }
                else if (frame != null && (p[0] == "F" || p[0] == "C") && (depth == 1 || group != null))
                    (depth == 1 ? frame.Sprite.Transformations : group.Transformations).Add(ReadCommand(p));
            }
            return events;
        }

        private Frame AddSprite(string[] p, string folder)
        {
            string file = p[3].Trim('"');
            // An origin name that Enum.TryParse does not know leaves the default Origins value. An
            // unknown layer name, however, makes Enum.Parse throw, which stops Read.
            Enum.TryParse(p[2], out Origins origin);
            string image = Path.Combine(folder, file);
            // A missing image gives the sprite a null texture instead of failing.
            Texture texture = File.Exists(image) ? Texture.FromFile(image) : null;
            Frame frame = new Frame
            {
                Filename = file,
                Layer = (StoryLayer)Enum.Parse(typeof(StoryLayer), p[1]),
                Sprite = new Sprite(texture, origin, new Vector2(Int(p[4]), Int(p[5])), 0, true, Color.White)
            };
            // The layer's number indexes EventsByLayer, so StoryLayer's four members must match
            // the four lists in order.
            EventsByLayer[(int)frame.Layer].Add(frame);
            return frame;
        }

        private static Transformation ReadCommand(string[] p)
        {
            EasingType easing = (EasingType)Int(p[1]);
            // An empty end time makes the command end where it starts, so "F,0,500,,1" runs from
            // 500 to 500.
            int start = Int(p[2]), end = p[3].Length > 0 ? Int(p[3]) : start;
            if (p[0] == "C")
            {
                Color from = new Color((byte)Int(p[4]), (byte)Int(p[5]), (byte)Int(p[6]));
                // A second colour is read only when the line has ten parts; otherwise the first
                // colour holds throughout. Each channel is cast to a byte, so 300 wraps to 44.
                return new Transformation(from, p.Length > 9 ? new Color((byte)Int(p[7]), (byte)Int(p[8]), (byte)Int(p[9])) : from, start, end, easing);
            }
            float value = float.Parse(p[4], CultureInfo.InvariantCulture);
            // A fade without a second value holds the first value for the whole span. Values use
            // the invariant culture, so the decimal separator is always a dot.
            return new Transformation(AnimationType.Fade, value, p.Length > 5 ? float.Parse(p[5], CultureInfo.InvariantCulture) : value, start, end, easing);
        }

        /// <summary>
        /// Numbers are parsed as doubles and cut toward zero, so 12.7 becomes 12 and -0.5 becomes
        /// 0.
        /// </summary>
        private static int Int(string text) => (int)double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Makes every trigger of every event fire on its event's sprite from now on.</summary>
        internal void ApplyTriggers()
        {
            foreach (List<Frame> layer in EventsByLayer)
                foreach (Frame frame in layer)
                    frame.Triggers.ForEach(t => t.Key?.Apply(frame, t.Value, frame.Sprite));
        }
    }
}
