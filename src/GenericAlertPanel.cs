/*
 * Text alert that shows one translated key and, once the key is repeated, how many times it was
 * raised.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericAlertPanel : BaseAlert
{
    public Text ItemNameText;
    public Text CountText;

    public GenericAlertPanel()
    {
    }

    public void SetData(string key)
    {
        this.CountText.enabled = false;
        this.ItemCount = 1;

        this.ItemNameText.text = LocalizationUtilities.TryTranslation(key).ToUpper();
        this.ExpireTime = Time.time + this.DisplayTime;
    }

    /// <summary>
    /// The count appears from the second instance on, so one AddInstance after SetData shows "2".
    /// </summary>
    public void AddInstance()
    {
        this.ItemCount++;
        this.CountText.enabled = true;
        this.CountText.text = this.ItemCount.ToString();
    }
}
