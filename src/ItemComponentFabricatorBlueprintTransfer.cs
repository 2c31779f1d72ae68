/*
 * Moves a blueprint item from a fabricator deployment item into the fabricator it deploys, and
 * names the deployment item after that blueprint. Deployed takes the item in slot 0 of the root
 * item's ItemComponentItemStorage, places it in slot 0 of the new object's Inventory, then empties
 * the storage slot. GetNameKey reads the same slot to build the displayed name.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using uLink;

public class ItemComponentFabricatorBlueprintTransfer : ItemComponentBase, IConstructionDeployedCallback, IItemComponentNameProvider {
    /// <summary>
    /// The component has no fields, so Clone returns a fresh instance, and Reset and the stream
    /// methods have nothing to do.
    /// </summary>
    public override ItemComponentBase Clone() {
        return new ItemComponentFabricatorBlueprintTransfer();
    }
    
    public void CopyTo(ItemComponentFabricatorBlueprintTransfer target) {
        var tg = target as ItemComponentFabricatorBlueprintTransfer;
        if (tg == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentFabricatorBlueprintTransfer");
            return;
        }
    }
    
    public override void Reset() {
    }
    
    public override void WriteFrequent(BitStream stream) {
    }
    
    public override void ReadFrequent(BitStream stream) {
    }
    
    public override void WriteFull(BitStream stream) {
    }
    
    public override void ReadFull(BitStream stream) {
    }

    public void Deployed(GameObject newObject, EquipEventData eventData) {
        // Each missing piece logs a warning and returns before anything moves, so the blueprint
        // stays in the item's storage.
        var rootItem = eventData.Session.RootItem;
        var storage = rootItem.GetComponent<ItemComponentItemStorage>();
        if (storage == null) {
            Debug.LogWarning("No storage on fabricator deployment item for blueprint");
            return;
        }
        
        if (storage.NestedItems[0] == null) {
            Debug.LogWarning("No nesterd item in slot 0 on fabricator deployment item");
            return;
        }

        var inventory = newObject.GetComponent<Inventory>();
        if (inventory == null) {
            Debug.LogWarning("No storage on deployed fabricator");
            return;
        }
        
        // Indexing slot 0 assumes the storage has at least one slot.
        inventory.SetSlot(0, storage.NestedItems[0]);
        // Clearing the slot after SetSlot leaves the blueprint referenced only by the fabricator's
        // inventory, not by both.
        storage.NestedItems[0] = null;
    }

    public string GetNameKey(IItemComponentObject parent) {
        // Assumes the parent is componentized. An empty slot 0 gives the fallback name.
        var storage = ((IComponentizedObject<ItemComponentBase>)parent).GetComponent<ItemComponentItemStorage>();
        if (storage == null) {
            Debug.LogWarning("No storage on fabricator deployment item for blueprint");
            return "Unknown Item";
        }

        if (storage.NestedItems[0] == null) {
            return "Unknown Item";
        }

        // Returns already translated text rather than a key: the item's name, a space, then the
        // translated fabricator name.
        var itemName = LocalizationUtilities.TryTranslation(storage.NestedItems[0].GetNameKey());
        var fabName = LocalizationUtilities.TryTranslation("Machines/Fabricator");
        return $"{itemName} {fabName}";
    }
}
