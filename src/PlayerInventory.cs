/*
 * Defines the player inventory's slot layout and, on the server, who may access it. Hotbar slots
 * are 0–7, gear 8–15, blueprints 16–28, and the main inventory starts at 36. On the server,
 * NetworkStart builds an authorization set holding only this object's WorldItemInteractServer, if
 * it has one; on clients GetAuthorizedPlayers returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class PlayerInventory : Inventory
{
    public const int HotbarStartSlot = 0;
    public const int HotbarEndSlot = 7;

    public const int GearStartSlot = HotbarEndSlot + 1;
    public const int GearEndSlot = 15;

    public const int BlueprintStartSlot = GearEndSlot + 1;
    /// <summary>
    /// 21 + 7 = 28, so blueprints cover 16–28 (13 slots); no constant names slots 29–35.
    /// </summary>
    public const int BlueprintEndSlot = 21 + 7;

    public const int InventoryStartSlot = 36;

    private HashSet<WorldItemInteractServer> _authList;

	public override void Awake ()
	{
	    // Assigned before base.Awake runs.
	    UISlotOffset = InventoryStartSlot;
		base.Awake ();
	}

    public override void NetworkStart()
    {
        base.NetworkStart();
        if (!uLink.Network.isServer)
            return;

        // Created only on the server; on clients the set stays null.
        _authList = new HashSet<WorldItemInteractServer>();

        var worldItemInteract = GetComponent<WorldItemInteractServer>();
        if (worldItemInteract != null)
        {
            _authList.Add(worldItemInteract);
        }
    }
    
    public override HashSet<WorldItemInteractServer> GetAuthorizedPlayers()
    {
        return _authList;
    }
}
