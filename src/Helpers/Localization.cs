namespace osu_common.Helpers
{
    /// <summary>The interface's texts by name. A mod's hover hint is "Switch_&lt;mod&gt;".</summary>
    internal enum OsuString
    {
        AchievementDialog_Loading,
        AchievementDialog_Unlocked,
        JumpToDialog_Title,
        SongSelection_Collections,
        Switch_NoFail,
        Switch_Easy,
        Switch_Hidden,
        Switch_HardRock,
        Switch_SuddenDeath,
        Switch_DoubleTime,
        Switch_Relax,
        Switch_HalfTime,
        Switch_Nightcore,
        Switch_Flashlight,
        Switch_Autoplay,
        Switch_SpunOut,
        Switch_Relax2,
        Switch_Perfect,
        Switch_Key4,
        Switch_Key5,
        Switch_Key6,
        Switch_Key7,
        Switch_Key8,
        Switch_FadeIn,
        Switch_Random,
        Switch_Cinema,
        Switch_Target,
        Switch_Key9,
        Switch_KeyCoop,
        Switch_Key1,
        Switch_Key3,
        Switch_Key2,
        Switch_FreeModAllowed,
        Tips_ManiaSpeedChange
    }

    /// <summary>The interface's texts: each key stands for itself, as its name (no language tables are part of this code).</summary>
    internal static partial class Localization
    {
        internal static string GetString(OsuString key) => key.ToString();
    }
}
