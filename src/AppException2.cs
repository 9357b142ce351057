/*
 * Defines a sealed, serializable exception derived from ApplicationRuntimeException, whose
 * constructors each pass their arguments unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

using System.Runtime.InteropServices;

[Serializable()]
[ComVisible(false)]
public sealed class AppException2 : ApplicationRuntimeException
{
    /// <summary>
    /// Deserialization constructor: the base class restores the state from info and context.
    /// </summary>
    protected AppException2(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public AppException2()
    {
    }

    public AppException2(string message) : base(message)
    {
    }

    public AppException2(string message, Exception innerException) : base(message, innerException)
    {
    }

}
