/*
 * Adds a "Create Clan" context menu entry that runs on the local client. The entry opens the clan
 * registration window for the focused player and passes this item's id as the consumable. The
 * component holds no data.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemComponentClanCreator : ItemComponentBase {

    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentClanCreator();
        return newComp;
    }

    public void CopyTo(ItemComponentClanCreator target) {
        var casted = target as ItemComponentClanCreator;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentClanCreator");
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
    /// If the window cannot be found, an error is logged and nothing opens. Otherwise the player's
    /// HUD windows are closed first, then the window gets its player and item id before Open.
    /// </summary>
    public void StartRegistration(ItemObject parent) {
        var window = WindowManager.GetWindow<ClanRegistrationWindow>(false);
        if (window == null) {
            Debug.LogError("Could not find clan registration window!");
            return;
        }
        var playerHud = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();
        playerHud.CloseAll(true);
        window.SetContext(Singleton<GameManager>.Instance.FocusedPlayer);
        window.SetConsumableId(parent.ItemId);
        window.Open();
    }

    /// <summary>
    /// Offered on every item with this component, though not on read-only ones; the label is
    /// translated when the list is built.
    /// </summary>
    public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent) {
        var items = new List<ContextMenuData>();
        items.Add(new ContextMenuData() {
            Action = StartRegistration,
            AllowOnReadonly = false,
            ExecuteOnServer = false,
            Text = "UI/Clans/Create Clan".TryTranslation(),
        });
        return items;
    }
}
