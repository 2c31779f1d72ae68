/*
 * Lets this item be dragged onto another item to customise its colours, with the drop handled on
 * the client. CanApplyToItem accepts only targets that have a generator and an
 * ItemComponentCustomisable, and it supplies the drag icon. ApplyToItem opens the item
 * customisation window for the target, with this item as the consumable. No data is stored or
 * networked.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("ItemModifiers/Apply custom colors")]
public class ItemComponentColorApplier : ItemComponentBase, IItemDragActionableSource, IItemDragActionable {

    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentColorApplier();
        return newComp;
    }

    public void CopyTo(ItemComponentColorApplier target) {
        var casted = target as ItemComponentColorApplier;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentColorApplier");
            return;
        }
    }

    public override void Reset() {

    }

    public override void WriteFrequent(uLink.BitStream stream) {

    }

    public override void ReadFrequent(uLink.BitStream stream) {

    }

    public override void WriteFull(uLink.BitStream stream) {

    }

    public override void ReadFull(uLink.BitStream stream) {

    }
    /// <summary>
    /// Drag actions for this item are never sent to the server.
    /// </summary>
    public bool ShouldExecuteOnServer() {
        return false;
    }

    /// <summary>
    /// A null target, a target without a generator, or one lacking ItemComponentCustomisable is
    /// refused with a null icon.
    /// </summary>
    public bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon) {
        if (target == null || target.Generator == null) {
            icon = null;
            return false;
        }
        var customisable = target.GetComponent<ItemComponentCustomisable>(false);
        if (customisable == null) {
            icon = null;
            return false;
        }
        icon = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.ItemModifierDragSprite;
        return true;
    }

    /// <summary>
    /// Closes the player's HUD windows if there is a HUD, then opens the customisation window for
    /// the focused player and hands it the target and the consumed item.
    /// </summary>
    public void ApplyToItem(ItemObject target, ItemObject parent) {
        var playerHud = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();
        if (playerHud != null) {
            playerHud.CloseAll(true);
        }
        var window = WindowManager.GetWindow<ItemCustomisationWindow>(false);
        window.SetContext(Singleton<GameManager>.Instance.FocusedPlayer);
        window.Open();
        window.SetTarget(target);
        window.SetConsumable(parent);
    }
}
