/*
 * Holds a weapon item's loaded round count and clip size, and keeps them in step with an equip
 * session's state machine. InitEquip seeds the blackboard variables "WeaponAmmoCount",
 * "StorageAmmoCount" and "ClipSize" from this component and from a count of matching rounds in the
 * holder's inventory, then registers the component for the pre- and post-simulation hooks. While
 * the item is equipped, PreSimulateEquip pushes session.ServerOwnedState into the blackboard and
 * PostSimulateEquip reads the blackboard back, so ServerOwnedState carries the counts from tick to
 * tick. TeardownEquip copies the final weapon count into CurrentAmmo, and on the server inventory
 * changes trigger a recount of stored rounds through StorageOnInvalidated.
 */
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Name("Internal/Ammo Storage")]
public class ItemComponentAmmoStorage : ItemComponentBase, IItemComponentPreSimulated, IItemComponentPostSimulated {

    /// <summary>
    /// Filled in Awake from the item's own ammo config, which supplies AmmoType, DefaultMaxAmmo and
    /// HideAmmoUI.
    /// </summary>
    public ItemComponentAmmoConfig AmmoConfig;
    /// <summary>
    /// Clip size, sent only in the full stream.
    /// </summary>
    [SFull]
    public int MaxAmmo;
    /// <summary>
    /// Rounds loaded in the weapon, sent in the frequent stream; during equip the live value sits
    /// in the session and is copied back here at teardown.
    /// </summary>
    [SFreq]
    public int CurrentAmmo;

    /// <summary>
    /// Clone shares the AmmoConfig reference with the copy, whereas CopyTo passes it through
    /// TryClone.
    /// </summary>
    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentAmmoStorage();
        newComp.AmmoConfig = this.AmmoConfig;
        newComp.MaxAmmo = this.MaxAmmo;
        newComp.CurrentAmmo = this.CurrentAmmo;
        return newComp;
    }

    public void CopyTo(ItemComponentAmmoStorage target) {
        var casted = target as ItemComponentAmmoStorage;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentAmmoStorage");
            return;
        }
        casted.AmmoConfig = this.AmmoConfig.TryClone();
        casted.MaxAmmo = this.MaxAmmo;
        casted.CurrentAmmo = this.CurrentAmmo;
    }

    public override void Reset() {
        this.AmmoConfig = null;
        this.MaxAmmo = 0;
        this.CurrentAmmo = 0;
    }

    /// <summary>
    /// The frequent stream carries only CurrentAmmo as one Int32, so ReadFrequent must read the
    /// same field in the same order.
    /// </summary>
    public override void WriteFrequent(BitStream stream) {
        stream.WriteInt32(this.CurrentAmmo);
    }

    public override void ReadFrequent(BitStream stream) {
        this.CurrentAmmo = stream.ReadInt32();
    }

    /// <summary>
    /// The full stream carries only MaxAmmo; AmmoConfig is not sent.
    /// </summary>
    public override void WriteFull(BitStream stream) {

        stream.WriteInt32(this.MaxAmmo);
    }

    public override void ReadFull(BitStream stream) {
        this.MaxAmmo = stream.ReadInt32();
    }

    /// <summary>
    /// MaxAmmo is set from the config's DefaultMaxAmmo here, replacing any clip size read earlier;
    /// the item is expected to carry an ItemComponentAmmoConfig.
    /// </summary>
    public override void Awake(ItemObject item, bool firstCreation) {
        this.AmmoConfig = item.GetComponent<ItemComponentAmmoConfig>(false);
        var storage = item.GetComponent<ItemComponentAmmoStorage>(false);
        storage.MaxAmmo = this.AmmoConfig.DefaultMaxAmmo;
    }

    public override void InitEquip(EquipSession session) {
        // Proxy executions take no part at all: no variables, hooks or events are set up for them.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickProxy)
            return;
        session.AmmoStorage = this;
        session.WeaponAmmoCountVariable = session.StateMachine.localBlackboard.GetVariable<int>("WeaponAmmoCount");
        session.StorageAmmoCountVariable = session.StateMachine.localBlackboard.GetVariable<int>("StorageAmmoCount");
        // The simulate hooks use both variables, so a state machine missing either one leaves the
        // component unregistered after the warning.
        if (session.StorageAmmoCountVariable == null ||
            session.WeaponAmmoCountVariable == null) {
            Debug.LogWarning("Couldn't find ammo variables on state machine despite having an ammo config on the item");
            return;
        }
        //only apply events as appropriate
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer) {
            // Only the server listens for inventory changes; other sides get the stored count from
            // ServerOwnedState in PreSimulateEquip.
            session.Handler.RefCache.Storage.Invalidated += this.StorageOnInvalidated;
        }
        if (session.ExecutionSource != EEventExecutionSource.StandardTickProxy) {
            session.PreSimulatedComponents.Add(this);
            session.PostSimulatedComponents.Add(this);
        }
        // The blackboard and ServerOwnedState get the same starting counts, because
        // PreSimulateEquip copies the latter over the former on each tick.
        int storageCount = session.Handler.RefCache.Storage.CountItem(this.AmmoConfig.AmmoType);
        session.StorageAmmoCountVariable.SetValue(storageCount);
        session.ServerOwnedState.StorageAmmoCount = storageCount;
        session.ServerOwnedState.WeaponAmmoCount = this.CurrentAmmo;
        session.WeaponAmmoCountVariable.SetValue(this.CurrentAmmo);
        // ClipSize is optional on the state machine.
        var maxVar = session.StateMachine.localBlackboard.GetVariable<int>("ClipSize");
        if (maxVar != null) {
            maxVar.value = this.MaxAmmo;
        }
    }

    public override void TeardownEquip(EquipSession session) {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickProxy)
            return;

        session.Handler.RefCache.Storage.Invalidated -= this.StorageOnInvalidated;
        // The session's weapon count is written back, and the item is invalidated only when it
        // changed; for example, 30 loaded and 12 left after firing makes CurrentAmmo 12.
        if (this.CurrentAmmo != session.ServerOwnedState.WeaponAmmoCount) {
            this.CurrentAmmo = session.ServerOwnedState.WeaponAmmoCount;
            this.Invalidate(session.EffectiveItem);
        }

        //clear the ammo display
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient) {
            Singleton<AmmoUIPanel>.Instance.Clear();
        }
    }

    /// <summary>
    /// On the server the stored count is left alone because UpdateStoredAmmoCount writes it
    /// directly; elsewhere the server-owned value is pushed into the blackboard.
    /// </summary>
    public void PreSimulateEquip(float delta, ref InputControls input, EquipSession session) {
        session.WeaponAmmoCountVariable.SetValue(session.ServerOwnedState.WeaponAmmoCount);
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer) {
            session.StorageAmmoCountVariable.SetValue(session.ServerOwnedState.StorageAmmoCount);
        }
    }

    /// <summary>
    /// Formats loaded/clip (stored); 12 loaded, clip 30 and 90 stored give "12/30 (90)".
    /// </summary>
    string GetAmmoString(EquipSession session) {
        return "{0}/{1} ({2})".SafeFormat(session.ServerOwnedState.WeaponAmmoCount, this.MaxAmmo, session.ServerOwnedState.StorageAmmoCount);
    }

    public void PostSimulateEquip(float delta, ref InputControls input, EquipSession session) {
        // Takes back whatever the state machine did to both counts during the tick.
        session.ServerOwnedState.WeaponAmmoCount = session.WeaponAmmoCountVariable.GetValue();
        session.ServerOwnedState.StorageAmmoCount = session.StorageAmmoCountVariable.GetValue();
        // When the ammo UI is hidden only the display update below is skipped.
        if (this.AmmoConfig.HideAmmoUI) {
            return;
        }

        if (!this.AmmoConfig.HideAmmoUI && session.ExecutionSource == EEventExecutionSource.StandardTickClient) {
            // With clip 30 and 12 loaded this shows (12, 30). With MaxAmmo 0 the first value is at
            // most 1 and the second is the stored count: 5 stored gives (1, 5) and none gives (0,
            // 0). With MaxAmmo 1 the second value is the stored count.
            Singleton<AmmoUIPanel>.Instance.SetAmmoCount(this.MaxAmmo != 0 ? session.StateMachine.localBlackboard.GetVariable<int>("WeaponAmmoCount").value : Mathf.Min(1,session.ServerOwnedState.StorageAmmoCount), this.MaxAmmo > 1 ? this.MaxAmmo : session.ServerOwnedState.StorageAmmoCount);
        }
    }

    void StorageOnInvalidated(Inventory sender) {
        // The inventory's transform leads to its owner's reference cache, whose equip session is
        // recounted; inventories without a cache are ignored.
        var refCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(sender.transform);
        if (refCache == null) {
            return;
        }
        this.UpdateStoredAmmoCount(refCache.EquipHandlerSim.EquipSession);
    }

    void UpdateStoredAmmoCount(EquipSession session) {
        if (session == null) {
            Debug.Log("Session null");
            return;
        }
        // Failures during the recount are logged and swallowed, so the event handler does not
        // throw.
        try {
            int storageCount = session.Handler.RefCache.Storage.CountItem(this.AmmoConfig.AmmoType);
            session.ServerOwnedState.StorageAmmoCount = storageCount;
            session.StorageAmmoCountVariable.SetValue(session.ServerOwnedState.StorageAmmoCount);
        } catch (System.Exception ex) {
            Debug.Log("still got exception " + ex.Message + " " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Moves the loaded rounds into the item's container as a stack of the config's AmmoType; does
    /// nothing when the weapon is empty.
    /// </summary>
    public void UnloadAmmo(ItemObject parent) {
        if (this.CurrentAmmo <= 0) {
            return;
        }
        // The item is unequipped before its ammo is moved.
        parent.ForceUnEquip();

        var container = parent.GetContainer();
        Singleton<GlobalItemManager>.Instance.GiveItem(this.AmmoConfig.AmmoType, this.CurrentAmmo, container);

        this.CurrentAmmo = 0;
        this.Invalidate(parent, true);
        parent.InvalidateStorage();
    }

    /// <summary>
    /// Unload is offered only while rounds are loaded, runs on the server and is not allowed on
    /// read-only items; an empty weapon returns null, not an empty list.
    /// </summary>
    public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent) {
        if (this.CurrentAmmo > 0) {
            var items = new List<ContextMenuData>();
            items.Add(new ContextMenuData() {
                Action = UnloadAmmo,
                AllowOnReadonly = false,
                ExecuteOnServer = true,
                Text = "UI/Context/Unload Ammo"
            });
            return items;
        } else {
            return null;
        }
    }

    public override EToolTipPanel? GetTooltipPanel() {
        return EToolTipPanel.Ammunition;
    }
}
