using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A dialog that shows a long job's title, a spinner and the job's latest status line. The job may set its
/// status from any thread; the dialog shows it on its next update.
/// </summary>
internal sealed class ProgressLog : GameScreen
{
    private readonly TextSprite statusText;
    private string status = string.Empty;

    internal ProgressLog(string title)
        : base(title, true)
    {
        AddSprite(CreateSpinner(ColorPalette.GetAccent()));
        statusText = new TextSprite(string.Empty, 12, new Vector2(0, 40), 1, true, Color.White)
        {
            Field = Anchor.Centre,
            Origin = Origins.TopCentre
        };
        AddSprite(statusText);
        DisplayInfo.Scheduler?.Dispatch(() => DisplayInfo.ShowDialog(this));
    }

    /// <summary>A spinner in the middle of the screen that turns once a second for as long as it is shown.</summary>
    internal static Sprite CreateSpinner(Color colour)
    {
        Sprite spinner = new Sprite(TextureLoader.Load("loading-spinner", TextureKind.Game, null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero, 0.9f, true, colour);
        spinner.Transformations.Add(new Transformation(AnimationType.Rotation, 0, MathHelper.TwoPi, DisplayInfo.Time, DisplayInfo.Time + 1000) { Loop = true });
        return spinner;
    }

    internal void SetStatus(string text)
    {
        lock (statusText)
            status = text;
        Logger.Log(text, LogTarget.Runtime, LogLevel.Verbose);
    }

    /// <summary>Shows the latest status now.</summary>
    internal void Refresh()
    {
        lock (statusText)
            statusText.SetText(status);
    }

    public override void UpdateAnimation()
    {
        Refresh();
        base.UpdateAnimation();
    }

    protected override void Dispose(bool disposing)
    {
        Close(true);
        base.Dispose(disposing);
    }
}
