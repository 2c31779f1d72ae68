/*
 * Restores a Toggle's state from configuration under Key, stored as 1 or 0, and saves each later
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimplePersistentToggle : HurtMonoBehavior
{
    public string Key;
    public Toggle Toggle;

    public SimplePersistentToggle()
    {
    }

    public void Awake()
    {
        // The toggle's current state is the fallback when nothing is stored. Any stored value
        // other than 1 turns it off.
        int defaultValue = Toggle.isOn ? 1 : 0;
        
        int val = ConfigurationManager.GetInt(Key, defaultValue);

        Toggle.isOn = val == 1;
        
        // The listener is added after the restore so that loading does not write the value back.
        Toggle.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(bool s)
    {
        ConfigurationManager.SetInt(Key, s ? 1 : 0);
    }
}
