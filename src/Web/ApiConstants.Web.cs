internal static partial class ApiConstants
{
    /// <summary>The web server's address, kept in the settings file; the request URLs are built from it.</summary>
    internal static readonly Bindable<string> ServerUrl = new Bindable<string>("ServerUrl", "http://127.0.0.1:13380");
}
