/*
 * Draws a key overlay at the right edge of the screen and updates it each frame. Load builds a
 * rotated background and one KeyCounter per ButtonType, stacked vertically in a sprite container.
 * Update reads the input for the current play mode and passes a pressed flag to each counter. A
 * KeyCounter changes its colour, scale and press count only when its pressed state flips.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

internal sealed class KeyCounterDisplay : GameComponent {
    /// <summary>
    /// Holds every sprite of the overlay; it is disposed together with the component.
    /// </summary>
    private SpriteContainer pool;
    private List<KeyCounter> buttonStates = new List<KeyCounter>();
    public KeyCounterDisplay() : base(DisplayInfo.Player)
    {
        pool = new SpriteContainer(true);
        Load();
    }
    protected override void Dispose(bool disposing)
    {
        pool.Dispose();
        base.Dispose(disposing);
    }
    public override void Load()
    {
        // Top of the stack is the vertical centre minus 40, or plus 40 in team-vs or tag-team-vs
        // rooms; a 768-pixel-high window gives 344 normally and 424 in those rooms.
        int lastCountTop = DisplayInfo.WindowManager.GetHeight() / 2 +
            (MultiplayerClient.Room == null || (MultiplayerClient.Room.matchTeamType != MatchTeamTypes.TagTeamVs && MultiplayerClient.Room.matchTeamType != MatchTeamTypes.TeamVs) ? -40 : 40);
        // Placed at the right edge and turned a quarter turn about its top-left origin to run down
        // the screen.
        var buttonBg = new Sprite(TextureLoader.Load("comparebox", TextureKind.All, null), Anchor.Screen, Origins.TopLeft, Alignment.Default, new Vector2(DisplayInfo.WindowManager.GetWidth(), lastCountTop))
        {
            Rotation = MathHelper.PiOver2,
            VectorScale = new Vector2(1.05f, 1f),
            AlwaysDraw = true,
            Depth = 0.9f
        };
        pool.Add(buttonBg);
        float y = 0;
        // GetValues yields K1, K2, M1, M2 by value. Each counter sits 15 px in from the right
        // edge: the first at top + 19, then 29.5 px lower each time, so M2 is at top + 107.5.
        foreach (ButtonType button in Enum.GetValues(typeof(ButtonType)))
        {
            var position = new Vector2(DisplayInfo.WindowManager.GetWidth() - 15, lastCountTop + 19 + y);
            KeyCounter buttonState = new KeyCounter(button, position);
            buttonStates.Add(buttonState);
            pool.Add(buttonState.sprites);

            y += 29.5f;
        }
        base.Load();
    }
    public override void Unload()
    {
        pool.Update();
        base.Unload();
    }
    public override void Update()
    {
        // True when spectating or when DisableKeyOverlayColour is off; in osu mode it gates only
        // M1 and M2.
        var state = InputManager.IsSpectating() || !(bool)ApiConstants.DisableKeyOverlayColour;
        switch (GameContext2.GetMode())
        {
            case PlayModes.Osu:
                // In osu mode M1 and M2 are pressed only on the frame a mouse button goes down. K1
                // and K2 are pressed while that same button stays held from the previous frame.
                ButtonStateChange(ButtonType.M1, state && InputManager.M1Down && !InputManager.M1DownPrev);
                ButtonStateChange(ButtonType.M2, state && InputManager.M2Down && !InputManager.M2DownPrev);
                ButtonStateChange(ButtonType.K1, InputManager.M1Down && InputManager.M1DownPrev);
                ButtonStateChange(ButtonType.K2, InputManager.M2Down && InputManager.M2DownPrev);
                break;
            case PlayModes.CatchTheBeat:
                // Catch mode maps left, right and dash to K1, K2 and M1, and leaves M2 alone. In
                // any other mode no counter changes.
                CatchModeInputManager catchManager = GameContext2.Ruleset.input as CatchModeInputManager;
                ButtonStateChange(ButtonType.K1, catchManager.leftPressed);
                ButtonStateChange(ButtonType.K2, catchManager.rightPressed);
                ButtonStateChange(ButtonType.M1, catchManager.dashPressed);
                break;
        }
        base.Update();
    }

    /// <summary>
    /// Looks the counter up by button; a button with no counter is ignored.
    /// </summary>
    private void ButtonStateChange(ButtonType type, bool pressed)
    {
        var state = buttonStates.Find(bs => bs.button == type);
        if (state == null)
            return;
        state.SetPressed(pressed);
    }

    /// <summary>
    /// One on-screen key made of a background, a label and a press-count number at the same
    /// position. They are kept together in sprites, so the display's container draws them all and
    /// each scale animation applies to all of them.
    /// </summary>
    private sealed class KeyCounter
    {
        internal Sprite background;
        internal Sprite label;
        internal NumberSprite counter;
        /// <summary>
        /// Presses counted so far; SetPressed counts a press only under the playback conditions it
        /// checks.
        /// </summary>
        internal int pressCount;
        internal ButtonType button;
        private bool isDown;
        private Color buttonUpColour = Color.White;
        private Color buttonCatchColour = new Color(255, 222, 0);
        private Color buttonStandardColour = new Color(248, 0, 158);
        internal List<Sprite> sprites = new List<Sprite>();

        public KeyCounter(ButtonType t, Vector2 p)
        {
            button = t;

            background = new Sprite(TextureLoader.Load("menu-button-background", TextureKind.All, null), Anchor.Screen, Origins.Centre, Alignment.Default, p)
            {
                AlwaysDraw = true,
                Depth = 0.98f
            };
            sprites.Add(background);

            // In low-memory mode only the background exists and label and counter stay null, which
            // is why SetPressed checks the mode before using them.
            if (DisplayInfo.LowMemoryMode)
                return;

            // Empty text means the key has no role in this mode, such as M2 in catch mode, so it
            // is shown grey and half transparent with no label or counter.
            if (String.IsNullOrEmpty(GetSubText()))
            {
                background.InitialColour = Color.LightGray;
                background.Alpha = 0.5f;
            }
            else
            {
                TextSprite text = new TextSprite(GetSubText(), 12f, p, 1, true, ColorPalette.Instance.Colours["4"])
                {
                    TextAlignment = ListAlignment.Centre,
                };
                text.SetColour(Color.White);
                label = text;
                sprites.Add(label);

                // Starts invisible; a press fades it in and fades the label out.
                counter = new NumberSprite(string.Empty, "Arial", 1, Anchor.Screen, Origins.Centre, Alignment.Default, p, 1, true, ColorPalette.Instance.Colours["4"], true, TextureKind.All)
                {
                    Alpha = 0
                };

                sprites.Add(counter);
            }
        }

        /// <summary>
        /// Catch mode gives icon names for K1, K2 and M1 and an empty string for M2; every other
        /// mode shows the enum name.
        /// </summary>
        private string GetSubText()
        {
            if (GameContext2.GetMode() == PlayModes.CatchTheBeat)
            {
                switch (button)
                {
                    case ButtonType.K1:
                        return "FA-caret-left";
                    case ButtonType.K2:
                        return "FA-caret-right";
                    case ButtonType.M1:
                        return "FA-long-arrow-right";
                    default:
                        return string.Empty;
                }
            }

            return button.ToString();
        }

        internal bool IsPressed()
        {
            return isDown;
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so calling it every frame with the same value
        /// is harmless.
        /// </summary>
        internal void SetPressed(bool state)
        {
            if (isDown == state)
                return;

            isDown = state;

            if (isDown)
            {
                if (!DisplayInfo.LowMemoryMode)
                {
                    label.FadeOut(100, EasingType.None, 0);
                    counter.FadeIn(100, EasingType.None, 0);
                }

                // A press counts only when audio isn't paused, pausing isn't supported and the
                // game isn't spectating. In addition there must be no multiplayer storyboard, or
                // InputManager must not report spectating.
                if (!AudioEngine.IsPaused && !GameContext2.PausingSupported && !GameContext2.IsSpectating)
                {
                    if (MultiplayerClient.CurrentStoryboard == null || !InputManager.IsSpectating())
                        pressCount++;
                }

                // The number is refreshed on every press, even one that was not counted.
                if (!DisplayInfo.LowMemoryMode)
                    counter.SetText(pressCount.ToString());

                // K keys turn yellow and M keys pink at once.
                switch (button)
                {
                    case ButtonType.K1:
                    case ButtonType.K2:
                        background.ColourTo(buttonCatchColour, 0, false, EasingType.None);
                        break;
                    case ButtonType.M1:
                    case ButtonType.M2:
                        background.ColourTo(buttonStandardColour, 0, false, EasingType.None);
                        break;
                }

                // Replaces any running scale animation with a 160 ms shrink from 1 to 0.8 starting
                // now.
                sprites.ForEach(s => {
                    s.Transformations.RemoveAll(t => t.Type == AnimationType.Scale);
                    s.Transformations.Add(new Transformation(AnimationType.Scale, 1, 0.8f, DisplayInfo.Time, DisplayInfo.Time + 160, EasingType.Out));
                });
            }
            else
            {
                // On release the key fades back to white over 100 ms and scales from the
                // background's current scale to 1 over 160 ms.
                background.ColourTo(buttonUpColour, 100, false, EasingType.None);
                sprites.ForEach(i => {
                    i.Transformations.Add(new Transformation(AnimationType.Scale, background.Scale, 1, DisplayInfo.Time, DisplayInfo.Time + 160, EasingType.Out));
                });
            }
        }
    }

    /// <summary>
    /// Fixed values 0 to 3; their order is the top-to-bottom order used in Load.
    /// </summary>
    private enum ButtonType
    {
        K1 = 0,
        K2 = 1,
        M1 = 2,
        M2 = 3,
    }
}
