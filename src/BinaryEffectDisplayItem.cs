/*
 * Shows one binary effect as an icon with a countdown wipe and a stack count, and opens the shared
 * BinaryEffectTooltip while the pointer is over it. SetData starts a local timer at the instance's
 * ExpireTime, and Update counts it down each frame. The tooltip reads the same timer through
 * GetFillAmount and GetSecondsLeft.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BinaryEffectDisplayItem : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler
{
    public Image WipeImage;
    public Image SpriteImage;
    public Text StackText;

    public BinaryEffectInstance EffectInstance;
    /// <summary>
    /// Negative infinity marks "no running timer", which GetFillAmount turns into 0.
    /// </summary>
    private float _timer = float.NegativeInfinity;
    

    private bool _tooltipActive = false;

    public void SetData(BinaryEffectInstance effect)
    {
        EffectInstance = effect;
        SpriteImage.sprite = effect.EffectDefinition.Icon;
        _timer = effect.ExpireTime;
    }

    void Update()
    {
        if (EffectInstance == null)
        {
            Debug.LogError("Should this happen???");
            gameObject.SetActive(false);
            return;
        }

        _timer -= Time.deltaTime;

        var fillAmount = GetFillAmount();
        // The assignment is skipped when the value barely changed, so the image is not touched
        // every frame once the wipe is empty.
        if (!Mathf.Approximately(fillAmount, WipeImage.fillAmount))
        {
            WipeImage.fillAmount = fillAmount;
        }

        int stacks = EffectInstance.AppliedCount;

        // A single application shows no number; two or more show the count.
        if (stacks > 1)
        {
            StackText.gameObject.SetActive(true);
            StackText.text = stacks.ToString();
        }
        else
        {
            StackText.gameObject.SetActive(false);
        }
    }

    public float GetFillAmount()
    {
        if (_timer <= 0)
        {
            return 0f;
        }

        // Returns the remaining share of the full duration: with an ExpireTime of 10 and 4 seconds
        // gone, the timer is 6 and the fill 0.6.
        return _timer / EffectInstance.ExpireTime;
    }

    public void Clear()
    {
        EffectInstance = null;
        _timer = float.NegativeInfinity;
    }

    

    public void OnPointerEnter(PointerEventData eventData)
    {
        OpenTooltip();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CloseTooltip();
    }

    public void OnDisable()
    {
        CloseTooltip();
    }

    private void OpenTooltip()
    {
        // _tooltipActive stops enter, exit and disable from showing or hiding the tooltip twice,
        // and stops this item from hiding a tooltip it did not open.
        if (_tooltipActive)
        {
            return;
        }

        _tooltipActive = true;
        BinaryEffectTooltip.Instance.SetData(this);
    }

    private void CloseTooltip()
    {
        if (!_tooltipActive)
        {
            return;
        }

        _tooltipActive = false;
        BinaryEffectTooltip.Instance.Hide();
    }

    public float GetSecondsLeft()
    {
        // This value keeps falling below zero once the effect has outlived its ExpireTime.
        return _timer;
    }
}
