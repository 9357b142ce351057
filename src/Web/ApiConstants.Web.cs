internal static partial class ApiConstants
{
    /// <summary>The web server's address, read from the settings file at the start; the request URLs are built from it.</summary>
    internal static string ServerUrl = "http://127.0.0.1:13380";
}
