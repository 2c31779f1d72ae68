/*
 * Renders one context menu from a HurtContextMenuManager.Menu description using pooled action
 * buttons. SetData positions the menu and brings it to the front. It fills one button per action
 * item, creating buttons only when the pool runs short, and hides the rest. Enabled buttons first
 * reset the manager and then run the item's action. Close hides every button and clears the hover
 * state and menu, so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HurtContextMenu : HurtMonoBehavior
{
    public RectTransform RectTransform;
    public HurtContextMenuManager.Menu Menu;
    public Button ActionButton;
    public Button SubMenuButton;
    
    public Color DisabledColorText = new Color(0.6f,0.6f,0.6f);
    public Color EnabledColorText = Color.white;
    /// <summary>
    /// Labels longer than this are cut to 17 characters plus "...", which makes exactly 20.
    /// </summary>
    public const int NameLengthLimit = 20;
    
    private List<Button> _actionButtons = new List<Button>();
    private List<Button> _subMenuButtons = new List<Button>();
    
    private HurtContextMenuHoverRect _hoverRect;

    public void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
        _hoverRect = GetComponentInChildren<HurtContextMenuHoverRect>();
    }

    /// <summary>
    /// Exceptions are logged, not rethrown, so closing one menu cannot interrupt the manager's
    /// Reset loop.
    /// </summary>
    public void Close()
    {
        try
        {
            for (int i = 0; i < _actionButtons.Count; i++)
            {
                _actionButtons[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _subMenuButtons.Count; i++)
            {
                _subMenuButtons[i].gameObject.SetActive(false);
            }

            _hoverRect.IsHovering = false;
            Menu = null;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    public void SetData(Vector2 position, HurtContextMenuManager.Menu menu)
    {
        transform.position = position;
        // Draws the menu above its siblings.
        transform.SetAsLastSibling();
        Menu = menu;
        int actionButtonCount = 0;
        int subMenuButtonCount = 0;
        for (int i = 0; i < Menu.Items.Count; i++)
        {
            var item = Menu.Items[i];

            if (item is HurtContextMenuManager.Menu.ActionMenuItem actionItem)
            {
                // Grows the pool only when this menu has more action items than any earlier one.
                if (actionButtonCount >= _actionButtons.Count)
                {
                    _actionButtons.Add(Instantiate(ActionButton));
                }

                var button = _actionButtons[actionButtonCount];
                button.gameObject.SetActive(true);
                button.transform.SetParent(transform);
                // Pooled buttons still hold the listeners from their last use, so these are
                // cleared before new ones are added.
                button.onClick.RemoveAllListeners();
                
                if (!actionItem.Disabled)
                {
                    // The manager reset is added before the item's action, so menus close before
                    // the action runs. Disabled items get no listeners and only show grey text.
                    button.onClick.AddListener(OnMenuItemClicked);
                    button.onClick.AddListener(actionItem.Action);
                }

                var actionName = LocalizationUtilities.TryTranslation(actionItem.Name);
                if (actionName.Length > NameLengthLimit)
                {
                    actionName = actionName.Substring(0, NameLengthLimit - 3) + "...";
                }
                
                var label = button.GetComponentInChildren<Text>();
                label.color = actionItem.Disabled ? DisabledColorText : EnabledColorText;
                label.text  = actionName;
                actionButtonCount++;
            }

            if (item is HurtContextMenuManager.Menu.SubMenuItem subMenuItem)
            {
                subMenuButtonCount++;
            }
        }

        // Hides pooled buttons left over from a longer earlier menu.
        for (int i = actionButtonCount; i < _actionButtons.Count; i++)
        {
            _actionButtons[i].gameObject.SetActive(false);
        }

        for (int i = subMenuButtonCount; i < _subMenuButtons.Count; i++)
        {
            _subMenuButtons[i].gameObject.SetActive(false);
        }
    }

    private void OnMenuItemClicked()
    {
        Singleton<HurtContextMenuManager>.Instance.Reset();
    }

    public bool IsHovering()
    {
        return _hoverRect.IsHovering;
    }
}
