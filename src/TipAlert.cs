/*
 * Tip alert with no timed expiry: ExpireTime always reads -1 and ignores writes, so
 * AlertPanelManager keeps a tip until it is removed by key or type.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipAlert : BaseAlert
{
    public Text Text;

    public TipAlert()
    {
    }

    public override float ExpireTime
    {
        get
        {
            return -1f;
        }

        set
        {
        }
    }

    public void Update()
    {
        if (transform.GetSiblingIndex() != 0)
        {
            transform.SetAsFirstSibling();
        }
    }

    public void SetData(string key, string content)
    {
        this.Text.text = LocalizationUtilities.TryTranslation(content);
        // The key is set as AlertHash here, so callers don't need to set it.
        this.AlertHash = key;
    }
}
