/*
 * Alert for received items that shows the item's icon, its name colored by rarity, and a count
 * once that exceeds one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemReceivedAlertPanel : BaseAlert
{
    public Color[] RarityForegroundColors;
    public Text EventText;
    public Text ItemNameText;
    public ExplicitItemSprite Icon;
    public Text CountText;

    public ItemReceivedAlertPanel()
    {
    }

    public void SetItem(ItemObject item, int count)
    {
        this.Icon.SetItem(item);
        // The rarity value indexes RarityForegroundColors, so the array needs an entry for every
        // rarity.
        this.ItemNameText.color = this.RarityForegroundColors[(int)item.GetRarity()];
        this.ItemNameText.text = LocalizationUtilities.TryTranslation(item.GetNameKey()).ToUpper();
        this.ItemCount = count;
        this.ExpireTime = Time.time + this.DisplayTime;
        RefreshCount();
    }

    public void AddItem(int count = 1)
    {
        this.ItemCount += count;
        RefreshCount();
    }

    private void RefreshCount()
    {
        // SetItem with 1 hides the count, and a later AddItem(2) shows "3".
        if (this.ItemCount > 1)
        {
            this.CountText.text = this.ItemCount.ToString();
            this.CountText.enabled = true;
        }
        else
        {
            this.CountText.enabled = false;
        }
    }
}
