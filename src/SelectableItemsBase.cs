using System;
using System.Collections.Generic;

abstract partial class SelectableItemsBase : ComponentBase
{
    internal delegate void ItemAction(HitContext hitObject);

    protected List<int> selectedIndices;

    internal SelectableItemsBase(ViewContext editor, ContentDescriptor mode) : base(editor, mode)
    {
    }

    internal void ForEachItemFrom(SelectableItemsBase.ItemAction action)
    {
        for (int i = this.FirstTargetIndex(); i < this.Targets.Count; i++)
        {
            HitContext hitObject = (HitContext)this.Targets[i];
            action(hitObject);
        }
    }

    protected void UpdateSelection(bool multiSelect)
    {
        this.selectedIndices = null;
        bool repeat = false;
        if (multiSelect)
        {
            this.selectedIndices = new List<int>();
            foreach (HitContext hitObject in this.Targets)
            {
                Slider spinner = hitObject as Slider;
                if (spinner != null)
                {
                    if (CollectSelectedIndices(spinner))
                        repeat = true;
                    // -1 closes each slider's group so indices from different sliders stay apart.
                    // It is added even when that slider had nothing picked.
                    this.selectedIndices.Add(-1);
                }
            }
        }
        else
        {
            if (this.Targets.Count > 1)
            {
                // In single mode, more than one selected object leaves selectedIndices null.
                return;
            }
            try
            {
                Slider spinner = this.Targets[0] as Slider;
                if (spinner != null)
                {
                    this.selectedIndices = new List<int>();
                    if (CollectSelectedIndices(spinner))
                        repeat = true;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
        // If nothing was picked anywhere, the list and its -1 separators are dropped, so null
        // means "no picked points".
        if (!repeat)
        {
            this.selectedIndices = null;
        }
    }

    protected bool CollectSelectedIndices(Slider spinner)
    {
        bool repeat = false;
        // Every sub-object is counted, picked or not, so stored values are positions in
        // GetAllHitObjects. selectedIndices must already be non-null.
        int segment = 0;
        foreach (HitCircle span in spinner.GetAllHitObjects())
        {
            if (span.Selected)
            {
                repeat = true;
                this.selectedIndices.Add(segment);
            }
            segment++;
        }
        return repeat;
    }

    protected void CommitChanges(ActionWrapper action)
    {
        // The undo snapshot is saved before the action runs, so it holds the state from before the
        // change.
        this.Context.Editor.ComposeTab.Select(this.Targets);
        action();
    }
}
