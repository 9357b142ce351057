/// <summary>The program's stored state.</summary>
internal static partial class SettingsStore
{
    /// <summary>Writes the settings to their file now when <paramref name="now"/>; else they are written at exit.</summary>
    internal static void Save(bool now)
    {
        if (now)
            DisplayInfo.Settings?.Save();
    }
}
