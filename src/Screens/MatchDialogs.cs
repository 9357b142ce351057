using System;
using Microsoft.Xna.Framework;
using osu_common;
using osu_common.Helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>Asks for a match's password in a text box; Enter or Escape closes it.</summary>
internal sealed class PasswordDialog : GameScreen
{
    private readonly SelectableItem box = new SelectableItem(50, new Vector2(170, 80), 16, ListAlignment.Left);

    internal PasswordDialog(string password)
        : base(Localization.GetString(OsuString.MatchSetup_ChangePassword), true)
    {
        box.SetText(password);
        box.Activate(true);
        AddSprite(box.Text);
    }

    internal string InputText => box.GetText();

    protected override void Dispose(bool disposing)
    {
        box.Dispose();
        base.Dispose(disposing);
    }
}

/// <summary>Asks whether to go on: yes runs the first handler, cancel the second.</summary>
internal sealed class ConfirmDialog : GameScreen
{
    internal ConfirmDialog(string question, EventHandler yes, EventHandler no, bool dim)
        : base(question, dim)
    {
        AddOption(Localization.GetString(OsuString.General_Yes), Color.YellowGreen, yes, true, false, true);
        AddOption(Localization.GetString(OsuString.General_Cancel), Color.Gray, no, true, false, true);
    }
}

[Flags]
internal enum ModSelectMode
{
    Multiplayer = 1,
    Host = 2,
    FreeMod = 4
}

/// <summary>
/// Picks the mods: one button per mod turns it on or off in <see cref="ModUtils.ModStatus"/>. Under free mods a
/// player other than the host picks only the mods each player may choose.
/// </summary>
internal sealed class ModSelectDialog : GameScreen
{
    internal ModSelectDialog(ModSelectMode mode)
        : base(Localization.GetString(OsuString.MatchSetup_Mods), true)
    {
        bool own = (mode & ModSelectMode.FreeMod) > 0 && (mode & ModSelectMode.Host) == 0;
        foreach (Mods mod in ModUtils.MatchMods)
        {
            if (own && (mod & Mods.FreeModAllowed) == 0)
                continue;
            AddOption(mod.ToString(), (ModUtils.ModStatus & mod) > 0 ? Color.YellowGreen : Color.Gray, (sender, e) =>
            {
                ModUtils.ModStatus ^= mod;
                ((Sprite)sender).InitialColour = (ModUtils.ModStatus & mod) > 0 ? Color.YellowGreen : Color.Gray;
            }, false, false, false);
        }
        AddOption(Localization.GetString(OsuString.General_Cancel), Color.Gray, null, true, false, true);
    }
}

/// <summary>The options of the current beatmap, under its title.</summary>
internal sealed class BeatmapOptionsDialog : GameScreen
{
    internal BeatmapOptionsDialog(object owner)
        : base(AppState.GetCurrentBeatmap()?.DisplayTitle, true)
    {
        AddOption(Localization.GetString(OsuString.General_Cancel), Color.Gray, null, true, false, true);
    }
}

/// <summary>A user's profile: name, rank, accuracy and play count.</summary>
internal static class UserProfile
{
    internal static void Show(OnlineUser user, bool dim)
    {
        GameScreen profile = new GameScreen(user.GetDisplayName(), dim);
        profile.AddSprite(new TextSprite("#" + user.Rank + "  " + user.Accuracy.ToString("0.00") + "%  " + user.PlayCount, 16, new Vector2(10, 40), 1, true, Color.White));
        profile.AddOption(Localization.GetString(OsuString.General_Cancel), Color.Gray, null, true, false, true);
        DisplayInfo.ShowDialog(profile);
    }
}
