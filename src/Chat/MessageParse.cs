using System.Collections.Generic;

/// <summary>A chat message as formatted by TextMarkup: the rewritten text and one pair per edit made.</summary>
public class MessageParse
{
    public MessageParse(string input)
    {
        Output = input;
    }

    public string Output { get; set; }

    public List<TaggedPair> FeedBackPair { get; } = new List<TaggedPair>();
}
