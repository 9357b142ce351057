internal static partial class ApiConstants
{
    /// <summary>The web server's address; the request URLs are built from it. Read from the settings file at the start (KeepIn).</summary>
    internal static string ServerUrl = "http://127.0.0.1:13380";
}
