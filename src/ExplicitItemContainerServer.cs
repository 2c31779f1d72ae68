/*
 * Makes an object a server-side deposit box, built from its Inventory and
 * GenericDeviceUsableInterfaceServer. A use either hands the stored items to the user or moves the
 * user's equipped item into storage. After proxy resolution, the server fills the storage with
 * items created from InitialItems.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;

[SDKScript]
public class ExplicitItemContainerServer : HurtMonoBehavior, IPostProxyResolutionCallback
{
    public bool NetworkdEntity;
    public ItemObject Item { get; private set; }

    private GenericDeviceUsableInterfaceServer _usable;
    private Inventory _storage;
    public List<ItemGeneratorAsset> InitialItems;

    /// <summary>
    /// Both components are required. If either is missing, the component disables itself and never
    /// subscribes to use events.
    /// </summary>
    public void Awake()
    {
        _storage = GetComponent<Inventory>();

        if (_storage == null)
        {
            Debug.LogError("ExplicitItemSpawn requires Inventory!");
            enabled = false;
            return;
        }
        _usable = GetComponent<GenericDeviceUsableInterfaceServer>();

        if (_usable == null)
        {
            Debug.LogError("ExplicitItemSpawn requires GenericDeviceUsableInterfaceServer!");
            enabled = false;
            return;
        }

        _usable.OnBeginUseEvent += OnBeginUseEvent;
        
        _usable.DisplayData.InteractionVerb = EInteractionVerb.Deposit;
        _usable.SyncDisplayData(true);
	}

    /// <summary>
    /// Looks only at storage slot 0. If it holds an item, everything in storage goes to the user
    /// and nothing is deposited in the same use. Otherwise the item in the user's equipped slot is
    /// moved in, and a failed move sends that user an alert.
    /// </summary>
    void OnBeginUseEvent(WorldItemInteractServer user)
    {
        ItemObject storageItemObject = _storage.GetSlot(0);
        Inventory userInventory = user.GetComponent<Inventory>();
        if (storageItemObject != null)
        {         
            _storage.GiveAllTo(userInventory, false);     
            return;
        }
        EquippedHandlerServer equippedHandler = user.GetComponent<EquippedHandlerServer>();
        int equippedSlot = equippedHandler.GetEquippedSlotNumber();
        ItemObject equippedItemObject = userInventory.GetSlot(equippedSlot);
        if (equippedItemObject == null)
            return;



        bool success = _storage.AutoMoveItemServer(user.Owner, userInventory, equippedSlot);
        if (!success)
            AlertManager.Instance.GenericTextNotificationServer("Alerts/Couldn't Deposit Item", user.Owner);

    }

    /// <summary>
    /// Does nothing on clients or when no initial items are listed. Each asset creates one new
    /// item, which goes into storage in list order.
    /// </summary>
    public void OnPostProxyResolution()
    {
        if (!uLink.Network.isServer || InitialItems.IsNullOrEmpty())
            return;

        for (int i = 0; i < InitialItems.Count; ++i)
        {
            _storage.GiveItemServer(GlobalItemManager.Instance.CreateItem(InitialItems[i]));
        }
    }
}
