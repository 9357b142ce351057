
/// <summary>The context handed to the undo steps: the editor they belong to.</summary>
internal sealed partial class ViewContext
{
    internal readonly Editor Editor;

    internal ViewContext(Editor editor)
    {
        Editor = editor;
    }

    /// <summary>Entry types of sample-set edits.</summary>
    internal sealed class SampleEntry
    {
    }

    internal sealed class SampleLink
    {
    }
}
