/*
 * Records an undo step for moving a slider control point. OnItemAdded tracks each live handle
 * once, along with its slider's computed curve kind; OnItemChanged narrows tracking to the changed
 * handle and saves its curve kind only on the first change. HasChanged compares the live handles'
 * positions and curve kinds with the slider. RestoreState swaps the stored and current positions
 * and curve kinds, so repeated calls toggle between the two states.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

internal sealed class SliderPointTracker : SelectableItemsBase
{
    internal SliderPointTracker(ViewContext context, ContentDescriptor descriptor = default(ContentDescriptor))
    : base(context, descriptor)
    {
this.SetKind(UndoStepKind.ControlPointMove);
    }

    protected override bool ShouldTrackChanges(){
return false;
}

    private bool isFirstChange = true;

    /// <summary>
    /// trackedItems and savedCurveKinds are parallel lists: the curve kind at each index belongs to
    /// the handle at the same index, and both are registered as state lists.
    /// </summary>
    private List<ViewContext.ControlPointHandle> trackedItems = new List<ViewContext.ControlPointHandle>();
    private List<CurveType> savedCurveKinds = new List<CurveType>();

    protected override void OnItemAdded(object item)
{
ViewContext.ControlPointHandle point = item as ViewContext.ControlPointHandle;
if(point != null && point.StillExists(false) && !this.trackedItems.Contains(point))
{
    this.trackedItems.Add(point);
    this.savedCurveKinds.Add(point.GetSlider().ComputedCurveKind);
}
}

    protected override void OnItemChanged(object item)
{
ViewContext.ControlPointHandle point = item as ViewContext.ControlPointHandle;

if(point != null && point.StillExists(false))
{
    this.trackedItems.Clear();
    this.trackedItems.Add(point);

    // Later changes keep the curve kind saved at the first change, so restoring returns to the
    // kind from before that change.
    if(this.isFirstChange)
    {
        this.savedCurveKinds.Clear();
        this.savedCurveKinds.Add(point.GetSlider().ComputedCurveKind);
        this.isFirstChange = false;
    }
}
}

    internal override bool Initialize()
{
        return true;
}

    internal override void RegisterLists()
{
this.StateLists.Add(this.trackedItems);
this.StateLists.Add(this.savedCurveKinds);
base.RegisterLists();
}

    internal override bool HasChanged(){

int index = 0;

// index advances even for handles that no longer exist, which keeps it aligned with
// savedCurveKinds.
foreach(ViewContext.ControlPointHandle point in this.trackedItems)
{
if(point.StillExists(false))
{
if(point.Position != point.GetSlider().ControlPoints[point.GetIndex()] || point.GetSlider().CurveKind != this.savedCurveKinds[index])
{
return true;
}
}

index++;
}

        return false;
}

    internal override void RestoreState(RenderContext context)
{
Slider slider;

int index = 0;

foreach(ViewContext.ControlPointHandle point in this.trackedItems)
{
slider = point.GetSlider();

List<Vector2> controlPoints = slider.ControlPoints;
int pointIndex = point.GetIndex();
Vector2 current = controlPoints[pointIndex];

Vector2 offset = current - point.Position;
// restored always equals point.Position. For example, current (10,5) and point.Position (4,2) give offset (6,3) and
// restored (4,2).
Vector2 restored = current - offset;

controlPoints[pointIndex] = restored;

// A doubled point has a neighbour holding the same position; the previous neighbour is checked
// first, and the next one is used otherwise.
if(point.WasDoubled())
{
    if(pointIndex >= 1 && controlPoints[pointIndex - 1] == current)
    {
        controlPoints[pointIndex - 1] = restored;
    }
    else
    {
        controlPoints[pointIndex + 1] = restored;
    }
}

// point.Position now holds the pre-restore position, so a second call reverses this one.
point.Position = current;

// Moving the first point also shifts BasePosition by the same offset and moves Head with it.
if(pointIndex == 0)
{
    slider.Position = slider.BasePosition = slider.BasePosition - offset;
    slider.Head.SetPosition(slider.Position, false);
}

// The slider's current kind is stored in place of the saved one, so the next call swaps the two
// back.
CurveType previousCurveKind = slider.CurveKind;

slider.CurveKind = slider.ComputedCurveKind = this.savedCurveKinds[index];
this.savedCurveKinds[index] = previousCurveKind;
// SpatialLength is reset to 0 before the slider is recalculated with the restored points and curve
// kind.
slider.SpatialLength = 0d;
slider.Recalculate(true);

index++;
}
    }
}
