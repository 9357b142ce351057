/// <summary>An achievement the player can unlock: its key, its title and text, and its badge image on the web server.</summary>
internal sealed class Achievement
{
    private readonly string key;
    private readonly string name;
    private readonly string description;

    internal Achievement(string key, string name, string description)
    {
        this.key = key;
        this.name = name;
        this.description = description;
    }

    internal string GetKey() => key;

    internal string GetName() => name;

    internal string GetDescription() => description;

    /// <summary>The badge image: &lt;key&gt;.png at the web server's address.</summary>
    internal string GetImageUrl() => ApiConstants.ServerUrl + "/" + key + ".png";
}
