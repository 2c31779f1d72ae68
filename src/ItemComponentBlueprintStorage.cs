/*
 * Carries a blueprint's rolled research and craft ingredients and builds blueprint items.
 * GenerateBlueprintForItem creates a blueprint item, stores the concrete item inside it, and rolls
 * that item's blueprint generation loot trees into the two ingredient lists. It seeds the random
 * generator from the item's generation history when there is one. The lists travel in the frequent
 * stream as compact id and stack pairs, and every blueprint shows the blueprint sprite over its
 * icon.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Name("Internal/ItemComponentBlueprintStorage")]
public class ItemComponentBlueprintStorage : ItemComponentBase, IItemIconOverlay {

    /// <summary>
    /// Each ingredient pairs an item generator id with a stack size, both sent as 16-bit values.
    /// </summary>
    [SFreq]
    public List<BlueprintIngredient> ResearchCost = new List<BlueprintIngredient>();
    [SFreq]
    public List<BlueprintIngredient> CraftCost = new List<BlueprintIngredient>();

    /// <summary>
    /// Ingredients are copied element by element into the copy's own lists.
    /// </summary>
    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentBlueprintStorage();
        newComp.ResearchCost.Clear();
        for (int i = 0; i < ResearchCost.Count; i++) {
            newComp.ResearchCost.Add(ResearchCost[i]);
        } 
        newComp.CraftCost.Clear();
        for (int i = 0; i < CraftCost.Count; i++) {
            newComp.CraftCost.Add(CraftCost[i]);
        } 
        return newComp;
    }

    public void CopyTo(ItemComponentBlueprintStorage target) {
        var casted = target as ItemComponentBlueprintStorage;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentBlueprintStorage");
            return;
        }
        casted.ResearchCost.Clear();
        for (int i = 0; i < ResearchCost.Count; i++) {
            casted.ResearchCost.Add(ResearchCost[i]);
        } 
        casted.CraftCost.Clear();
        for (int i = 0; i < CraftCost.Count; i++) {
            casted.CraftCost.Add(CraftCost[i]);
        } 
    }

    public override void Reset() {
        if (ResearchCost != null) {
            ResearchCost.Clear();
        }
        if (CraftCost != null) {
            CraftCost.Clear();
        }
    }

    /// <summary>
    /// Layout: a count byte followed by GeneratorId and StackSize as UInt16 each, first for
    /// research and then for craft. Because the count is a single byte, each list must stay at or
    /// under 255 entries for the reader to stay in step.
    /// </summary>
    public override void WriteFrequent(BitStream stream) {
        stream.WriteByte((byte) this.ResearchCost.Count);
        for (int i = 0; i < ResearchCost.Count; i++) {
            stream.WriteUInt16(ResearchCost[i].GeneratorId);
            stream.WriteUInt16(ResearchCost[i].StackSize);
        }
        stream.WriteByte((byte) this.CraftCost.Count);
        for (int i = 0; i < CraftCost.Count; i++) {
            stream.WriteUInt16(CraftCost[i].GeneratorId);
            stream.WriteUInt16(CraftCost[i].StackSize);
        }
    }

    /// <summary>
    /// Rebuilds both lists from scratch, in the same order WriteFrequent wrote them.
    /// </summary>
    public override void ReadFrequent(BitStream stream) {
        byte researchCount = stream.ReadByte();
        this.ResearchCost.Clear();
        for (int i = 0; i < researchCount; i++) {
            this.ResearchCost.Add(new BlueprintIngredient() {
                GeneratorId = stream.ReadUInt16(),
                StackSize = stream.ReadUInt16()
            });
        }
        byte craftCount = stream.ReadByte();
        this.CraftCost.Clear();
        for (int i = 0; i < craftCount; i++) {
            this.CraftCost.Add(new BlueprintIngredient() {
                GeneratorId = stream.ReadUInt16(),
                StackSize = stream.ReadUInt16()
            });
        }
    }

    public override void WriteFull(BitStream stream) {
        
    }

    public override void ReadFull(BitStream stream) {
        
    }

    /// <summary>
    /// Every blueprint item shows the overlay.
    /// </summary>
    public bool IconOverlayIsEnabled(ItemObject parent) {
        return true;
    }
    public Sprite GetIconOverlayImage() {
        return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.BlueprintSprite;
    }

    /// <summary>
    /// Scratch list reused by every call; it is cleared before each loot roll, so one roll's
    /// results never reach the other list.
    /// </summary>
    static List<LootConfigSimple> _recipeCache = new List<LootConfigSimple>(); 

    public static ItemObject GenerateBlueprintForItem(
        ItemObject concreteItem,
        SpawnEventSourceData? sourceData = null,
        HurtRandom random = null
    ) {
        var bpConfig = concreteItem.GetComponent<ItemComponentBlueprintGenerationData>(false);
        var history = concreteItem.HasGenerationHistory() ? 
            concreteItem.GenerationHistory.GenerationConfigurationBlock as ItemGeneratorConfigurationBlockSpawnSource : null;
        // Seeding from the history's Seed makes the same item roll the same costs again; without
        // history, a HurtRandom built without a seed is used.
        if (random == null) {
            random = history == null ? new HurtRandom() : new HurtRandom((int) history.Seed);
        }
        // Without caller data or history, default source data is used, so sourceData.Value below
        // always has a value.
        if (sourceData == null) {
            sourceData = (history != null ? history.SourceData : default(SpawnEventSourceData));
        }
        var bpItem = Singleton<GlobalItemManager>.Instance.CreateItem(Singleton<RuntimeAssetManager>.Instance.RefList.BlueprintGenerator,1);
        var generationStorage = bpItem.GetComponent<ItemComponentItemStorage>(true);
        // The concrete item is placed inside the blueprint's item storage.
        generationStorage.GiveItem(concreteItem, bpItem, true);
        var bpStorage = bpItem.GetComponent<ItemComponentBlueprintStorage>(true);

        _recipeCache.Clear();
        // Research is rolled before craft from the same generator, so reordering the two rolls
        // changes both results; a missing config or tree leaves that list empty.
        if (bpConfig != null && bpConfig.ResearchCost != null)
            bpConfig.ResearchCost.ExecuteLootRoll(random, _recipeCache, sourceData.Value);
        for (var i = 0; i < _recipeCache.Count; i++) {
            var recipe = _recipeCache[i];
            if (recipe == null) {
                Debug.LogError("Null LootConfigSimple when building blueprint!");
                continue;
            }
            // The generator id and count are narrowed to ushort to fit the 16-bit network fields.
            bpStorage.ResearchCost.Add(new BlueprintIngredient() {
                GeneratorId = (ushort) recipe.Item.GeneratorId,
                StackSize = (ushort) recipe.Count,
            });
        }

        _recipeCache.Clear();
        if (bpConfig != null && bpConfig.CraftCost != null)
            bpConfig.CraftCost.ExecuteLootRoll(random, _recipeCache, sourceData.Value);
        for (var i = 0; i < _recipeCache.Count; i++) {
            var recipe = _recipeCache[i];
            if (recipe == null) {
                Debug.LogError("Null LootConfigSimple when building blueprint!");
                continue;
            }
            bpStorage.CraftCost.Add(new BlueprintIngredient() {
                GeneratorId = (ushort) recipe.Item.GeneratorId,
                StackSize = (ushort) recipe.Count
            });
        }
        return bpItem;
    }
}
