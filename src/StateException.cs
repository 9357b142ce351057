/*
 * Sealed exception derived from ApplicationRuntimeException that adds no state of its own; each
 * constructor only forwards message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

[Serializable]
[ComVisible(false)]
public sealed class StateException : ApplicationRuntimeException
{
    protected StateException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public StateException()
    {
    }

    public StateException(string message) : base(message)
    {
    }

    public StateException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
