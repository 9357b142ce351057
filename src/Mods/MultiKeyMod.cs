using osu_common;

/// <summary>Mods that only go together, such as a key count with the co-op mod.</summary>
internal sealed class MultiKeyMod : ModInstance
{
    private readonly Mods mods;

    internal MultiKeyMod(Mods[] mods)
    {
        foreach (Mods m in mods)
            this.mods |= m;
    }

    public Mods GetMods() => mods;
}
