/// <summary>The 640 by 480 screen units the cursor is kept in: centred on a wider window.</summary>
internal sealed partial class PlayfieldTransform
{
    /// <summary>Pixels left of the centred 640 units.</summary>
    internal float GetOffsetX() => (gameArea.Width - 640 * gameArea.GetScale()) / 2;

    internal float GetScale() => gameArea.GetScale();

    /// <summary>Screen units left of the centred 640 units.</summary>
    internal float GetFieldOffsetX() => (gameArea.Width / gameArea.GetScale() - 640) / 2;
}
