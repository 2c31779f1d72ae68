/*
 * Adds a continuous fluid effect to the item's passive equip effects, with the amount drawn from
 * the generator. If an entry with the same key already exists, its amount is raised instead of a
 * second entry being added, so repeated runs stack into one entry. An amount close to zero leaves
 * the item untouched, and the component is not even created. The description either asks the
 * generator for its own text or samples one value.
 */
using ParadoxNotion.Design;
using UnityEngine;

public class ItemMutatorAddPassiveEquipEffect : ItemMutatorBase
{
  public EntityFluidEffectKey Effect;
  public IMutatorGenerator<float> Generator;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var amount = Generator.GenerateValue(sourceData, random);
    if (Mathfx.Approx(amount, 0f))
      return;

    var passives = item.GetOrAddUniqueComponent<ItemComponentEquipPassiveEffects>();

    // Search for matching effect
    EntityEffectFluidAddContinuous result = null;
    // The loop has no break, so every matching entry gets the full amount. For example, an
    // existing +5 plus a new 3 becomes 8.
    foreach (var effect in passives.Effects)
    {
      if (effect is EntityEffectFluidAddContinuous asAdd && Effect == effect.GetEffectKey())
      {
        asAdd.Amount += amount;
        result = asAdd;
      }
    }

    if (result == null)
    {
      var effect = new EntityEffectFluidAddContinuous
      {
        Amount = amount,
        Effect = Effect,
      };

      passives.Effects.Add(effect);
    }

    passives.Invalidate(item, true);
  }

  public override string GetDescriptionText()
  {
    var canDescribe = (Generator as ICanDescribe);
    // A generator that can describe itself supplies its own text. Otherwise, one value is sampled
    // with default source data and the global random, then formatted with a sign and up to two
    // decimals: 2.5 gives "+2.5", -0.333 gives "-0.33", and 0 gives "0".
    var amountString = canDescribe == null ? Generator.GenerateValue(SpawnEventSourceData.Default, HurtRandom.Global).ToString("+#.##;-#.##;0") : canDescribe.GetDescription();
    // The effect's NameKey is used if it is set; otherwise, the asset name is the fallback for
    // translation.
    var nameKey = !string.IsNullOrEmpty(Effect.NameKey) ? Effect.NameKey : Effect.name;
    if (Effect.ShowAsPercentage)
      return $"{amountString}% {nameKey.TryTranslation()}";

    return $"{amountString} {nameKey.TryTranslation()}";
  }

  public override string ToString()
  {
    return base.ToString() + " " + (Effect != null ? Effect.name : "No Key");
  }
}
