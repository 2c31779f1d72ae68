/*
 * Raycast filter that decides whether UI hits on this object count. They never count when
 * AlwaysIgnore is set; otherwise CanvasGroup alpha decides or, with no group, whether the object
 * is active.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript]
public class IgnoreRaycast : HurtMonoBehavior, ICanvasRaycastFilter
{
    private CanvasGroup _canvasGroup;
    public bool AlwaysIgnore;

    public IgnoreRaycast()
    {
    }

    private void Start()
    {
        // Fetched once. Until Start runs, or when there is no group, the active-in-hierarchy test
        // is used instead.
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (AlwaysIgnore)
        {
            return false;
        }
        
        if (_canvasGroup)
        {
            // A group faded to roughly zero alpha stops taking hits.
            if (!Mathf.Approximately(_canvasGroup.alpha, 0f))
            {
                return true;
            }
        }
        else if (gameObject.activeInHierarchy)
        {
            return true;
        }

        return false;
    }
}
