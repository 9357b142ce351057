/*
 * Wraps another JsonReader so that every token it reads is also written, indented, into an
 * in-memory text log. Each Read and ReadAs call passes to the inner reader first, then copies the
 * token the inner reader now sits on into a JsonTextWriter backed by a StringWriter. GetLog
 * returns everything written so far. The position properties and line info all come from the inner
 * reader, so callers see exactly the state the inner reader has.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

internal sealed class JsonReaderLogger : JsonReader, IJsonLineInfo
{
    private readonly JsonReader innerReader;
    private readonly JsonTextWriter textWriter;
    private readonly StringWriter stringWriter;

    public JsonReaderLogger(JsonReader innerReader)
    {
        this.innerReader = innerReader;
        // Invariant culture keeps numbers and dates in the log formatted the same on every
        // machine, and a header line from StringTable is written before any token.
        stringWriter = new StringWriter(CultureInfo.InvariantCulture);
        stringWriter.Write(StringTable.Get(-1423642364) + Environment.NewLine);
        textWriter = new JsonTextWriter(stringWriter);
        textWriter.Formatting = Formatting.Indented;
    }

    public string GetLog()
    {
        return stringWriter.ToString();
    }

    public override bool Read()
    {
        // The inner read has to come first, because LogCurrentToken copies whatever token the
        // inner reader is on; swapping the two lines would log the previous token instead of the
        // new one.
        bool result = innerReader.Read();
        LogCurrentToken();
        return result;
    }

    public override int? ReadAsInt32()
    {
        int? result = innerReader.ReadAsInt32();
        LogCurrentToken();
        return result;
    }

    public override string ReadAsString()
    {
        string result = innerReader.ReadAsString();
        LogCurrentToken();
        return result;
    }

    public override byte[] ReadAsBytes()
    {
        byte[] result = innerReader.ReadAsBytes();
        LogCurrentToken();
        return result;
    }

    public override decimal? ReadAsDecimal()
    {
        decimal? result = innerReader.ReadAsDecimal();
        LogCurrentToken();
        return result;
    }

    public override double? ReadAsDouble()
    {
        double? result = innerReader.ReadAsDouble();
        LogCurrentToken();
        return result;
    }

    public override bool? ReadAsBoolean()
    {
        bool? result = innerReader.ReadAsBoolean();
        LogCurrentToken();
        return result;
    }

    public override DateTime? ReadAsDateTime()
    {
        DateTime? result = innerReader.ReadAsDateTime();
        LogCurrentToken();
        return result;
    }

    public override DateTimeOffset? ReadAsDateTimeOffset()
    {
        DateTimeOffset? result = innerReader.ReadAsDateTimeOffset();
        LogCurrentToken();
        return result;
    }

    /// <summary>
    /// Children are not written, so a StartObject or StartArray logs only itself and the writer
    /// never advances the inner reader past what the caller has read. The last argument lets
    /// comment tokens into the log too.
    /// </summary>
    public void LogCurrentToken()
    {
        textWriter.WriteToken(innerReader, false, false, true);
    }

    /// <summary>
    /// These overrides report the inner reader's state instead of the base JsonReader's own fields,
    /// which this wrapper never advances.
    /// </summary>
    public override int Depth
    {
        get { return innerReader.Depth; }
    }

    public override string Path
    {
        get { return innerReader.Path; }
    }

    public override char QuoteChar
    {
        get { return innerReader.QuoteChar; }
    }

    public override Newtonsoft.Json.JsonToken TokenType
    {
        get { return innerReader.TokenType; }
    }

    public override object Value
    {
        get { return innerReader.Value; }
    }

    public override Type ValueType
    {
        get { return innerReader.ValueType; }
    }

    /// <summary>
    /// Only the inner reader is closed, and the StringWriter is left alone, so GetLog still returns
    /// the full log after closing.
    /// </summary>
    public override void Close()
    {
        innerReader.Close();
    }

    bool IJsonLineInfo.HasLineInfo()
    {
        // Line info is optional on readers. If the inner reader does not implement IJsonLineInfo,
        // HasLineInfo is false and LineNumber and LinePosition both report 0.
        IJsonLineInfo lineInfo = innerReader as IJsonLineInfo;
        return lineInfo != null && lineInfo.HasLineInfo();
    }

    int IJsonLineInfo.LineNumber
    {
        get
        {
            IJsonLineInfo lineInfo = innerReader as IJsonLineInfo;
            if (lineInfo == null)
                return 0;
            return lineInfo.LineNumber;
        }
    }

    int IJsonLineInfo.LinePosition
    {
        get
        {
            IJsonLineInfo lineInfo = innerReader as IJsonLineInfo;
            if (lineInfo == null)
                return 0;
            return lineInfo.LinePosition;
        }
    }
}
