/*
 * Renders one item transition: the result item, the source stat icon, the stat range that triggers
 * it, and a progress bar with time left. SetData caches the item's transition config and progress
 * components for one index. UpdateProgressStatus, which the transitions panel calls each frame,
 * reads progress from them.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class TooltipTransitionRow : HurtMonoBehavior
{
    public DisplaySlotProxy TargetItem;

    public Image StatTypeIcon;

    public Text RangeText;

    public Image ProgressBarImage;

    public Text TimeLeftText;

    public bool ActiveTransition;

    private IItemComponentObject _target;

    private int _transitionIndex;

    private ItemComponentTransitionConfig _transitionConfig;

    private ItemComponentTransition _transitionData;

    public void SetData(IItemComponentObject target, int transitionIndex)
    {
        this._target = target;
        this._transitionIndex = transitionIndex;
        this._transitionConfig = target.GetComponent<ItemComponentTransitionConfig>(false);
        this._transitionData = target.GetComponent<ItemComponentTransition>(false);
        EntityStatResourceTransition entityStatResourceTransition = this._transitionConfig.Transitions[this._transitionIndex];
        // A null entry at this index hides the row and leaves its text and progress untouched.
        if (entityStatResourceTransition == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        this.TargetItem.Slot.SetGenerator(entityStatResourceTransition.ResultItemGenerator, 1);
        this.StatTypeIcon.sprite = entityStatResourceTransition.SourceEffectType.Icon;
        // float.MinValue and float.MaxValue mark an open bound. Both bounds finite shows "min -
        // max", an open max shows "▲min", and anything else shows "▼max". The "#" format rounds to
        // whole numbers, so 12.6 shows as 13.
        if (entityStatResourceTransition.MinValue > float.MinValue && entityStatResourceTransition.MaxValue < float.MaxValue)
        {
            this.RangeText.text = entityStatResourceTransition.MinValue.ToString("#") + " - " + entityStatResourceTransition.MaxValue.ToString("#");
        }
        else if (entityStatResourceTransition.MinValue > float.MinValue)
        {
            this.RangeText.text = "▲" + entityStatResourceTransition.MinValue.ToString("#");
        }
        else
        {
            this.RangeText.text = "▼" + entityStatResourceTransition.MaxValue.ToString("#");
        }
        this.UpdateProgressStatus();
    }

    public void UpdateProgressStatus()
    {
        if (this.ProgressBarImage == null)
        {
            return;
        }
        if (this._transitionData == null)
        {
            this.ProgressBarImage.fillAmount = 0f;
            return;
        }
        EntityStatResourceTransition entityStatResourceTransition = this._transitionConfig.Transitions[this._transitionIndex];
        float elapsed = this._transitionData.TransitionAccumulatorList[this._transitionIndex];
        // InverseLerp clamps to 0..1. With a RequiredDuration of 60 and 15 elapsed, the bar is
        // 0.25 full and the time left is 45 seconds, cut to a whole number.
        this.ProgressBarImage.fillAmount = Mathf.InverseLerp(0f, entityStatResourceTransition.RequiredDuration, elapsed);
        this.TimeLeftText.text = LocalizationUtilities.GetTimespanText((int)(entityStatResourceTransition.RequiredDuration - elapsed));
    }
}
