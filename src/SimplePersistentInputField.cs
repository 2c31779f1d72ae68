/*
 * Restores an InputField's text from configuration under Key at Awake and saves it back whenever
 * editing ends, not on each keystroke.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimplePersistentInputField : HurtMonoBehavior
{
    public string Key;
    public InputField Input;

    public SimplePersistentInputField()
    {
    }

    public void Awake()
    {
        string str = ConfigurationManager.GetString(Key, string.Empty);
        // An empty or missing stored value keeps the text set in the inspector.
        if (!string.IsNullOrEmpty(str))
        {
            Input.text = str;
        }

        Input.onEndEdit.AddListener(OnValueChanged);
    }

    private void OnValueChanged(string s)
    {
        ConfigurationManager.SetString(Key, s);
    }
}
