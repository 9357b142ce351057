/*
 * Keys a mod instance by its Mods value, hashing that value together with the runtime type.
 */
using System;
using osu_common;

public sealed class ModsKey : ModInstance
{
    private readonly Mods m;

    public ModsKey(Mods m)
    {
        this.m = m;
    }

    public Mods GetMods()
    {
        return m;
    }

    public override int GetHashCode()
    {
        return new KeyPair<Type, Mods>(GetType(), GetMods()).GetHashCode();
    }
}
