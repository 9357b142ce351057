/*
 * Shows one sprite per given mod at the same position, plus a tinted gradient sprite kept last in
 * buttons, and lets clicks cycle through the mods and an empty state. Only the selected mod's
 * sprite is visible, enlarged and tilted. With nothing selected, the first mod's sprite shows at
 * normal size and the gradient is hidden. Every call to SetSelection raises Toggle, even when the
 * selection does not change.
 */
using System;
using System.Collections.Generic;
using osu_common;
using osu_common.Helpers;

internal sealed class ModSelector
{
    private Sprite sGradient;
    public osu_common.Mods selectedMod;
    internal List<osu_common.Mods> modList;
    internal List<Sprite> buttons = new List<Sprite>();
    internal EventHandler Toggle;

    public ModSelector(Microsoft.Xna.Framework.Vector2 position, params osu_common.Mods[] m)
    {
        modList = new List<Mods>(m);
        foreach (osu_common.Mods mod in m)
        {
            // Each button starts transparent and carries the mod's numeric value as its ID, which
            // SetSelection uses to find it.
            Sprite s = new Sprite(TextureLoader.Load("mod-" + mod.ToString().ToLower(), TextureKind.Skin, null), Anchor.Centre, osu.Graphics.Sprites.Origins.Centre, Alignment.Default, position, 0.94F, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, null);
            s.ID = (int)mod;
            s.AddHoverHandler(delegate (object sender, EventArgs e) { GameClock.PlaySound(null, StringTable.Get(-1423599516), 1f, false); });
            // A click while the right button is pressed steps forward; any other click steps
            // backward.
            s.AddClickHandler(delegate(object sender, EventArgs e) { SelectNext(InputState.GetRightButton() == Microsoft.Xna.Framework.Input.ButtonState.Pressed); });
            s.HandleClicks = true;

            // Hover text first tries a key ending in the current shortening value, then the plain
            // mod key. A key that does not parse to an OsuString leaves the text unset.
            if (GameContext2.GetShortening() != 0)
                try
                {
                    s.HoverText = Localization.GetString((OsuString)Enum.Parse(typeof(OsuString), "Switch_" + mod.ToString() + "_" + GameContext2.GetShortening().ToString()));
                }
                catch
                {
                }
            if (s.HoverText == null)
                try
                {
                    s.HoverText = Localization.GetString((OsuString)Enum.Parse(typeof(OsuString), "Switch_" + mod.ToString()));
                }
                catch
                {
                }

            buttons.Add(s);
        }

        sGradient = new Sprite(TextureLoader.Load("menu-mod-type", TextureKind.Osu, null), osu.Graphics.Sprites.Origins.Centre, position, 0.99F, true, Microsoft.Xna.Framework.Graphics.Color.SkyBlue);
        sGradient.Alpha = 0;
        sGradient.ClearOnChange = true;

        buttons.Add(sGradient);
    }

    internal void SetSelection(bool enabled, osu_common.Mods mod, bool propogate)
    {
        buttons.ForEach(delegate(Sprite s) { s.FadeOut(100, EasingType.None, 0); s.ScaleTo(1, 400, EasingType.Out); s.RotateTo(0, 400, EasingType.Out); });

        Mods oldActiveMod = selectedMod;

        if (!enabled)
        {
            selectedMod = Mods.None;

            buttons[0].FadeIn(100, EasingType.None, 0);
        }
        else
        {
            // A mod without a button, or None, falls back to buttons[0], and selectedMod is then
            // read back from the chosen sprite's ID.
            Sprite s = buttons.Find(delegate(Sprite m) { return m.ID == (int)mod; });
            if (s == null || mod == Mods.None)
                s = buttons[0];

            selectedMod = (osu_common.Mods)s.ID;

            s.FadeIn(100, EasingType.None, 0);
            s.ScaleTo(1.2f, 400, EasingType.Out);
            s.RotateTo(0.1f, 400, EasingType.Out);
        }

        sGradient.FadeTo(selectedMod == Mods.None ? 0 : 0.2f, 100, EasingType.None);

        if (oldActiveMod != selectedMod && propogate)
            GameClock.PlaySound(null, selectedMod == Mods.None ? "menuback" : "menuhit", 1f, false);

        if (Toggle != null)
            Toggle(this, null);
    }

    /// <summary>
    /// Walks modList with an empty state between its two ends, and forward steps toward the front.
    /// With [A, B, C], forward goes None, C, B, A, None and backward goes None, A, B, C, None.
    /// </summary>
    internal void SelectNext(bool isForward)
    {
        if (selectedMod == Mods.None)
        {
            SetSelection(true, modList[isForward ? modList.Count - 1 : 0], true);
            return;
        }

        if (modList[isForward ? 0 : modList.Count - 1] == selectedMod)
        {
            SetSelection(false, Mods.None, true);
            return;
        }

        SetSelection(true, modList[(modList.FindIndex(delegate(Mods m) { return m == selectedMod; })) + (isForward ? -1 : 1)], true);
    }
}
