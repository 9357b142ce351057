using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class CachingContractResolver : tz
{
    public CachingContractResolver()
    {
        cbp settings = new cbp();
        settings.wdq(true);
        settings.wdu(true);
        ajpy = settings;
    }

    internal override bjh __n33c32ee1371c415f9eabdd79()
    {
        return SharedState;
    }

    private static readonly Object CacheLock = new Object();
    private static readonly bjh SharedState = new bjh();
    private static Dictionary<acp<Type, Type>, nx> contractCache;

    public override nx ResolveContract(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(StringTable.hzm(-1423664973));
        }
        // The key pairs the resolver's runtime type with the target type, so subclasses that share
        // this static cache never get each other's contracts.
        acp<Type, Type> key = new acp<Type, Type>(this.GetType(), type);
        Dictionary<acp<Type, Type>, nx> cache = CachingContractResolver.contractCache;
        nx contract;
        // Reads take no lock. A miss builds the contract outside the lock, so two threads can both
        // build one for the same type, and the last write wins.
        if ((cache == null || !cache.TryGetValue(key, out contract)))
        {
            contract = this.__n1cf2e8095e08d5065657f67b(type);
            lock (CachingContractResolver.CacheLock)
            {
                cache = CachingContractResolver.contractCache;
                Dictionary<acp<Type, Type>, nx> updated = (cache != null) ? (new Dictionary<acp<Type, Type>, nx>(cache)) : (new Dictionary<acp<Type, Type>, nx>());
                updated[key] = contract;
                CachingContractResolver.contractCache = updated;
            }
        }
        return contract;
    }
}
