/*
 * Lists an item's transitions as rows, taking each row from one of two pre-built pools according
 * to whether the transition is active. Rows go back to their pools on reset or hide. SetData
 * rebuilds the rows and orders active ones ahead of inactive ones. Each frame, Update advances the
 * transition component locally, swaps a row to the other style when its active flag flips, and
 * refreshes each row's progress. _rows is indexed by transition index, so row i shows transition
 * i.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rows come from two pools of 16 prefab instances each, one active style and one inactive style.
/// No rows are created after Awake, so more than 16 rows of one kind makes pool[0] throw.
/// </summary>
public class TooltipTransitionsPanel : TooltipPanelBase
{
    public TooltipTransitionRow RowPrefab;

    public TooltipTransitionRow RowPrefabActive;

    private IItemComponentObject _instance;

    private ItemComponentTransition _currentTransComp;

    private readonly List<TooltipTransitionRow> _rows = new List<TooltipTransitionRow>();

    private readonly List<TooltipTransitionRow> _activeRowPool = new List<TooltipTransitionRow>();

    private readonly List<TooltipTransitionRow> _inactiveRowPool = new List<TooltipTransitionRow>();

    public void Awake()
    {
        for (int i = 0; i < 16; i++)
        {
            // Rows of both styles are parented under this panel and start hidden.
            this._activeRowPool.Add(UnityEngine.Object.Instantiate<TooltipTransitionRow>(this.RowPrefabActive, this.transform).GetComponent<TooltipTransitionRow>());
            this._activeRowPool[i].gameObject.SetActive(false);
            this._inactiveRowPool.Add(UnityEngine.Object.Instantiate<TooltipTransitionRow>(this.RowPrefab, this.transform).GetComponent<TooltipTransitionRow>());
            this._inactiveRowPool[i].gameObject.SetActive(false);
        }
    }

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.TransitionsPanel;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        this._instance = instance;
        this._currentTransComp = instance.GetComponent<ItemComponentTransition>(false);
        // Rows return to their pools before the null check, so an item without transitions leaves
        // the panel empty and Update idle.
        this.ResetRows();
        if (this._currentTransComp == null)
        {
            return false;
        }
        List<float> transitionAccumulatorList = this._currentTransComp.TransitionAccumulatorList;
        for (int i = 0; i < transitionAccumulatorList.Count; i++)
        {
            this.SetRow(instance, i, this._currentTransComp.GetActiveFlag(i));
        }
        // Sibling indexes start at 1, so whatever child sits at index 0 stays first. Active rows
        // are placed before inactive rows, and each group keeps transition order.
        int siblingIndex = 1;
        for (int j = 0; j < this._rows.Count; j++)
        {
            TooltipTransitionRow activeCandidate = this._rows[j];
            if (activeCandidate.ActiveTransition)
            {
                activeCandidate.transform.SetSiblingIndex(siblingIndex++);
            }
        }
        for (int k = 0; k < this._rows.Count; k++)
        {
            TooltipTransitionRow inactiveCandidate = this._rows[k];
            if (!inactiveCandidate.ActiveTransition)
            {
                inactiveCandidate.transform.SetSiblingIndex(siblingIndex++);
            }
        }
        return true;
    }

    private void ResetRows()
    {
        for (int i = 0; i < this._rows.Count; i++)
        {
            this._rows[i].gameObject.SetActive(false);
            // A row returns to the pool matching its own style, which keeps each pool holding one
            // kind of row.
            if (this._rows[i].ActiveTransition)
            {
                this._activeRowPool.Add(this._rows[i]);
            }
            else
            {
                this._inactiveRowPool.Add(this._rows[i]);
            }
        }
        this._rows.Clear();
    }

    public override void Hide()
    {
        this._currentTransComp = null;
        this.ResetRows();
        base.Hide();
    }

    public void SetRow(IItemComponentObject instance, int index, bool active)
    {
        List<TooltipTransitionRow> pool = (!active) ? this._inactiveRowPool : this._activeRowPool;
        // Takes the first pooled row of the wanted style and appends it, so its position in _rows
        // equals the transition index it is given.
        TooltipTransitionRow row = pool[0];
        pool.RemoveAt(0);
        this._rows.Add(row);
        row.gameObject.SetActive(true);
        row.SetData(instance, index);
    }

    public void Update()
    {
        if (this._currentTransComp != null)
        {
            // Advances the component's transition progress by this frame's time before the rows
            // read it.
            this._currentTransComp.ApplyPredictiveTick(Time.deltaTime);
            for (int i = 0; i < this._rows.Count; i++)
            {
                if (this._currentTransComp.GetActiveFlag(i) != this._rows[i].ActiveTransition)
                {
                    // A row whose style no longer matches the component's active flag is swapped
                    // for a row of the other style at the same index.
                    this.ChangeRow(this._instance, i, !this._rows[i].ActiveTransition);
                }
                if (this._rows[i].gameObject.activeSelf)
                {
                    this._rows[i].UpdateProgressStatus();
                }
            }
        }
    }

    public void ChangeRow(IItemComponentObject instance, int index, bool active)
    {
        TooltipTransitionRow oldRow = this._rows[index];
        if (oldRow.ActiveTransition)
        {
            this._activeRowPool.Add(oldRow);
        }
        else
        {
            this._inactiveRowPool.Add(oldRow);
        }
        oldRow.gameObject.SetActive(false);
        List<TooltipTransitionRow> pool = (!active) ? this._inactiveRowPool : this._activeRowPool;
        TooltipTransitionRow newRow = pool[0];
        pool.RemoveAt(0);
        // An activated row moves to sibling 1, the top of the list. A deactivated row is sent to
        // 999, placing it last.
        newRow.transform.SetSiblingIndex((!active) ? 999 : 1);
        this._rows[index] = newRow;
        newRow.gameObject.SetActive(true);
        newRow.SetData(instance, index);
    }
}
