/*
 * Lets a player drag, drop and click on an inventory item slot. It forwards drag events from the
 * ItemSlot on the same GameObject to the shared DragInventoryItem controller. On pointer release,
 * a left click runs either the AutoEquip move or a stack split, depending on which input button is
 * held. A right click builds a context menu for the slot's item and shows it at the pointer. The
 * menu has fixed entries (Split, Drop, optional Send To Chat) followed by entries the item
 * supplies itself.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq; using UnityEngine.UI; using System.Collections.Generic; using UnityEngine.Events; using uLink;

[SDKScript]
public class ItemSlotDragger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerUpHandler
    {
        /// <summary>
        /// Filled lazily by Producer; if the GameObject has no ItemSlot it stays null and the
        /// lookup runs again on the next access.
        /// </summary>
        private ItemSlot _producer;
        private DragInventoryItem _dragger;

        private ItemSlot Producer
        {
            get { return _producer ?? (_producer = gameObject.GetComponent<ItemSlot>()); }
        }

        public void Awake()
        {
            var trigger = gameObject.GetOrAddComponent<EventTrigger>();

            // The same drag controller is used by every handler below, so a drag started here is
            // finished by whichever slot receives the drop.
            _dragger = Singleton<DragInventoryItem>.Instance;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _dragger.UpdateDrag(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags start, and only from a GameObject that carries an ItemSlot.
            if (eventData.button != PointerEventData.InputButton.Left || Producer == null) return;

            _dragger.StartDrag(eventData, Producer);
            _dragger.UpdateDrag(eventData);

            // Makes the EventSystem send the following OnDrag and OnEndDrag calls to this slot.
            eventData.pointerDrag = gameObject;
        }

        public void OnDrop(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Runs on the slot under the pointer; the source slot's OnEndDrag also forwards to
            // this same call, without checking the button.
            _dragger.OnDrop(eventData);
        }

        public void OnEndDrag(PointerEventData data)
        {
            if (Producer == null) return;
            _dragger.OnDrop(data);
        }

        public void OnPointerUp(PointerEventData data)
        {
            if (Producer == null) return;
            var inv = Producer.Storage;
            if (inv == null) return;
            var slot = Producer.GetSlotNumber();
            var item = Producer.GetItem();
            // Left and right clicks both need a valid ItemSlot with storage; other buttons do
            // nothing.
            if (data.button == PointerEventData.InputButton.Left)
            {
                // Debug
                if (item != null && Input.GetKey(KeyCode.LeftAlt))
                {
                    Debug.Log("Item Dump: " + item.ItemId + " Generator: " + item.Generator.GetIsNullString());
                }

                // AutoEquip is checked first, so it wins when both AutoEquip and SplitStack are
                // held.
                if (Singleton<GameManager>.Instance.CurrentPlayerInput.GetButton("AutoEquip"))
                {
                    int newSlot;
                    int oldSlot;
                    Inventory targetInventory;
                    var hud = GameManagerUtilities.PlayerComponent<PlayerHudManager>();
                    // When no auto-move target is found the click does nothing.
                    if (hud.GetAutoMoveTarget(inv, slot, out targetInventory, out newSlot, out oldSlot))
                    {
                        targetInventory.AutoMoveItem(inv, slot, newSlot, oldSlot);
                    }
                }
                else if (Singleton<GameManager>.Instance.CurrentPlayerInput.GetButton("SplitStack"))
                {
                    inv.SplitSlot(slot);
                }
            }
            else if (data.button == PointerEventData.InputButton.Right)
            {
                if (item == null) return; //item is null, no context menu to be had here...
                var menu = new HurtContextMenuManager.Menu();

                // Split is offered only for stacks of two or more, e.g. StackSize 1 gives no Split
                // entry.
                if (item.StackSize > 1)
                    menu.Items.Add(new HurtContextMenuManager.Menu.ActionMenuItem
                    {
                        Name = LocalizationUtilities.TryTranslation("UI/Context/Split"),
                        Action = () => inv.SplitSlot(slot)
                    });

                menu.Items.Add(new HurtContextMenuManager.Menu.ActionMenuItem
                {
                    Name = LocalizationUtilities.TryTranslation("UI/Context/Drop"),
                    Action = () => inv.DropSlot(slot, GameManagerUtilities.PlayerRefCache().PlayerCamera.SimData.FireDirectionWorldSpace)
                });

                if (Singleton<GameManager>.Instance.ServerConfig.ItemPingEnabled)
                {
                    menu.Items.Add(new HurtContextMenuManager.Menu.ActionMenuItem
                    {
                        Name = LocalizationUtilities.TryTranslation("UI/Context/Send To Chat"),
                        Action = () => Singleton<ChatManagerClient>.Instance.SendItemPing(item.GetItemId())
                    });
                }

                // The flag passed is true when the slot cannot be taken from, letting the item
                // adjust or disable its entries.
                var contextItems = item.GetContextMenuItems(!inv.CanTake(slot));
                if (contextItems != null)
                {
                    for (var i = 0; i < contextItems.Count; i++)
                    {
                        // entry is declared inside the loop body, so each lambda captures its own
                        // entry; declared outside, every action would use the last entry.
                        var entry = contextItems[i];
                        // Server entries send the item and the entry text to the server; the
                        // others call the entry's Action locally on the item.
                        if (entry.ExecuteOnServer)
                        {
                            menu.Items.Add(new HurtContextMenuManager.Menu.ActionMenuItem
                            {
                                Name = LocalizationUtilities.TryTranslation(entry.Text) + entry.AdditionalData,
                                Action = () =>
                                {
                                    Singleton<GlobalItemManager>.Instance.ExecuteItemContextMenuOnServer(item, entry.Text);
                                },
                                Disabled = entry.Disabled
                            });
                        }
                        else
                        {
                            menu.Items.Add(new HurtContextMenuManager.Menu.ActionMenuItem
                            {
                                Name = LocalizationUtilities.TryTranslation(entry.Text) + entry.AdditionalData,
                                Action = () =>
                                {
                                    entry.Action(item);
                                },
                                Disabled = entry.Disabled
                            });
                        }
                    }
                }

                Singleton<HurtContextMenuManager>.Instance.ShowMenu(data.position, menu);
            }
        }
    }
