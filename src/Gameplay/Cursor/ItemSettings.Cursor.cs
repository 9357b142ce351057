internal partial class ItemSettings
{
    /// <summary>The playfield was laid out anew.</summary>
    internal static void Refresh(bool force)
    {
    }
}
