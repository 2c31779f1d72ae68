/*
 * Craftable contract covering stack size, generator asset, item generation, upgrade source and
 * mutator, crafting materials, search matching, and BitStream reads and writes.
 */
using System.Collections.Generic;
using uLink;

[SDKScript]
public interface ICraftable
{
    int GetStackSize();
    ItemGeneratorAsset GetGeneratorAsset();
    ItemObject GenerateItem();

    ItemGeneratorDynamicAsset GetUpgradeSource();
    ItemObjectMutatorStack GetPostUpgradeMutator();

    List<LootConfigSimple> GetCraftingMaterials();
    bool SatisfiesSearch( string s );
    string GetItemNameKey();
    void ReadFromStream( BitStream stream );
    void WriteToStream( BitStream stream );
}
