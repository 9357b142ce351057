// Stands in for Newtonsoft.Json's internal StructMultiKey<T1, T2>: two values compared together, as a dictionary key.
using System.Collections.Generic;

public readonly struct StructMultiKey<T1, T2>
{
    public readonly T1 Value1;
    public readonly T2 Value2;

    public StructMultiKey(T1 v1, T2 v2)
    {
        Value1 = v1;
        Value2 = v2;
    }

    public override int GetHashCode() => (Value1?.GetHashCode() ?? 0) ^ (Value2?.GetHashCode() ?? 0);

    public override bool Equals(object obj) => obj is StructMultiKey<T1, T2> key
        && EqualityComparer<T1>.Default.Equals(Value1, key.Value1) && EqualityComparer<T2>.Default.Equals(Value2, key.Value2);
}
