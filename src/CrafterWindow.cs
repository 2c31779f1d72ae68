/*
 * A UI window bound to a Crafter. It parses the typed craft count, starts a craft of the selected
 * recipe, plays a sound, and ends the player's interaction with the machine when the window
 * closes.
 */
using System;
using UnityEngine;

[AddComponentMenu("Hurtworld UI/Crafter/Crafter Window")]
public class CrafterWindow : MachineWindow<Crafter>
{
    public Action OnCraftFailed;

    public CrafterWindowBlueprintDeletionPrompt DeletionPrompt;

    public void SetCraftCount(string count)
    {
        int craftCount = 0;
        // Text that cannot be parsed falls back to 1. Parsed values still pass through Crafter's
        // clamp, so 0 or negative numbers also become 1.
        if (int.TryParse(count, out craftCount))
        {
            base.Target.SetCraftCount(craftCount);
        }
        else
        {
            base.Target.SetCraftCount(1);
        }
        base.Refresh();
    }

    public void CraftButtonPressed()
    {
        base.Target.BeginCraftingClient(base.Target.GetCurrentSelectedRecipe());
        base.Refresh();
        Singleton<AudioClipManager>.Instance.PlayClipFromPool(ESoundGroupType.Repair, base.Target.transform.position, 1f, null);
    }

    protected override void OnClose()
    {
        Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient.BreakTouch(base.Target.UsableClient);
    }
}
