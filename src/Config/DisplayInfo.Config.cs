using System;
using System.IO;

internal static partial class DisplayInfo
{
    /// <summary>The program's settings, read at the start and saved at exit; the file lies beside the program.</summary>
    internal static SettingsFile Settings;

    internal static readonly string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.cfg");
}
