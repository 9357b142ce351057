using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The player's named collections of beatmaps, each a list of beatmap checksums, kept in the library folder as
/// <c>collections.json</c> (<c>{"name": ["checksum", ...]}</c>).
/// </summary>
internal static class CollectionManager
{
    private static Dictionary<string, List<string>> collections;

    internal static Dictionary<string, List<string>> GetCollections()
    {
        if (collections == null)
        {
            string path = Path.Combine(AppState.LibraryFolder, "collections.json");
            collections = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(path))
                : new Dictionary<string, List<string>>();
        }
        return collections;
    }
}
