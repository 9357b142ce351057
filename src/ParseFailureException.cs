/*
 * Represents a JSON failure tied to a named source, derived from JsonException. Callers go through
 * the internal Create factories. The writer overload uses the writer's current path as the source
 * name. Both factories run the message through MessageFormatter.Format and then keep the source
 * name for SourceName.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

[Serializable]
[ComVisible(false)]
public sealed class ParseFailureException : JsonException
{
    /// <summary>
    /// Set only by the three-argument constructor, so SourceName is null after any other
    /// constructor, including deserialization.
    /// </summary>
    private readonly string sourceName;

    public ParseFailureException()
    {
    }

    public ParseFailureException(string message) : base(message)
    {
    }

    public ParseFailureException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public ParseFailureException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public ParseFailureException(string message, string sourceName, Exception innerException) : base(message, innerException)
    {
        this.sourceName = sourceName;
    }

    public string SourceName
    {
        get { return sourceName; }
    }

    internal static ParseFailureException Create(JsonWriter writer, string message, Exception innerException)
    {
        return Create(writer.GetPath(), message, innerException);
    }

    internal static ParseFailureException Create(string sourceName, string message, Exception innerException)
    {
        // The message is replaced before construction, so Message holds the formatted text while
        // SourceName keeps the unformatted name.
        message = MessageFormatter.Format(null, sourceName, message);
        return new ParseFailureException(message, sourceName, innerException);
    }
}
