/// <summary>One edit of a formatted message: a text and the place in the output it stands for.</summary>
public class TaggedPair
{
    public TaggedPair(string text, int position, int length)
    {
        Text = text;
        Position = position;
        Length = length;
    }

    public string Text { get; }

    public int Position { get; set; }

    public int Length { get; }
}
