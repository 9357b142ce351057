/*
 * Rewrites chat-style markup into HTML-like tags inside a MessageParse. For each converted span it
 * records a TaggedPair holding the markup to restore and the span's position and length in the
 * output. Parse runs fixed passes in order: underline, bold, italics, headings, quotes, empty
 * lines and dashes. Headings are recorded but not rewritten. A match that overlaps any pair
 * already recorded is skipped, so earlier passes take precedence.
 */
using System;
using System.Text.RegularExpressions;

[System.Runtime.InteropServices.ComVisible(false)]
public static class TextMarkup
{
    /// <summary>
    /// Single underscores not doubled on either side, with text that does not start with an
    /// underscore or whitespace.
    /// </summary>
    private static readonly Regex REG_UNDERLINE = new Regex(@"(?<!_)_((?![_\s]).*?)_(?!_)");
    /// <summary>
    /// Double asterisks not next to a third, with text that does not start with an asterisk or
    /// whitespace.
    /// </summary>
    private static readonly Regex REG_BOLD = new Regex(@"(?<!\*)\*\*((?![*\s]).*?)\*\*(?!\*)");
    private static readonly Regex REG_ITALICS = new Regex(@"\*((?![*\s]).*?)\*");
    /// <summary>
    /// Leading hashes up to the first line break; the captured text keeps that line break.
    /// </summary>
    private static readonly Regex REG_HEADING = new Regex(@"^(#{1,})(.*?[\r\n])", RegexOptions.IgnoreCase);
    private static readonly Regex REG_DASH = new Regex(@"(\s+?)(-+?)(\s+?)");
    private static readonly Regex REG_QUOTE = new Regex(@"^(?<!"")(?:>>|>>>|<<)(.*?)(?=$|$)");
    private static readonly Regex REG_EMPTY = new Regex("^((?:(?!\n|[A-Za-z\"<>#]).)*?)$");

    /// <summary>
    /// Records each match without editing Output. The position is set to the end of the whole
    /// match, and a trailing ] is dropped from the captured text and from its length.
    /// </summary>
    private static void PerformRegexRemove(Regex regex, MessageParse inputTuple, int startPos)
    {
        foreach (Match m in regex.Matches(inputTuple.Output, startPos))
        {
            int taggedLinkPosition = m.Index;
            string placeHolderText = m.Groups[1].Value;
            int currentLength = placeHolderText.Length;

            if (!string.IsNullOrEmpty(m.Groups[0].Value))
            {
                taggedLinkPosition += m.Groups[0].Value.Length;
                if (placeHolderText.EndsWith("]"))
                {
                    currentLength--;
                    placeHolderText = placeHolderText.Remove(placeHolderText.Length - 1);
                }
            }

            inputTuple.FeedBackPair.Add(new TaggedPair(placeHolderText, taggedLinkPosition, currentLength));
        }
    }

    private static void PerformRegexReplace(Regex regex, string early, string later, MessageParse inputTuple, int startPos)
    {
        // Matches come from Output before any edits, so later indexes are shifted by the net
        // length change so far. In "_a_ _b_" the first edit adds 5 characters, moving the second
        // match from 4 to 9.
        int changedAmount = 0;
        foreach (Match m in regex.Matches(inputTuple.Output, startPos))
        {
            int positionInInput = m.Index - changedAmount;
            // Both templates receive the whole match, group 1 and group 2, with a blank for a
            // missing group. The early text goes into Output and the later text is recorded for
            // restoring.
            string replacedText = String.Format(early, m.Groups[0], m.Groups.Count > 1 ? m.Groups[1].Value : String.Empty, m.Groups.Count > 2 ? m.Groups[2].Value : String.Empty).Trim();
            string retrievedText = String.Format(later, m.Groups[0], m.Groups.Count > 1 ? m.Groups[1].Value : String.Empty, m.Groups.Count > 2 ? m.Groups[2].Value : String.Empty).Trim();

            // Skips a match when either text is empty after trimming or its range overlaps an
            // already tagged pair, in whole or in part.
            if (replacedText.Length == 0 || retrievedText.Length == 0 || inputTuple.FeedBackPair.Find(t2 => (t2.Position <= positionInInput && t2.Position + t2.Length >= positionInInput + m.Length) || (positionInInput <= t2.Position && !(positionInInput + m.Length < t2.Position + t2.Length)) || (t2.Position < positionInInput + m.Length && positionInInput < t2.Position + t2.Length)) != null)
                continue;

            inputTuple.Output = inputTuple.Output.Remove(positionInInput, m.Length).Insert(positionInInput, replacedText);

            // Pairs after the edit shift by the change in length, so their positions stay valid in
            // the new Output.
            inputTuple.FeedBackPair.ForEach(t2 => t2.Position -= t2.Position > positionInInput ? m.Length - replacedText.Length : 0);
            inputTuple.FeedBackPair.Add(new TaggedPair(retrievedText, positionInInput, replacedText.Length));
            changedAmount += m.Length - replacedText.Length;
        }
    }

    /// <summary>
    /// startPos only sets where each pass starts matching; the result still holds the whole input.
    /// </summary>
    public static MessageParse Parse(string input, int startPos, int length)
    {
        MessageParse result = new MessageParse(input);

        PerformRegexReplace(REG_UNDERLINE, @"<u>{1}</u>", @"_{1}_", result, startPos);
        PerformRegexReplace(REG_BOLD, @"<b>{1}</b>", @"**{1}**", result, startPos);
        PerformRegexReplace(REG_ITALICS, @"<u>{1}</u>", @"_{1}_", result, startPos);

        PerformRegexRemove(REG_HEADING, result, startPos);

        PerformRegexReplace(REG_QUOTE, @"<blockquote>{1}<br />", @"<<{1}", result, startPos);
        PerformRegexReplace(REG_EMPTY, @"<blockquote>{1}<br />", @"<<", result, startPos);

        // A run of length hyphens. A length of zero or less leaves it empty, and then every dash
        // match is skipped because its replacement trims to nothing.
        string DashDash = String.Empty;
        while (length-- > 0)
            DashDash += @"-";
        PerformRegexReplace(REG_DASH, DashDash, @"<blockquote>{1}<br />", result, startPos);

        return result;
    }
}
