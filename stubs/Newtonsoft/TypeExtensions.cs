// Stands in for Newtonsoft.Json's internal TypeExtensions.
using System;

public static class TypeExtensions
{
    public static bool IsSealed(Type type) => type.IsSealed;
}
