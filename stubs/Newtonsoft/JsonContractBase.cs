// Stands in for Newtonsoft.Json's JsonContract as a base class: the package's constructor is internal.
using System;

public abstract class JsonContractBase
{
    protected JsonContractBase(Type underlyingType)
    {
        UnderlyingType = underlyingType;
    }

    /// <summary>The type the contract describes.</summary>
    public Type UnderlyingType { get; }
}
