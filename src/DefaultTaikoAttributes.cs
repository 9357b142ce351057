/// <summary>
/// Taiko difficulty result that adds no fields to the base attributes; TaikoDifficultyCalculator
/// fills it in.
/// </summary>
internal sealed class DefaultTaikoAttributes : DifficultyAttributes
{
    public DefaultTaikoAttributes()
    {

    }
}
