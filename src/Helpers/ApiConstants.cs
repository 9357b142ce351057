using System;

/// <summary>The program's settings (see <see cref="Bindable{T}"/>) and its run state.</summary>
internal static partial class ApiConstants
{
    internal static readonly BindableBool ShowFrameCounter = new BindableBool("FpsCounter", false);

    /// <summary>Frames per second the host allows; above 1000 counts as unlimited. A change restarts the frame figures.</summary>
    internal static readonly Bindable<int> FrameLimit = new Bindable<int>("FrameLimit", 240);

    /// <summary>Snow falls over the screens; on by default in December.</summary>
    internal static readonly BindableBool SeasonalSnow = new BindableBool("SeasonalSnow", DateTime.Now.Month == 12);

    /// <summary>Set when the program ends.</summary>
    internal static readonly BindableBool Exiting = new BindableBool("Exiting", false);

    /// <summary>Reads the settings from <paramref name="settings"/> and writes every later change back to it.</summary>
    internal static void KeepIn(SettingsFile settings)
    {
        Keep(settings, ShowFrameCounter);
        Keep(settings, FrameLimit);
        Keep(settings, SeasonalSnow);
        Keep(settings, ServerUrl);
        Keep(settings, GameServer);
        Keep(settings, Credentials.UserName);
        Keep(settings, Credentials.Password);
        KeepChat(settings);
    }

    private static void Keep<T>(SettingsFile settings, Bindable<T> setting)
    {
        setting.Value = settings.GetValue(setting.Name, setting.Default);
        setting.AddChangedHandler((sender, e) => settings.SetValue(setting.Name, setting.Value));
    }
}
