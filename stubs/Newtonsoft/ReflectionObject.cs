// Stands in for Newtonsoft.Json's internal ReflectionObject: a type's creator and its named members, called by
// reflection. Members are read through parameterless public methods.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Serialization;

public sealed class ReflectionObject
{
    private readonly Dictionary<string, MethodInfo> members = new Dictionary<string, MethodInfo>();

    public ObjectConstructor<object> Creator { get; private set; }

    public static ReflectionObject Create(Type t, MethodBase creator, params string[] memberNames)
    {
        ReflectionObject factory = new ReflectionObject();
        factory.Creator = args => creator is ConstructorInfo constructor ? constructor.Invoke(args) : creator.Invoke(null, args);
        foreach (string name in memberNames)
            factory.members[name] = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
        return factory;
    }

    /// <summary>The value the member named <paramref name="member"/> returns for <paramref name="target"/>.</summary>
    public object GetValue(object target, string member) => members[member].Invoke(target, null);
}
