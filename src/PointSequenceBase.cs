/*
 * Keeps four parallel per-entity lists: two point lists and the start and end lists. Initialize
 * must run before AddEntry or SyncBuffers, because both use the point lists it creates. AddEntry
 * appends one row per entity, and SyncBuffers reconciles each row with its entity by index.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

internal abstract class PointSequenceBase : BufferSourceBase {
    protected Vector2 Position;
    protected List<Vector2> LeftPoints;
    protected List<Vector2> RightPoints;

    protected PointSequenceBase(ViewContext gameContext, ContentDescriptor contentDescriptor) : base(gameContext, contentDescriptor) {

    }

    /// <summary>
    /// Replaces both point lists with new empty ones, so entries added before are dropped.
    /// </summary>
    protected void Initialize() {
        ClearBuffers();
        LeftPoints = new List<Vector2>();
        RightPoints = new List<Vector2>();
    }

    internal override void SyncBuffers(RenderContext renderContext) {
        int counter = 0;
        foreach (Transformation entity in Transformations) {
            // The shared counter ties index i in all four lists to the i-th target entity, so the
            // lists must follow Transformations' order.
            ListHelper.SyncElement<Vector2>(LeftPoints, counter, ref entity.CurrentPosition);
            ListHelper.SyncElement<Vector2>(RightPoints, counter, ref entity.AnchoredPosition);
            ListHelper.SyncElement<int>(StartTimes, counter, ref entity.SyncStatus);
            ListHelper.SyncElement<int>(EndTimes, counter, ref entity.InactiveState);
            counter++;
        }
    }

    /// <summary>
    /// Uses the same row layout that SyncBuffers indexes. Adding entities in Transformations order
    /// keeps row i matched to entity i.
    /// </summary>
    protected void AddEntry(Transformation entity) {
        StartTimes.Add(entity.SyncStatus);
        EndTimes.Add(entity.InactiveState);
        LeftPoints.Add(entity.CurrentPosition);
        RightPoints.Add(entity.AnchoredPosition);
    }
}
