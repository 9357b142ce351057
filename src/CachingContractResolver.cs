/*
 * Resolves Json.NET contracts with camel-case naming and caches them in one static dictionary
 * shared by all instances, keyed by resolver type and target type. A hit is read without locking.
 * On a miss the contract is built outside the lock; then, under the lock, the dictionary is
 * copied, the entry added and the reference swapped in, so a published dictionary is not changed
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

[ComVisible(false)]
public sealed class CachingContractResolver : ContractResolverBase
{
    public CachingContractResolver()
    {
        // OverrideSpecifiedNames applies camel casing even to explicitly given names such as
        // JsonProperty names, and ProcessDictionaryKeys applies it to dictionary keys.
        CamelCaseNamingStrategy strategy = new CamelCaseNamingStrategy();
        strategy.ProcessDictionaryKeys = true;
        strategy.OverrideSpecifiedNames = true;
        NamingStrategy = strategy;
    }

    internal override DefaultJsonNameTable GetNameTable()
    {
        // Every instance hands back the same static name table.
        return SharedState;
    }

    private static readonly Object CacheLock = new Object();
    private static readonly DefaultJsonNameTable SharedState = new DefaultJsonNameTable();
    private static Dictionary<StructMultiKey<Type, Type>, JsonContract> contractCache;

    public override JsonContract ResolveContract(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(StringTable.Get(-1423664973));
        }
        StructMultiKey<Type, Type> key = new StructMultiKey<Type, Type>(this.GetType(), type);
        Dictionary<StructMultiKey<Type, Type>, JsonContract> cache = CachingContractResolver.contractCache;
        JsonContract contract;
        // Two threads missing the same key can each build a contract; the later write replaces the
        // earlier one.
        if ((cache == null || !cache.TryGetValue(key, out contract)))
        {
            contract = this.CreateContract(type);
            lock (CachingContractResolver.CacheLock)
            {
                // Re-reading inside the lock keeps entries other threads added after the unlocked
                // read.
                cache = CachingContractResolver.contractCache;
                Dictionary<StructMultiKey<Type, Type>, JsonContract> updated = (cache != null) ? (new Dictionary<StructMultiKey<Type, Type>, JsonContract>(cache)) : (new Dictionary<StructMultiKey<Type, Type>, JsonContract>());
                updated[key] = contract;
                CachingContractResolver.contractCache = updated;
            }
        }
        return contract;
    }
}
