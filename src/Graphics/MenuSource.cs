/// <summary>One entry of a menu: its text and the value choosing it gives.</summary>
internal sealed class MenuSource
{
    internal string Text;
    internal object Value;

    internal MenuSource(string text, object value)
    {
        Text = text;
        Value = value;
    }

}
