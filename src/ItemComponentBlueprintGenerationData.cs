/*
 * Configures how a blueprint is generated for an item: two loot trees that
 * ItemComponentBlueprintStorage.GenerateBlueprintForItem rolls into research and craft ingredient
 * lists, plus a research time. None of this data is networked.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Properties/Blueprint Generation Data")]
public class ItemComponentBlueprintGenerationData : ItemComponentBase {

    public LootTree ResearchCost;
    public LootTree CraftCost;
    /// <summary>
    /// Defaults to 120, while Reset sets it to 0.
    /// </summary>
    public float ResearchTime = 120f;

    /// <summary>
    /// Clone shares the loot trees, while CopyTo passes them through TryClone.
    /// </summary>
    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentBlueprintGenerationData();
        newComp.ResearchTime = this.ResearchTime;
        newComp.ResearchCost = this.ResearchCost;
        newComp.CraftCost = this.CraftCost;
        return newComp;
    }

    public void CopyTo(ItemComponentBlueprintGenerationData target) {
        var casted = target as ItemComponentBlueprintGenerationData;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentBlueprintGenerationData");
            return;
        }
        casted.ResearchTime = this.ResearchTime;
        casted.ResearchCost = this.ResearchCost.TryClone();
        casted.CraftCost = this.CraftCost.TryClone();
    }

    public override void Reset() {
        this.ResearchTime = 0;
        this.ResearchCost = null;
        this.CraftCost = null;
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
    /// True only when both cost trees are set.
    /// </summary>
    public bool IsFilled() {
        return this.ResearchCost != null && this.CraftCost != null;
    }

}
