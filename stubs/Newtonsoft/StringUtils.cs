// Stands in for Newtonsoft.Json's internal StringUtils: formatting with a culture, and kebab-case names.
using System;
using System.Globalization;
using System.Text;

public static class StringUtils
{
    public static string FormatWith(string format, IFormatProvider provider, object arg0) => string.Format(provider, format, arg0);

    private enum State { Start, Lower, Upper, NewWord }

    /// <summary>"MyURLValue" gives "my-url-value": a dash before each new word, all lower case.</summary>
    public static string ToKebabCase(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        const char separator = '-';
        StringBuilder sb = new StringBuilder();
        State state = State.Start;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == ' ')
            {
                if (state != State.Start)
                    state = State.NewWord;
            }
            else if (char.IsUpper(c))
            {
                // In a run of capitals, the last one starts a new word when lower case follows ("URLValue").
                if (state == State.Upper ? i + 1 < s.Length && !char.IsUpper(s[i + 1]) && s[i + 1] != separator : state != State.Start)
                    sb.Append(separator);
                sb.Append(char.ToLower(c, CultureInfo.InvariantCulture));
                state = State.Upper;
            }
            else if (c == separator)
            {
                sb.Append(separator);
                state = State.Start;
            }
            else
            {
                if (state == State.NewWord)
                    sb.Append(separator);
                sb.Append(c);
                state = State.Lower;
            }
        }
        return sb.ToString();
    }
}
