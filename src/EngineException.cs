/*
 * Sealed exception type with the standard constructors: none, message, message plus inner
 * exception, and the serialization constructor used when deserializing.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public sealed class EngineException : Exception {
    public EngineException() { }
    public EngineException(string message) : base(message) { }
    public EngineException(string message, Exception inner) : base(message, inner) { }
    public EngineException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
