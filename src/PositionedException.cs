/*
 * A JSON exception that also records a file name, line and column, which callers read through the
 * three getter methods. Position data can be supplied only from inside this assembly, through the
 * internal constructor.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;

[Serializable]
[System.Runtime.InteropServices.ComVisible(false)]
public sealed class PositionedException : JsonException {
    readonly int                     m_line;
    readonly int                     m_column;
    readonly String                  m_fileName;


    public PositionedException() {
    }
    public PositionedException(String message) : 
        base(message) {
    }
    public PositionedException(String message, Exception innerException) :
        base(message, innerException) {
    }
    public PositionedException(SerializationInfo info, StreamingContext context) :
        base(info, context) {
    }
    /// <summary>
    /// Only this constructor sets the position fields; every other one leaves line and column at
    /// zero and the file name null.
    /// </summary>
    internal PositionedException(String message, Exception innerException, String fileName, int line, int column) :
        base(message, innerException) {
        m_fileName = fileName;
        m_line  = line;
        m_column = column;
    }
    public int GetLine() {
        return m_line;
    }
    public int GetColumn() {
        return m_column;
    }
    public String GetFileName () {
        return m_fileName;
    }
}
