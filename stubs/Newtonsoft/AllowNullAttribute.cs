// Stands in for the AllowNull attribute that Newtonsoft.Json keeps internally for frameworks whose base library
// lacks it: it marks a parameter that accepts null and does nothing at run time.
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
