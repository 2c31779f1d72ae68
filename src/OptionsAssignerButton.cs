/*
 * Splits a UI pointer click by mouse button into three separate UnityEvents, so one control can
 * react differently to left, right and middle clicks; OptionsControlAssigner uses left to rebind
 * and right to clear.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OptionsAssignerButton : HurtMonoBehavior, IPointerClickHandler
{
    public UnityEvent OnLeftClick;
    public UnityEvent OnRightClick;
    public UnityEvent OnMiddleClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            OnMiddleClick.Invoke();
        }
    }
}
