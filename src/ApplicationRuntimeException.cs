/// <summary>
/// Exception type derived from ApplicationException whose four constructors only pass their
/// arguments to the base; the protected one rebuilds an instance from serialized data, and COM
/// cannot see the type.
/// </summary>
[System.Serializable][System.Runtime.InteropServices.ComVisible(false)]public class ApplicationRuntimeException:System.ApplicationException{protected ApplicationRuntimeException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context):base(info,context){}public ApplicationRuntimeException(){}public ApplicationRuntimeException(string message):base(message){}public ApplicationRuntimeException(string message,System.Exception innerException):base(message,innerException){}}
