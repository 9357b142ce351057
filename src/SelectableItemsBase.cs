/*
 * Records which inner hit circles of the targeted sliders are selected, as positions in each
 * slider's hit-object list. UpdateSelection creates the shared selectedIndices list and fills it
 * through CollectSelectedIndices, then resets it to null when nothing was selected.
 * ForEachItemFrom and CommitChanges apply actions to the targets.
 */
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
        // Targets before FirstTargetIndex() are skipped.
        for (int i = this.FirstTargetIndex(); i < this.Targets.Count; i++)
        {
            HitContext hitObject = (HitContext)this.Targets[i];
            action(hitObject);
        }
    }

    protected void UpdateSelection(bool multiSelect)
    {
        this.selectedIndices = null;
        bool picked = false;
        if (multiSelect)
        {
            this.selectedIndices = new List<int>();
            foreach (HitContext hitObject in this.Targets)
            {
                Slider slider = hitObject as Slider;
                if (slider != null)
                {
                    if (CollectSelectedIndices(slider))
                        picked = true;
                    // A -1 follows each slider's indices as a separator, even when none were
                    // selected: two sliders with circles 0 and 2 selected in the first only give
                    // [0, 2, -1, -1].
                    this.selectedIndices.Add(-1);
                }
            }
        }
        else
        {
            if (this.Targets.Count > 1)
            {
                // More than one target in single mode leaves selectedIndices null.
                return;
            }
            try
            {
                Slider slider = this.Targets[0] as Slider;
                if (slider != null)
                {
                    this.selectedIndices = new List<int>();
                    if (CollectSelectedIndices(slider))
                        picked = true;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
        // Null means no selection, even if separators were added.
        if (!picked)
        {
            this.selectedIndices = null;
        }
    }

    /// <summary>
    /// selectedIndices must already exist; index counts every hit object, selected or not.
    /// </summary>
    protected bool CollectSelectedIndices(Slider slider)
    {
        bool picked = false;
        int index = 0;
        foreach (HitCircle circle in slider.GetAllHitObjects())
        {
            if (circle.Selected)
            {
                picked = true;
                this.selectedIndices.Add(index);
            }
            index++;
        }
        return picked;
    }

    protected void CommitChanges(ActionWrapper action)
    {
        // The targets are selected in the compose tab before the action runs.
        this.Context.Editor.ComposeTab.Select(this.Targets);
        action();
    }
}
