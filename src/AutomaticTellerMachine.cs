/*
 * Runs a bank terminal on the server. A client calls WithdrawClient or DepositClient, which
 * forward over RPC to WithdrawServer or DepositServer, and those check the sender's authority and
 * session before changing anything. The player's bank balance is a fluid effect on their
 * EntityStats, chosen by CashKey, and is changed by applying AddValuePure effects. Withdrawals
 * turn the amount into cash item stacks through GetItemsForCash, which uses the CashItems list in
 * order. Deposits destroy up to three cash items from the player's storage and credit what they
 * are worth.
 */
using uLink;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPC = uLink.RPC;
using RPCMode = uLink.RPCMode;

public class AutomaticTellerMachine : BaseMachine<AutomaticTellerMachine> {

	public EntityFluidEffectKey CashKey;

	/// <summary>
	/// GetItemsForCash is greedy and walks this list front to back, so larger values must come
	/// first for the fewest items to be produced.
	/// </summary>
	[Header("SORT THESE BIG > SMALL")]
	public List<ItemGeneratorAsset> CashItems;

	protected override float Think(float tickSize) {
		return 0;
	}

	public void WithdrawClient(int count) {

		this.RPC("WithdrawServer", RPCMode.Server, count);

	}

	[RPC]
	public void WithdrawServer(int count, NetworkMessageInfo info) {

		if (!this.HasAuthority(info.sender)) {
			return;
		}
		// Negative amounts are dropped here, so a withdrawal cannot add to the balance.
		if (count < 0) {
			return;
		}
		var session = Singleton<GameManager>.Instance.GetSession(info.sender);

		if (session == null) {

			return;

		}
        
		EntityStats stats = session.WorldPlayerEntity.Stats;
        IEntityFluidEffect cashFluidEffect = stats.GetFluidEffect(this.CashKey);

		if (cashFluidEffect == null) {

			Debug.LogError("Cash stat not set up on player");
			return;

		}

        float currentBankBalance = cashFluidEffect.GetValue(true);

		// The balance is compared as a float, so an exact match passes: a balance of 50 with a
		// count of 50 goes through.
		if (currentBankBalance < count) {
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Insufficient Funds!", info.sender);
			return;
		}

		// Amount is negated so that the AddValuePure effect lowers the balance. The deduction
		// happens before any items are created.
		EntityEffectFluidBasic effect = new EntityEffectFluidBasic { Amount = -count, EffectType = this.CashKey, ModifierType = EEntityEffectFluidModifierType.AddValuePure };
		effect.Apply(stats, EHitboxItem.None, 1f);

        var itemsToGive = this.GetItemsForCash(count);
        foreach (var item in itemsToGive) {

            // Items that do not fit into the player's storage are dropped into the world at the
            // machine's position.
            if (!session.WorldPlayerEntity.Storage.GiveItemServer(item)) {

                GlobalItemManager.SpawnWorldItemNice(item, this.transform.position, true);

            }

        }

        Singleton<AlertManager>.Instance.GenericTextNotificationServer("Withdrew $" + count, info.sender);

    }

    private List<ItemObject> GetItemsForCash(int count) {

		var ret = new List<ItemObject>();
        for (int i = 0; i < this.CashItems.Count; i++) {

            var current = this.CashItems[i];
            int currentCashValue = current.GetComponent<ItemComponentCashItem>().Value;

            if (currentCashValue > count) {

                continue;

            }

            // Keeps taking stacks of this value, each capped at MaxStackSize, until what remains
            // is smaller than one unit. For example, with values 100, 20 and 5 and a count of 250,
            // two 100s leave 50, two 20s leave 10, and two 5s leave 0.
            while (true) {

                int countToGive = Mathf.Min(count / currentCashValue, current.DataProvider.MaxStackSize);

                if (countToGive == 0) {

                    break;

                }

                var item = Singleton<GlobalItemManager>.Instance.CreateItem(current, countToGive);
                count -= countToGive * currentCashValue;

                if (count < 0) {

                    Debug.LogError("Dana can't do math and begs forgiveness");
                    continue;

                }

                ret.Add(item);

            }

        }

        return ret;

    }

	/// <summary>
	/// The window passes -1 for an empty slot, and DepositItemServer treats that as nothing to
	/// deposit.
	/// </summary>
	public void DepositClient(int itemID1, int itemID2, int itemID3) {

		this.RPC("DepositServer", RPCMode.Server, itemID1, itemID2, itemID3);

	}

    [RPC]
    public void DepositServer(int itemID1, int itemID2, int itemID3, NetworkMessageInfo info) {

        if (!this.HasAuthority(info.sender)) {
            return;
        }
        var session = Singleton<GameManager>.Instance.GetSession(info.sender);

        if (session == null) {
            return;
        }

        EntityStats stats = session.WorldPlayerEntity.Stats;
        IEntityFluidEffect cashFluidEffect = stats.GetFluidEffect(this.CashKey);

        if (cashFluidEffect == null) {

            Debug.LogError("Cash stat not set up on player");
            return;

        }

        var inv = session.WorldPlayerEntity.Storage;
		int totalDeposited = 0;

        // Each slot is handled on its own, so an id that fails yields 0 for that slot while the
        // others are still credited.
        totalDeposited += this.DepositItemServer(inv, stats, itemID1);
        totalDeposited += this.DepositItemServer(inv, stats, itemID2);
        totalDeposited += this.DepositItemServer(inv, stats, itemID3);

        Singleton<AlertManager>.Instance.GenericTextNotificationServer("Deposited $" + totalDeposited, info.sender);

    }

    private int DepositItemServer(Inventory storage, EntityStats stats, int itemID) {

        if (itemID < 0) {

            return 0;

        }
        var item = Singleton<GlobalItemManager>.Instance.GetItem(itemID);

        if (item == null) {

            Debug.LogError("Couldn't get item: " + itemID);
            return 0;

        }

        // Only items present in the player's own storage are taken; any other id adds nothing.
        if (!storage.HasItem(item)) {

            Debug.LogError("Storage doesn't have item: " + itemID);
            return 0;

        }

        // The worth is the stack size times the per-unit value, so a stack of 3 items of value 20
        // credits 60.
        int count = item.StackSize * item.GetComponent<ItemComponentCashItem>().Value;

        storage.RemoveItem(item);
        Singleton<GlobalItemManager>.Instance.DestroyItem(item);

        EntityEffectFluidBasic effect = new EntityEffectFluidBasic { Amount = count, EffectType = this.CashKey, ModifierType = EEntityEffectFluidModifierType.AddValuePure };
        effect.Apply(stats, EHitboxItem.None, 1f);

        return count;

    }

	/// <summary>
	/// Collects the item from each non-empty slot that carries a cash component, in slot order.
	/// </summary>
	public static List<ItemObject> GetAllCashItems(Inventory inv) {

        var ret = new List<ItemObject>();

        for (int i = 0; i < inv.Capacity; i++) {

            var current = inv.GetSlot(i);

			if (current == null) {

				continue;

			}
            var cashComponent = current.GetComponent<ItemComponentCashItem>();

            if (cashComponent != null) {

                ret.Add(current);

            }

        }

        return ret;
    }
}
