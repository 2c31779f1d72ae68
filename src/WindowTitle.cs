/*
 * Sets the Text on its own GameObject to the title of the nearest ancestor ISimpleWindow,
 * refreshing on enable and whenever the language changes. The subscription is dropped on destroy
 * if the options manager still exists.
 */
using UnityEngine.UI;
using UnityEngine;

[SDKScript]
public class WindowTitle : MonoBehaviour
{
    private Text _text;
    
    private void OnEnable()
    {
	    // unsubscribe then subscribe, just in case the window is opened multiple times
	    Singleton<OptionsManager>.Instance.OnLanguageChanged -= Invalidate;
	    Singleton<OptionsManager>.Instance.OnLanguageChanged += Invalidate;
	    Invalidate();
    }

    private ISimpleWindow _window;
    
    /// <summary>
    /// The default argument lets OnEnable call this directly. The ancestor window is looked up
    /// again on every call.
    /// </summary>
    private void Invalidate(string lang = "")
    {
        _window = transform.GetComponentByInterfaceInAncestors<ISimpleWindow>();

        if (_window == null)
        {
	        Debug.LogError("Failed to find ISimpleWindow!", this);
	        return;
        }
        
        _text = GetComponent<Text>();
        _text.text = _window.GetWindowTitle();
    }

    public void OnDestroy()
    {
	    // When no OptionsManager instance exists, there is nothing to unsubscribe from.
	    if (Singleton<OptionsManager>.HasInstance() == false)
	    {
		    return;
	    }
	    
	    Singleton<OptionsManager>.Instance.OnLanguageChanged -= Invalidate;
    }
}
