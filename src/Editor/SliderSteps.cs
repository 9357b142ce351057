using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

/// <summary>
/// A step over hit objects keeps a copy of each as it was read; restoring swaps every field of each object with
/// its copy's, so the object takes its former state and the copy keeps the one replaced, for the next restore.
/// </summary>
abstract partial class SelectableItemsBase
{
    private readonly List<HitContext> copies = new List<HitContext>();

    internal override bool Initialize()
    {
        ForEachItemFrom(h => copies.Add(((HitObjectBase)h).Clone()));
        return true;
    }

    internal override void RestoreState(RenderContext context)
    {
        CommitChanges(() =>
        {
            SpriteContainer layer = Context.Editor.HitObjectManager.ObjectLayer;
            for (int i = FirstTargetIndex(); i < Targets.Count; i++)
            {
                HitContext current = (HitContext)Targets[i];
                current.Sprites.ForEach(layer.Remove);
                for (Type type = current.GetType(); type != null; type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(current);
                        field.SetValue(current, field.GetValue(copies[i]));
                        field.SetValue(copies[i], value);
                    }
                // What is swapped in is shown: a slider's copy builds its path and sprites anew, a circle's
                // sprites (shared with its copy) go where it stands.
                if (current is Slider slider)
                    slider.Recalculate(true);
                else
                {
                    ((HitObjectBase)current).SetPosition(((HitObjectBase)current).Position);
                    layer.Add(current.Sprites);
                }
            }
        });
    }
}

/// <summary>The step of a change to hit objects: a move, a reversed or refitted slider.</summary>
internal sealed class HitObjectStep : SelectableItemsBase
{
    internal HitObjectStep(ViewContext context, ContentDescriptor descriptor) : base(context, descriptor)
    {
    }
}

/// <summary>
/// The step of a control point a slider got (inserted, or added at the end while the curve is placed): restoring
/// takes the point out and gives the slider its curve kind from before; restoring again puts both back.
/// </summary>
internal sealed class ControlPointInsert : SelectableItemsBase
{
    private ViewContext.ControlPointHandle point;
    private CurveType otherKind;
    private bool removed;

    internal ControlPointInsert(ViewContext context, ContentDescriptor descriptor) : base(context, descriptor)
    {
    }

    protected override void OnItemAdded(object item)
    {
        if (item is ViewContext.ControlPointHandle handle)
            point = handle;
        else if (item is CurveType kind)
            otherKind = kind;
    }

    internal override bool Initialize() => true;

    internal override void RestoreState(RenderContext context)
    {
        Slider slider = point.GetSlider();
        if (removed)
            slider.ControlPoints.Insert(point.GetIndex(), point.Position);
        else
        {
            point.Position = slider.ControlPoints[point.GetIndex()];
            slider.ControlPoints.RemoveAt(point.GetIndex());
        }
        removed = !removed;
        CurveType kind = slider.CurveKind;
        slider.CurveKind = otherKind;
        otherKind = kind;
        slider.SpatialLength = 0;
        slider.Recalculate(true);
    }
}

internal sealed partial class ViewContext
{
    /// <summary>A control point of a slider, as a step holds it: its index, and its position when it was taken.</summary>
    internal sealed class ControlPointHandle
    {
        private readonly Slider slider;
        private readonly int index;
        private readonly bool doubled;
        internal Vector2 Position;

        internal ControlPointHandle(Slider slider, int index)
        {
            this.slider = slider;
            this.index = index;
            List<Vector2> points = slider.ControlPoints;
            Position = points[index];
            doubled = index > 0 && points[index - 1] == Position || index < points.Count - 1 && points[index + 1] == Position;
        }

        internal Slider GetSlider() => slider;

        internal int GetIndex() => index;

        /// <summary>The point was doubled (a segment split) when it was taken.</summary>
        internal bool WasDoubled() => doubled;

        /// <summary>The slider still has the point. Every caller passes false.</summary>
        internal bool StillExists(bool unused) => index < slider.ControlPoints.Count;

        public override bool Equals(object other) => other is ControlPointHandle point && point.slider == slider && point.index == index;

        public override int GetHashCode() => slider.GetHashCode() ^ index;
    }
}
