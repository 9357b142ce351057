// Stands in for Newtonsoft.Json's internal JsonSerializationException.Create: a serialization error whose
// message carries the reader's path and line info.
using System;
using Newtonsoft.Json;

[Serializable]
public class JsonExceptions : JsonSerializationException
{
    private JsonExceptions(string message, string path, int lineNumber, int linePosition)
        : base(message, path, lineNumber, linePosition, null)
    {
    }

    public static JsonExceptions Create(JsonReader reader, string message)
    {
        IJsonLineInfo lineInfo = reader as IJsonLineInfo;
        bool hasLineInfo = lineInfo != null && lineInfo.HasLineInfo();
        return new JsonExceptions(MessageFormatter.Format(lineInfo, reader.Path, message), reader.Path,
            hasLineInfo ? lineInfo.LineNumber : 0, hasLineInfo ? lineInfo.LinePosition : 0);
    }
}
