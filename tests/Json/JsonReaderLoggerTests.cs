/*
 * Checks that JsonReaderLogger passes tokens from a wrapped reader through to a serializer and
 * keeps a log of what was read.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class JsonReaderLoggerTests
{
    [Fact]
    public void LoggerRecordsWhatIsRead()
    {
        string json = "{\"a\":[1,\"x\"],\"b\":null}";
        JsonReaderLogger logger = new JsonReaderLogger(new JsonTextReader(new StringReader(json)));
        JObject read = JsonSerializer.Create().Deserialize<JObject>(logger);

        Assert.Equal(1, (int)read["a"][0]);
        // The log is a fixed first line followed by the JSON that was read, indented.
        Assert.Equal("-1423642364" + Environment.NewLine + JToken.Parse(json).ToString(Formatting.Indented), logger.GetLog());
        Assert.Equal(1, ((IJsonLineInfo)logger).LineNumber);
    }
}
