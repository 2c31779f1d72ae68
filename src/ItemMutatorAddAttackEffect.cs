/*
 * Appends one new fluid-add attack effect to the item's attack effects component, creating the
 * component if needed. The effect's amount comes from the generator. Each run adds another entry,
 * even if the same key is already present. A missing generator logs an error and leaves the item
 * unchanged.
 */
using ParadoxNotion.Design;
using UnityEngine;

public class ItemMutatorAddAttackEffect : ItemMutatorBase
{
  public EntityFluidEffectKey Effect;
  public IMutatorGenerator<float> Generator;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    if (Generator == null)
    {
      Debug.LogError("ItemMutatorAddAttackEffect.Generator was null!");
      return;
    }

    var attack = item.GetOrAddUniqueComponent<ItemComponentAttackEffects>();
    var effect = new EntityEffectFluidAddValue
    {
      Amount = Generator.GenerateValue(sourceData, random),
      Effect = Effect,
    };
    attack.Effects.Add(effect);
    attack.Invalidate(item, false);
  }

  public override string ToString()
  {
    return $"Attack Equip: {(Effect != null ? Effect.name : "No Key")}";
  }
}
