using System.Collections.Generic;

/// <summary>A chosen set of mods, one entry per mod.</summary>
internal sealed class ModList : List<ModInstance>
{
}
