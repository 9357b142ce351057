/// <summary>
/// A shared boolean flag that starts false, is read and written through GetValue and SetValue, and
/// is exposed through the static Instance.
/// </summary>
internal sealed class FlagState
{
    private bool hasPlayer;

    public FlagState()
    {
        SetValue(false);
    }

    public static readonly FlagState Instance = new FlagState();

    public bool GetValue()
    {
        return hasPlayer;
    }

    public void SetValue(bool b)
    {
        hasPlayer = b;
    }
}
