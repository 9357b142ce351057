// Stands in for Newtonsoft.Json's internal ReflectionUtils: whether a type admits null.
using System;

public static class ReflectionUtils
{
    /// <summary>Reference types and Nullable&lt;T&gt; admit null.</summary>
    public static bool IsNullable(Type t) => !t.IsValueType || IsNullableType(t);

    public static bool IsNullableType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
}
