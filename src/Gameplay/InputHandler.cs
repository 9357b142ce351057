using osu.Input;
using osu_common.Bancho.Objects;

/// <summary>Reads a play's input: the drum keys or the cursor mode's mouse buttons as replay buttons, the stages' column keys as a column mask.</summary>
internal class InputHandler
{
    internal InputHandler(SpriteContainer playfield)
    {
    }

    /// <summary>
    /// The buttons held: in the cursor mode the mouse's, left as Left1 and right as Right1; else the drum keys, inner
    /// left and right as Left1 and Left2, outer left and right as Right1 and Right2.
    /// </summary>
    internal pButtonState GetButtons() => GameContext2.GetMode() == osu_common.PlayModes.Osu
        ? (InputManager.LeftButtonDown ? pButtonState.Left1 : 0) | (InputManager.RightButtonDown ? pButtonState.Right1 : 0)
        : (KeyboardHandler.IsKeyDown(BindingLocalizer.GetKey(Bindings.TaikoInnerLeft)) ? pButtonState.Left1 : 0)
        | (KeyboardHandler.IsKeyDown(BindingLocalizer.GetKey(Bindings.TaikoInnerRight)) ? pButtonState.Left2 : 0)
        | (KeyboardHandler.IsKeyDown(BindingLocalizer.GetKey(Bindings.TaikoOuterLeft)) ? pButtonState.Right1 : 0)
        | (KeyboardHandler.IsKeyDown(BindingLocalizer.GetKey(Bindings.TaikoOuterRight)) ? pButtonState.Right2 : 0);

    /// <summary>The columns whose keys are held, one bit each (none without a stage).</summary>
    internal int GetColumns(KeyCountCalculator stages)
    {
        int held = 0;
        if (stages != null)
            foreach (KeyCountCalculator stage in stages)
                foreach (StageColumn column in stage.Columns)
                    if (KeyboardHandler.IsKeyDown(column.GetKey()))
                        held |= column.GetFlag();
        return held;
    }
}

/// <summary>A plain colour behind the playfield of a manager.</summary>
internal sealed class ColourOverlay
{
    private readonly SpriteContainer layer = new SpriteContainer(true);

    internal ColourOverlay(Microsoft.Xna.Framework.Graphics.Color colour, ItemSettings settings)
    {
        layer.Add(Sprite.CreateFullScreen(colour));
    }

    internal void Draw() => layer.Draw();
}
