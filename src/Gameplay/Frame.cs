/// <summary>An event of a beatmap between two times: a break, a storyboard step.</summary>
internal partial class Frame
{
    internal int StartTime;
    internal int EndTime;

    internal int GetLength() => EndTime - StartTime;
}
