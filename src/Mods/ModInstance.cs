using osu_common;

/// <summary>A mod, or mods taken together, as one entry of a list of mods.</summary>
public interface ModInstance
{
    Mods GetMods();
}
