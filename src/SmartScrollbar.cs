/*
 * Hides the Scrollbar and removes it from layout whenever its handle size is about 1, meaning all
 * the content fits. Sibling layout elements can then use its space.
 */
using UnityEngine;
using UnityEngine.UI;

using Object = System.Object;

public class SmartScrollbar : HurtMonoBehavior
{
    private Scrollbar _scrollbar;
    private CanvasGroup _canvasGroup;
    private LayoutElement _layoutElement;

    private void Awake ()
    {
        _scrollbar = GetComponent<Scrollbar>();
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        _layoutElement = gameObject.GetOrAddComponent<LayoutElement>();
    }
	
    public void Update ()
    {
        bool notEnoughItems = Mathf.Approximately(_scrollbar.size, 1.0f);
        _canvasGroup.alpha = notEnoughItems ? 0f : 1f;
        _layoutElement.ignoreLayout = notEnoughItems;
    }
}
