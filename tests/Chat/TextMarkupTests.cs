/*
 * Checks TextMarkup.Parse, which turns chat markup into HTML-like tags and reports each
 * replacement in FeedBackPair. Each entry holds the markup's normalised source text and its
 * position and length in the output.
 */
using System.Linq;
using Xunit;

public class TextMarkupTests
{
    /// <summary>
    /// Writes each entry as text@position+length so that one string compares the whole list.
    /// </summary>
    private static string Tags(MessageParse parsed) => string.Join(" ", parsed.FeedBackPair.Select(t => t.Text + "@" + t.Position + "+" + t.Length));

    [Fact]
    public void MarkupTurnsIntoTagsWithThePlacesItReplaced()
    {
        MessageParse parsed = TextMarkup.Parse("a _u_ **b** *i* c", 0, 0);
        Assert.Equal("a <u>u</u> <b>b</b> <u>i</u> c", parsed.Output);
        // Positions are in the output: "<u>u</u>" starts at 2 and is 8 characters long. *i* is
        // reported as _i_ because it also becomes an underline.
        Assert.Equal("_u_@2+8 **b**@11+8 _i_@20+8", Tags(parsed));
    }

    [Fact]
    public void EarlierTagsMoveWithLaterEditsBeforeThem()
    {
        MessageParse parsed = TextMarkup.Parse("*i* **b**", 0, 0);
        Assert.Equal("<u>i</u> <b>b</b>", parsed.Output);
        // Tags are listed in the order matched, bold first. Bold, found at 4 in the input, ends up
        // at 9 because the earlier replacement of *i* by "<u>i</u>" adds 5 characters before it.
        Assert.Equal("**b**@9+8 _i_@0+8", Tags(parsed));
        // A later match that crosses an earlier tag's end is left as typed.
        parsed = TextMarkup.Parse("a _b **c_ d**", 0, 0);
        Assert.Equal("a <u>b **c</u> d**", parsed.Output);
        // The bold match would run from inside the underline to past its end, so it is left as
        // typed.
        Assert.Equal("_b **c_@2+12", Tags(parsed));
    }

    [Fact]
    public void QuotesHeadingsAndDashes()
    {
        Assert.Equal("<blockquote>hi<br />", TextMarkup.Parse(">>hi", 0, 0).Output);
        MessageParse heading = TextMarkup.Parse("## Title\n", 0, 0);
        // A heading keeps its text unchanged but still yields one ## entry.
        Assert.Equal("## Title\n", heading.Output);
        Assert.Equal("##", heading.FeedBackPair.Single().Text);
        MessageParse dash = TextMarkup.Parse("a - b", 0, 2);
        // With 2 as the third argument, the spaced dash becomes a double dash, reported at
        // position 1 with length 2; with 0, the text stays unchanged.
        Assert.Equal("a--b", dash.Output);
        Assert.Equal(new[] { 1, 2 }, new[] { dash.FeedBackPair[0].Position, dash.FeedBackPair[0].Length });
        Assert.Equal("a - b", TextMarkup.Parse("a - b", 0, 0).Output);
    }
}
