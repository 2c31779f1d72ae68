/*
 * Passes begin-drag, drag and scroll events that land on this object on to a DragRect, so those
 * gestures reach it even when this child is the one under the pointer. The target comes from the
 * inspector or is looked up among the ancestors in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

[SDKScript(Full = true)]
public class DragRectForwarder : MonoBehaviour, IBeginDragHandler, IDragHandler, IScrollHandler
{
    public DragRect DragRect;

    public DragRectForwarder()
    { 
    }

    public void Start()
    {
        // The search runs only when nothing was assigned. If no ancestor has one, the field stays
        // empty and every handler below does nothing.
        if (!DragRect)
        {
            DragRect = transform.GetComponentInAncestors<DragRect>();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (DragRect)
        { 
            DragRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (DragRect)
        { 
            DragRect.OnDrag(eventData);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (DragRect)
        {
            DragRect.OnScroll(eventData);
        }
    }
}
