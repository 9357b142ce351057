// Stands in for Newtonsoft.Json's internal JsonWriter.WriteToken(reader, writeChildren, writeDateConstructorAsDate,
// writeComments) in the one form the program calls: the reader's current token alone, no date conversion.
using Newtonsoft.Json;

public static class JsonWriterTokens
{
    public static void WriteToken(this JsonWriter writer, JsonReader reader, bool writeChildren, bool writeDateConstructorAsDate, bool writeComments)
    {
        if (writeComments || reader.TokenType != JsonToken.Comment)
            writer.WriteToken(reader.TokenType, reader.Value);
    }
}
