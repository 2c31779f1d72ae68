/*
 * Each frame, raycasts the UI at the mouse position and sets IsHovering when this GameObject is
 * among the hits. HurtContextMenu reads the flag, and the manager uses it to decide when to close
 * menus.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NodeCanvas.Framework;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

public class HurtContextMenuHoverRect : MonoBehaviour
{
    [System.NonSerialized]
    public bool IsHovering;

    private RectTransform _rectTransform;
    private PointerEventData _eventData;
    
    /// <summary>
    /// Reused each frame to avoid allocating a new result list.
    /// </summary>
    private List<RaycastResult>             _raycastCache = new List<RaycastResult>();

    public void Awake()
    {
        _eventData = new PointerEventData(Singleton<EventSystemManager>.Instance.EventSystem);
    }

    public void Update()
    {
        _eventData.position = Input.mousePosition;
        EventSystem.current.RaycastAll(_eventData, _raycastCache);
        
        IsHovering = false;
        for (int i = 0; i < _raycastCache.Count; i++)
        {
            // Only a hit on this exact GameObject counts.
            if (_raycastCache[i].gameObject == gameObject)
            {
                IsHovering = true;
                break;
            }
        }
    }
}
