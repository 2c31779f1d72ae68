/*
 * Owns a pool of context menu instances and the rules for closing them. ShowMenu resets every
 * instance and then fills a pooled one. For the first second after opening, Update leaves the menu
 * alone. After that it resets all menus on the first frame the pointer is over no active one. Menu
 * and its item classes are the plain data that callers build and pass in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HurtContextMenuManager : Singleton<HurtContextMenuManager>
{
    public HurtContextMenu ContextMenuPrefab;
    
    private List<HurtContextMenu> _workingContextMenus = new List<HurtContextMenu>();
    private int _activeCounter;
    
    private bool _isOpen;
    private float _timeOpened;
    
    public void ShowMenu(Vector2 position, Menu menu)
    {
        // Only one menu is shown per call, because earlier ones are closed first.
        Reset();
        var instance = GetWorkingInstance();
        instance.SetData(position, menu);
        _isOpen = true;
        _timeOpened = Time.time;
    }

    public void Reset()
    {
        _isOpen = false;
        for (int i = 0; i < _workingContextMenus.Count; i++)
        {
            var v = _workingContextMenus[i];
            v.Close();
            v.gameObject.SetActive(false);
        }
        // Rewinds the pool so the next GetWorkingInstance reuses the first instance.
        _activeCounter = 0;
    }

    public HurtContextMenu GetWorkingInstance()
    {
        // Creates a new instance only when every pooled one is already handed out.
        if (_activeCounter >= _workingContextMenus.Count)
        {
            _workingContextMenus.Add(Instantiate(ContextMenuPrefab));
        }

        var context = _workingContextMenus[_activeCounter];
        context.transform.SetParent(transform);
        context.gameObject.SetActive(true);
        _activeCounter++;
        return context;
    }

    public void Update()
    {
        if (!_isOpen)
        {
            return;
        }

        var now = Time.time;
        // One-second grace period after opening, so the pointer has time to reach the menu.
        if (now < _timeOpened + 1f)
        {
            return;
        }

        var isHovering = false;
        
        foreach (var contextMenu in _workingContextMenus)
        {
            // Inactive pooled instances are ignored.
            if (!contextMenu.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (contextMenu.IsHovering())
            {
                isHovering = true;
                break;
            }
        }

        if (isHovering)
        {
            return;
        }
        
        Reset();
    }

    public class Menu
    {
        /// <summary>
        /// Entries in display order. Only ActionMenuItem entries get buttons.
        /// </summary>
        public List<MenuItem> Items = new List<MenuItem>();

        public abstract class MenuItem
        {
            public string Name;
        }

        public class ActionMenuItem : MenuItem
        {
            public UnityAction Action;
            public bool Disabled;
        }
        
        public class SubMenuItem : MenuItem
        {
            public MenuItem SubMenu;
        }
    }
}
