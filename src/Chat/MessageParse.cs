using System.Collections.Generic;

/// <summary>A chat message as formatted by TextMarkup: the rewritten text and one pair per edit made.</summary>
public class MessageParse
{
    public MessageParse(string input)
    {
        Output = input;
        Input = input;
    }

    /// <summary>The text as it was before formatting.</summary>
    public string Input { get; }

    public string Output { get; set; }

    public List<TaggedPair> FeedBackPair { get; } = new List<TaggedPair>();
}
