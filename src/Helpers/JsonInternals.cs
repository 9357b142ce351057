using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>The JSON reader's members under the names the program calls them by.</summary>
internal static class JsonReaderMembers
{
    /// <summary>Reads on past comments (and starts a reader that has read nothing); false at the end of the input.</summary>
    internal static bool MoveToContent(this JsonReader reader)
    {
        JsonToken token = reader.TokenType;
        while (token == JsonToken.None || token == JsonToken.Comment)
        {
            if (!reader.Read())
                return false;
            token = reader.TokenType;
        }
        return true;
    }
}

internal static partial class JsonTokens
{
    /// <summary>A token that is a whole value by itself.</summary>
    internal static bool IsPrimitiveToken(JsonToken token)
    {
        switch (token)
        {
            case JsonToken.Integer:
            case JsonToken.Float:
            case JsonToken.String:
            case JsonToken.Boolean:
            case JsonToken.Null:
            case JsonToken.Undefined:
            case JsonToken.Date:
            case JsonToken.Bytes:
                return true;
            default:
                return false;
        }
    }
}

/// <summary>One step of a JSON path: picks tokens out of the current ones.</summary>
internal abstract class PathFilter
{
    /// <summary>The tokens this step picks from <paramref name="current"/>.</summary>
    public abstract IEnumerable<JToken> ExecuteFilter(JToken root, IEnumerable<JToken> current, bool errorWhenNoMatch);

    /// <summary>Item <paramref name="index"/> of an array; null (or, when asked, an error) if there is none.</summary>
    internal static JToken GetTokenIndex(JToken token, bool errorWhenNoMatch, int index)
    {
        if (token is JArray array)
        {
            if (index < array.Count)
                return array[index];
            if (errorWhenNoMatch)
                throw new JsonException(string.Format(CultureInfo.InvariantCulture, "Index {0} outside the bounds of JArray.", index));
            return null;
        }
        if (errorWhenNoMatch)
            throw new JsonException(string.Format(CultureInfo.InvariantCulture, "Index {0} not valid on {1}.", index, token.GetType().Name));
        return null;
    }
}
