using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using osu_common;
using osu.Audio;
using HitObject = osu_common.HitObject;
using System.Text.RegularExpressions;

/// <summary>
/// The content of a beatmap file, a text file of <c>[Section]</c> headers. Read here: the <c>Key: Value</c>
/// lines of every section, and the <c>[TimingPoints]</c> and <c>[HitObjects]</c> lists
/// (<c>time,beatLength,...</c> and <c>x,y,time,type,hitSound,params...</c>).
/// </summary>
internal sealed partial class BeatmapData
{
    private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
    private readonly TimingPointList timingPoints = new TimingPointList();
    private readonly HitObjectList hitObjects = new HitObjectList();
    private readonly List<Frame> breaks = new List<Frame>();

    /// <summary>The breaks of the <c>[Events]</c> section.</summary>
    internal List<Frame> GetBreaks() => breaks;

    internal HitObjectList GetHitObjects() => hitObjects;

    internal TimingPointList GetTimingPoints() => timingPoints;

    internal string GetField(string key, string fallback) => fields.TryGetValue(key, out string value) ? value : fallback;

    internal double GetNumber(string key, double fallback) => fields.TryGetValue(key, out string value) ? Number(value) : fallback;

    /// <summary>A beatmap file starts with the line that names its format version (a name, then <c>file format v</c>).</summary>
    internal static bool IsBeatmapFile(string path)
    {
        using (StreamReader reader = new StreamReader(path))
            return Regex.IsMatch(reader.ReadLine() ?? string.Empty, @"^(\w+ )?file format v\d");
    }

    internal static BeatmapData Read(string path)
    {
        BeatmapData data = new BeatmapData();
        List<string> objectLines = new List<string>();
        string section = null;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("//"))
                continue;
            if (data.Version == 0 && line.Contains("file format v"))
                int.TryParse(line.Substring(line.LastIndexOf('v') + 1), out data.Version);
            if (line.StartsWith("["))
                section = line;
            else if (section == "[HitObjects]")
                objectLines.Add(line);
            else if (section == "[TimingPoints]")
            {
                string[] p = line.Split(',');
                try
                {
                    data.timingPoints.Add(new TimingPoint { Time = Number(p[0]), BeatLength = Number(p[1]), SampleIndex = p.Length > 4 ? int.Parse(p[4]) : 0, Kiai = p.Length > 7 && (int.Parse(p[7]) & 1) != 0, SampleSet = p.Length > 3 ? (SampleSet)int.Parse(p[3]) : SampleSet.None, Volume = p.Length > 5 ? int.Parse(p[5]) : 100 });
                }
                catch (Exception e) when (Unreadable(e))
                {
                }
            }
            else if (section == "[Events]" && (line.StartsWith("2,") || line.StartsWith("Break,")))
            {
                string[] p = line.Split(',');
                try
                {
                    data.breaks.Add(new BreakEvent((int)Number(p[1]), (int)Number(p[2])));
                }
                catch (Exception e) when (Unreadable(e))
                {
                }
            }
            else if (line.IndexOf(':') > 0)
                data.fields[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
        }

        // Slider ends need the timing points, which may stand after the objects in the file.
        foreach (string line in objectLines)
        {
            try
            {
                data.hitObjects.Add(data.ParseHitObject(line.Split(',')));
            }
            catch (Exception e) when (Unreadable(e))
            {
            }
        }
        return data;
    }

    /// <summary>A line with a value that is no number, or too few values, or a slider with no beat length in force, is passed over.</summary>
    private static bool Unreadable(Exception e) => e is FormatException || e is OverflowException || e is IndexOutOfRangeException;

    private HitObject ParseHitObject(string[] p)
    {
        HitObject h = new HitObject { X = (float)Number(p[0]), StartTime = (int)Number(p[2]), Type = int.Parse(p[3]), HitSound = int.Parse(p[4]), Fields = p };
        h.EndTime = h.StartTime;
        if (h.IsType(HitObject.Slider))
            h.EndTime += (int)(Number(p[7]) * int.Parse(p[6]) / (GetNumber("SliderMultiplier", 1.4) * 100) * (timingPoints.Exists(t => t.BeatLength > 0) ? GetBeatLength(h.StartTime, true) : throw new FormatException()));
        else if (h.IsType(HitObject.Spinner) || h.IsType(HitObject.Hold))
            h.EndTime = (int)Number(p[5].Split(':')[0]);
        return h;
    }

    private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
}
