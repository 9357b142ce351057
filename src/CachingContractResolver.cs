using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using bjh = Newtonsoft.Json.DefaultJsonNameTable;
using cbp = Newtonsoft.Json.Serialization.CamelCaseNamingStrategy;
using nx = Newtonsoft.Json.Serialization.JsonContract;
using tz = ContractResolverBase;

[ComVisible(false)]
public sealed class CachingContractResolver : tz
{
    public CachingContractResolver()
    {
        cbp settings = new cbp();
        settings.ProcessDictionaryKeys = true;
        settings.OverrideSpecifiedNames = true;
        NamingStrategy = settings;
    }

    internal override bjh GetNameTable()
    {
        return SharedState;
    }

    private static readonly Object CacheLock = new Object();
    private static readonly bjh SharedState = new bjh();
    private static Dictionary<StructMultiKey<Type, Type>, nx> contractCache;

    public override nx ResolveContract(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(StringTable.hzm(-1423664973));
        }
        // The key pairs the resolver's runtime type with the target type, so subclasses that share
        // this static cache never get each other's contracts.
        StructMultiKey<Type, Type> key = new StructMultiKey<Type, Type>(this.GetType(), type);
        Dictionary<StructMultiKey<Type, Type>, nx> cache = CachingContractResolver.contractCache;
        nx contract;
        // Reads take no lock. A miss builds the contract outside the lock, so two threads can both
        // build one for the same type, and the last write wins.
        if ((cache == null || !cache.TryGetValue(key, out contract)))
        {
            contract = this.CreateContract(type);
            lock (CachingContractResolver.CacheLock)
            {
                cache = CachingContractResolver.contractCache;
                Dictionary<StructMultiKey<Type, Type>, nx> updated = (cache != null) ? (new Dictionary<StructMultiKey<Type, Type>, nx>(cache)) : (new Dictionary<StructMultiKey<Type, Type>, nx>());
                updated[key] = contract;
                CachingContractResolver.contractCache = updated;
            }
        }
        return contract;
    }
}
