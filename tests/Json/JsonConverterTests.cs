/*
 * Checks the JSON converters: one for SqlBinary and Binary values that writes base64 and reads
 * either base64 strings or arrays of numbers, and the TypedJsonConverter base, used here by a
 * private Version converter.
 */
using System;
using System.Data.Linq;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using Xunit;

public class JsonConverterTests
{
    /// <summary>
    /// Supplies only a typed write and a typed read of Version in its string form.
    /// </summary>
    private sealed class VersionConverter : TypedJsonConverter<Version>
    {
        public override void WriteJson(JsonWriter writer, Version value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

        public override Version ReadTypedJson(JsonReader reader, Type objectType, Version existingValue, bool hasExistingValue, JsonSerializer serializer)
            => new Version((string)reader.Value);
    }

    [Fact]
    public void BinaryConverterWritesBase64AndReadsBase64OrNumbers()
    {
        SqlBinaryJsonConverter converter = new SqlBinaryJsonConverter();
        Assert.Equal("\"AQID\"", JsonConvert.SerializeObject(new SqlBinary(new byte[] { 1, 2, 3 }), converter));
        Assert.Equal(new byte[] { 1, 2, 3 }, JsonConvert.DeserializeObject<SqlBinary>("\"AQID\"", converter).Value);
        // An array of numbers is read one byte per number, and the comment inside the array is
        // skipped.
        Assert.Equal(new byte[] { 4, 5 }, JsonConvert.DeserializeObject<SqlBinary>("[4, /* five */ 5]", converter).Value);

        Assert.Equal("\"AQID\"", JsonConvert.SerializeObject(new Binary(new byte[] { 1, 2, 3 }), converter));
        Assert.Equal(new byte[] { 1, 2 }, JsonConvert.DeserializeObject<Binary>("\"AQI=\"", converter).ToArray());
    }

    [Fact]
    public void BinaryConverterRefusesNullForAValueTypeAndOtherTokens()
    {
        SqlBinaryJsonConverter converter = new SqlBinaryJsonConverter();
        // A nullable target accepts null, but plain SqlBinary refuses it, giving the root as the
        // path.
        Assert.Null(JsonConvert.DeserializeObject<SqlBinary?>("null", converter));
        JsonSerializationException e = Assert.ThrowsAny<JsonSerializationException>(() => JsonConvert.DeserializeObject<SqlBinary>("null", converter));
        Assert.StartsWith("Cannot convert null value to System.Data.SqlTypes.SqlBinary. Path ''", e.Message);
        e = Assert.ThrowsAny<JsonSerializationException>(() => JsonConvert.DeserializeObject<SqlBinary>("{\"a\":[1,\"x\"]}", converter));
        // Only a string or an array can start a value; an object is refused, and the message names
        // the token.
        Assert.StartsWith("Unexpected token parsing binary. Expected String or StartArray, got StartObject.", e.Message);
    }

    [Fact]
    public void TypedConverterReadsAndWritesItsType()
    {
        VersionConverter converter = new VersionConverter();
        Assert.Equal("[\"1.2.3\"]", JsonConvert.SerializeObject(new[] { new Version(1, 2, 3) }, converter));
        Assert.Equal(new Version(4, 5), JsonConvert.DeserializeObject<Version[]>("[\"4.5\"]", converter)[0]);
        // The object overload is given a string instead of a Version and throws.
        Assert.ThrowsAny<JsonSerializationException>(() => converter.WriteJson(new JsonTextWriter(new System.IO.StringWriter()), "1.2", JsonSerializer.Create()));
    }
}
