/// <summary>Takes a play's input for its playfield.</summary>
internal class InputHandler
{
    internal readonly SpriteContainer Playfield;

    internal InputHandler(SpriteContainer playfield)
    {
        Playfield = playfield;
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
