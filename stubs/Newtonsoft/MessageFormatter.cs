// Stands in for Newtonsoft.Json's internal JsonPosition.FormatMessage: the message with the JSON path and line
// info appended.
using System;
using System.Globalization;
using Newtonsoft.Json;

/// <summary>
/// Trims a message that does not end in a newline and closes it with a period before the path
/// clause.
/// </summary>
public static class MessageFormatter
{
    public static string Format(IJsonLineInfo lineInfo, string path, string message)
    {
        if (!message.EndsWith(Environment.NewLine, StringComparison.Ordinal))
        {
            message = message.Trim();
            if (!message.EndsWith(".", StringComparison.Ordinal))
                message += ".";
            message += " ";
        }
        message += string.Format(CultureInfo.InvariantCulture, "Path '{0}'", path);
        if (lineInfo != null && lineInfo.HasLineInfo())
            message += string.Format(CultureInfo.InvariantCulture, ", line {0}, position {1}", lineInfo.LineNumber, lineInfo.LinePosition);
        return message + ".";
    }
}
