/// <summary>A play's combo: hits in a row since the last miss.</summary>
internal partial class ComboCounter
{
    private int combo;
    private readonly SpriteContainer layer;

    internal ComboCounter(SpriteContainer layer)
    {
        this.layer = layer;
    }

    internal int GetCombo() => combo;

    internal virtual void ResetTo(int value) => combo = value;

    internal int __nfb427bb36b41e72e78bead9f() => GetCombo();
}

/// <summary>The key mode's combo counter, shown over its stage.</summary>
internal sealed class ScoreCounter : ComboCounter
{
    internal ScoreCounter(SpriteContainer layer, KeyCountCalculator stage, bool gameplay) : base(layer)
    {
    }
}
