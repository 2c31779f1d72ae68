/*
 * Moves a Scrollbar with the mouse wheel while the pointer is over this object, using pointer
 * enter and exit events to track hovering.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MouseDrivenScrollbar : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler
{
    public float Sensitivity = 1f;
    public Scrollbar Scrollbar;
    public bool MouseIsOver;

    public MouseDrivenScrollbar()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
        if (MouseIsOver)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // A larger Sensitivity moves the bar more slowly, and each frame moves it by at most
            // 1. Example: wheel axis 0.1 with Sensitivity 2 adds 0.05.
            Scrollbar.value += Mathf.Clamp(scroll / Sensitivity, -1f, 1f);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        MouseIsOver = true;
    }

    public void OnPointerExit(PointerEventData data)
    {
        MouseIsOver = false;
    }
}
