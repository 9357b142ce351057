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

    internal static bool zci(this JsonReader reader) => reader.MoveToContent();
    internal static JsonToken __nc595f69cda36c25db0834886(this JsonReader reader) => reader.TokenType;
    internal static object __nd8fb0b8fd4cbf3de198a46bb(this JsonReader reader) => reader.Value;
    internal static bool __n41e9e4c0e0b43f009bfef272(this JsonReader reader) => reader.Read();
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

    internal static bool agdd(JsonToken token) => IsPrimitiveToken(token);
}

/// <summary>One step of a JSON path: picks tokens out of the current ones.</summary>
internal abstract class PathFilter
{
    /// <summary>ExecuteFilter: the tokens this step picks from <paramref name="current"/>.</summary>
    public abstract IEnumerable<JToken> __n21f6be6673c1a7c1bafa842d(JToken root, IEnumerable<JToken> current, bool errorWhenNoMatch);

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

    internal static JToken ahlh(JToken token, bool errorWhenNoMatch, int index) => GetTokenIndex(token, errorWhenNoMatch, index);
}
