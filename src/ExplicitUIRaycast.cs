/*
 * Raycast filter that lets a UI hit count only where this element, or an ExplicitUIRaycast below
 * it with Result set, covers the screen point.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExplicitUIRaycast : HurtMonoBehavior, ICanvasRaycastFilter
{
    public bool Result;
    public RectTransform RectTransform;

    private ExplicitUIRaycast[] _children;

    public ExplicitUIRaycast()
    {
    }

    public void Awake()
    {
        RectTransform = GetComponent<RectTransform>();

        // GetComponentsInChildren also returns this component itself and skips inactive children.
        // The array therefore holds this component plus the descendants that were active at Awake.
        _children = GetComponentsInChildren<ExplicitUIRaycast>();
    }


    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (!Result || !gameObject.activeInHierarchy)
        {
            return false;
        }

        if (_children.Length == 0)
        {
            return Result;
        }

        for (int i = 0; i < _children.Length; i++)
        {
            ExplicitUIRaycast child = _children[i];
            // Example: one child with Result true whose rect contains the point makes the whole
            // element hittable. Because this component is in the array too, its own rect passes
            // the same way.
            if (child.Result && RectTransformUtility.RectangleContainsScreenPoint(child.RectTransform, sp))
            {
                return true;
            }
        }

        return false;
    }
}
