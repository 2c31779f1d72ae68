/*
 * Base for UI elements that show the shared tooltip on hover. Entering the element lets the
 * subclass fill the tooltip through SetData and then opens it. Leaving or disabling the element
 * closes it.
 */
using UnityEngine.EventSystems;

public abstract class MenuTooltip : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler
{
    protected MenuTooltipManager Manager;
    private bool _isOpen;

    protected abstract void SetData();

    private void Awake()
    {
        Manager = Singleton<MenuTooltipManager>.Instance;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isOpen = true;
        SetData();
        Manager.Open();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_isOpen)
        {
            Manager.Close();
        }
    }

    void OnDisable()
    {
        if (_isOpen)
        {
            Manager.Close();
        }
    }
}
