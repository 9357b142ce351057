/*
 * Checks that the program's exception types survive a BinaryFormatter round trip with their type,
 * message and inner exception, and that a ParseFailureException built from a JSON writer takes its
 * source name and path from the writer's position.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Xunit;

public class ExceptionTests
{
    [Fact]
    public void ExceptionsKeepMessageAndCauseThroughSerialization()
    {
        Exception cause = new InvalidOperationException("cause");
        Exception[] thrown =
        {
            new ApplicationRuntimeException("failed", cause), new AppException2("failed", cause),
            new StateException("failed", cause), new EngineException("failed", cause),
            new ParseFailureException("failed", cause), new PositionedException("failed", cause),
        };
        foreach (Exception e in thrown)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, e);
            stream.Position = 0;
            Exception read = (Exception)formatter.Deserialize(stream);
            // The copy that is read back must be the exact type, not a base type.
            Assert.IsType(e.GetType(), read);
            Assert.Equal("failed", read.Message);
            Assert.Equal("cause", read.InnerException.Message);
        }
    }

    [Fact]
    public void WriterFailureNamesTheContainerBeingWritten()
    {
        // The writer is left inside an array under the property "items" with one value written;
        // both the source name and the path in the message then read "items".
        JsonTextWriter writer = new JsonTextWriter(new StringWriter());
        writer.WriteStartObject();
        writer.WritePropertyName("items");
        writer.WriteStartArray();
        writer.WriteValue(1);

        ParseFailureException e = ParseFailureException.Create(writer, "Bad value", null);
        Assert.Equal("items", e.SourceName);
        // The message is the given text, then a full stop, then the path clause.
        Assert.Equal("Bad value. Path 'items'.", e.Message);
    }
}
