/*
 * A single tooltip panel bound to one BinaryEffectDisplayItem at a time. SetData moves the panel
 * to the item and fills the title, icon and description from the effect definition. Update then
 * copies the item's timer into the wipe image and the readout each frame, and deactivates the
 * panel when there is no item.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BinaryEffectTooltip : Singleton<BinaryEffectTooltip>
{
    public Text Title;
    public Image Icon;
    public RectTransform TimeContainer;
    public Text TimeReadout;
    public Image TimeImage;
    public Text ModifiersText;
    private BinaryEffectDisplayItem _item;
    private RectTransform _rectTransform;

    private void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        Hide();
    }

    public void SetData(BinaryEffectDisplayItem item)
    {
        gameObject.SetActive(true);
        _item = item;
        transform.position = item.transform.position;
        // The pivot is on the left edge when the item's x is less than Screen.width, and on the
        // right edge otherwise.
        _rectTransform.pivot = new Vector2(transform.position.x < Screen.width ? 0f : 1f, 0f);
        Title.text = item.EffectInstance.EffectDefinition.LocalizedName;
        Icon.sprite = item.EffectInstance.EffectDefinition.Icon;
        
        {
            var timeRemainingPercentage = item.GetFillAmount();

            // Effects with no remaining time hide the time section. This is decided once here and
            // is not rechecked in Update.
            TimeContainer.gameObject.SetActive(timeRemainingPercentage > 0);
        }

        ModifiersText.text = item.EffectInstance.EffectDefinition.LocalizedDescription;
    }

    private void Update()
    {
        if (_item == null)
        {
            gameObject.SetActive(false);
            return;
        }

        TimeImage.fillAmount = _item.GetFillAmount();
        TimeReadout.text = TimeSpan.FromSeconds(_item.GetSecondsLeft()).ToApproximateString(true);

    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
