/// <summary>
/// The URL formats of the package requests: {0} the server, {1} the hashed credentials, {2} the set's checksum,
/// {3} a file name. The server names the file by the path and the query's last value:
/// <c>package-list/&lt;checksum&gt;</c> (the manifest), <c>package-file/&lt;checksum&gt;/&lt;name&gt;</c> and
/// <c>package-archive/&lt;checksum&gt;</c>.
/// </summary>
internal static partial class CultureProvider
{
    internal static string GetManifestUrlFormat() => "{0}/web/package-list?u={1}&c={2}";

    internal static string GetPackageUrlFormat() => "{0}/web/package-file/{2}?u={1}&f={3}";

    internal static string GetArchiveUrlFormat() => "{0}/web/package-archive?u={1}&c={2}";
}
