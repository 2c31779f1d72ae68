/*
 * Adds and removes the configured mesh attachment groups for an item. It picks a player render
 * path or a vehicle attachment path depending on which managers the session handler's reference
 * cache holds. Init routes to player or vehicle setup, and Teardown removes each group and
 * unsubscribes the effective item from color updates. Every path resolves a bone index from the
 * gear session's slot configuration, falling back to -1. On server standard ticks the player path
 * does nothing, while the vehicle path only copies the chassis slot's mask and subscribes to color
 * updates.
 */
using System.Collections.Generic;

public abstract class ItemComponentMeshAttachmentsBase : ItemComponentBase
{
    /// <summary>
    /// When true, the vehicle client path equips through the as-default call with DefaultType and
    /// the item id, and Teardown removes through the matching as-default call.
    /// </summary>
    public bool AddAsDefault;

    [ParadoxNotion.Design.ShowIf("AddAsDefault", true)]
    public EDefaultMeshTypes DefaultType;
 
    public List<MeshAttachmentConfigGroup> MeshAttachmentGroups = new List<MeshAttachmentConfigGroup>();

    public void Init(SessionBase session)
    {
        // A non-null player vehicle manager marks the session as player-side, and the vehicle
        // attachment manager is only consulted otherwise, so a handler with both takes the player
        // path.
        bool isPlayer = session.Handler.RefCache.PlayerVehicleManager != null;

        if (isPlayer)
        {
            // Server standard ticks skip player meshes entirely, whereas the vehicle branch
            // handles them inside InitVehicle.
            if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
            {
                return;
            }

            InitPlayer(session);
        }
        else
        {
            if (session.Handler.RefCache.VehicleAttachmentManager != null)
            {
                InitVehicle(session);
            }
        }
    }

    public void Teardown(SessionBase session)
    {
        // Teardown does nothing on server standard ticks, for both player and vehicle handlers.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
        {
            return;
        }
        
        var gearSession = session as GearSession;

        // -1 is kept when there is no gear session, storage or slot config. The init paths run the
        // same lookup, so removal targets the bone used when the groups were equipped.
        int boneIndex = -1;
        if (gearSession != null && session.Handler.RefCache.Storage != null)
        {
            var slotConfig = session.Handler.RefCache.Storage.GetSlotConf(gearSession.SlotNumber);

            if (slotConfig != null)
            {
                boneIndex = slotConfig.BoneIndexOverride;
            }
        }

        // The managers are tested through Unity's implicit bool conversion, so a destroyed
        // component counts as absent. Player removal takes precedence over vehicle removal.
        if (session.Handler.RefCache.RenderManager)
        {
            for (int i = 0; i < MeshAttachmentGroups.Count; i++)
            {
                session.Handler.RefCache.RenderManager.RemoveMeshAttachmentGroup(MeshAttachmentGroups[i], boneIndex);
            }

            session.Handler.RefCache.RenderManager.UnsubscribeFromColorUpdates(session.EffectiveItem);
        }
        else if (session.Handler.RefCache.VehicleAttachmentManager)
        {
            for (int i = 0; i < MeshAttachmentGroups.Count; i++)
            {               
                // Removal uses the as-default variant exactly when InitVehicleClient equipped with
                // it.
                if (AddAsDefault)
                {
                    session.Handler.RefCache.VehicleAttachmentManager.RemoveMeshAttachmentGroupAsDefault(MeshAttachmentGroups[i], DefaultType, boneIndex);
                }
                else
                {
                    session.Handler.RefCache.VehicleAttachmentManager.RemoveMeshAttachmentGroup(MeshAttachmentGroups[i], boneIndex);
                }
            }

            session.Handler.RefCache.VehicleAttachmentManager.UnsubscribeFromColorUpdates(session.EffectiveItem);
        }
    }

    void InitPlayer(SessionBase session)
    {
        var renderManager = session.Handler.RefCache.RenderManager;
        var gearSession = session as GearSession;

        int boneIndex = -1;
        if (gearSession != null && session.Handler.RefCache.Storage != null)
        {
            var slotConfig = session.Handler.RefCache.Storage.GetSlotConf(gearSession.SlotNumber);

            if (slotConfig != null)
            {
                boneIndex = slotConfig.BoneIndexOverride;
            }
        }

        // The mask and colors are read from the root item here, whereas the vehicle client path
        // reads them from the effective item.
        MeshAttachmentMask mask = null;
        var maskItemComponent = session.RootItem.GetComponent<ItemComponentMaskStorage>();
        if (maskItemComponent != null)
        {
            mask = maskItemComponent.Mask;
        }

        var customColors = session.RootItem.GetComponent<ItemComponentCustomColors>();

        for (int i = 0; i < MeshAttachmentGroups.Count; i++)
        {
            // Each group gets its color and mask applied right after it is equipped, using the
            // same bone index.
            renderManager.EquipMeshAttachmentGroup(MeshAttachmentGroups[i], mask, boneIndex);

            if (customColors != null)
            {
                renderManager.SetMeshAttachmentConfigGroupColor(MeshAttachmentGroups[i], customColors.Color1, customColors.Color2, customColors.Color3, boneIndex);
            }

            if (maskItemComponent != null)
            {
                renderManager.SetMeshAttachmentConfigGroupMask(MeshAttachmentGroups[i], mask, boneIndex);
            }
        }

        // Color updates are subscribed only when there is a color or mask component, although
        // Teardown unsubscribes unconditionally.
        if (customColors != null || maskItemComponent != null)
        {
            renderManager.SubscribeToColorUpdates(session.EffectiveItem, boneIndex);
        }
    }

    void InitVehicle(SessionBase session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
        {
            InitVehicleServer(session);
        }
        else
        {
            InitVehicleClient(session);
        }
    }

    void InitVehicleServer(SessionBase session)
    {
        {
            // When both the chassis slot item and the effective item carry mask storage, the
            // slot's mask is copied onto the item and Invalidate is called on it.
            ItemObject slot = session.Handler.RefCache.Storage.GetSlot(
                Singleton<RuntimeAssetManager>.Instance.RefList.VehicleChassisSlotKey);

            bool hasParent = slot != null;
            
            ItemComponentMaskStorage slotMaskComponent = null;

            if (hasParent)
            {
                slotMaskComponent = slot.GetComponent<ItemComponentMaskStorage>();
            }

            ItemObject item = session.EffectiveItem;
            var itemMaskComponent = item.GetComponent<ItemComponentMaskStorage>();

            if (itemMaskComponent != null && slotMaskComponent != null)
            {
                itemMaskComponent.Mask = slotMaskComponent.Mask;
                itemMaskComponent.Invalidate(item);
            }
        }

        var gearSession = session as GearSession;

        int boneIndex = -1;
        if (gearSession != null && session.Handler.RefCache.Storage != null)
        {
            var slotConfig = session.Handler.RefCache.Storage.GetSlotConf(gearSession.SlotNumber);

            if (slotConfig != null)
            {
                boneIndex = slotConfig.BoneIndexOverride;
            }
        }

        // The server path equips no meshes. It only subscribes the item to color updates.
        session.Handler.RefCache.VehicleAttachmentManager.SubscribeToColorUpdates(session.EffectiveItem, boneIndex);
    }

    void InitVehicleClient(SessionBase session)
    {
        var vehicleAttachmentMgr = session.Handler.RefCache.VehicleAttachmentManager;
        var gearSession = session as GearSession;

        int boneIndex = -1;
        if (gearSession != null && session.Handler.RefCache.Storage != null)
        {
            var slotConfig = session.Handler.RefCache.Storage.GetSlotConf(gearSession.SlotNumber);

            if (slotConfig != null)
            {
                boneIndex = slotConfig.BoneIndexOverride;
            }
        }

        MeshAttachmentMask mask = null;
        var maskItemComponent = session.EffectiveItem.GetComponent<ItemComponentMaskStorage>();
        if (maskItemComponent != null)
        {
            mask = maskItemComponent.Mask;
        }

        var customColors = session.EffectiveItem.GetComponent<ItemComponentCustomColors>();

        for (int i = 0; i < MeshAttachmentGroups.Count; i++)
        {
            // As-default equips pass DefaultType and the item id instead of the bone index, though
            // the color call below still uses the bone index.
            if (AddAsDefault)
            {
                vehicleAttachmentMgr.EquipMeshAttachmentGroupAsDefault(MeshAttachmentGroups[i], mask, DefaultType, session.EffectiveItem.ItemId);
            }
            else
            {
                vehicleAttachmentMgr.EquipMeshAttachmentGroup(MeshAttachmentGroups[i], mask, boneIndex);                
            }

            if (customColors != null)
            {
                vehicleAttachmentMgr.SetMeshAttachmentConfigGroupColor(MeshAttachmentGroups[i], customColors.Color1, customColors.Color2, customColors.Color3, boneIndex);
            }
        }
        
        // Unlike the player path, this subscribes even when the item has no colors or mask.
        session.Handler.RefCache.VehicleAttachmentManager.SubscribeToColorUpdates(session.EffectiveItem, boneIndex);
    }
}
