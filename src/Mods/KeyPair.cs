/*
 * Holds two values used together as one key. The hash multiplies the first value's hash by 397 and
 * XORs in the second's, and the default comparers hash a null as 0.
 */
using System.Collections.Generic;

/// <summary>Two values taken as one key.</summary>
internal sealed class KeyPair<T1, T2>
{
    private readonly T1 first;
    private readonly T2 second;

    internal KeyPair(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }

    public override int GetHashCode() => EqualityComparer<T1>.Default.GetHashCode(first) * 397 ^ EqualityComparer<T2>.Default.GetHashCode(second);
}
