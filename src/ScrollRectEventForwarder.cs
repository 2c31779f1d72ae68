/*
 * Passes scroll-wheel events from this object to the nearest ScrollRect on itself or its parents,
 * found again each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScript]
public class ScrollRectEventForwarder : MonoBehaviour, IScrollHandler
{
    private ScrollRect _rect;

    public ScrollRectEventForwarder()
    {
    }

    public void OnEnable()
    {
        _rect = GetComponentInParent<ScrollRect>();
        // Without one, a warning is logged and scroll events are dropped.
        if (_rect == null)
        {
            Debug.LogWarning("No ScrollRect found above ScrollRectEventForwarder", this);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (_rect)
        {
            _rect.OnScroll(eventData);
        }
    }
}
