using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>The names the editor's undo steps give the fields (passed by reference).</summary>
internal sealed partial class Transformation
{
    internal ref float StartValue => ref StartFloat;
    internal ref float EndValue => ref EndFloat;
    internal ref Vector2 CurrentPosition => ref StartVector;
    internal ref Vector2 AnchoredPosition => ref EndVector;
    internal ref int SyncStatus => ref StartTime;
    internal ref int InactiveState => ref EndTime;
}
