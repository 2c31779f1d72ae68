using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Adds a continuous fluid effect to the item's gear provider component, with the amount taken from
/// the generator. An effect with the same key is increased in place rather than duplicated, so
/// applying the mutator again accumulates on one entry. Amounts approximately equal to zero return
/// early, before the component is fetched or added.
/// </summary>
public class ItemMutatorAddPassiveGearEffect : ItemMutatorBase
{
  public EntityFluidEffectKey Effect;
  public IMutatorGenerator<float> Generator;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var amount = Generator.GenerateValue(sourceData, random);
    if (Mathfx.Approx(amount, 0f))
      return;

    var passives = item.GetOrAddUniqueComponent<ItemComponentGearProvider>();

    // Search for matching effect
    EntityEffectFluidAddContinuous result = null;
    // Without a break, every entry with a matching key receives the amount, not just the first.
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
    // If the generator can't describe itself, one value is generated with default data and the
    // global random. The format forces a sign and at most two decimals, so 1.256 gives "+1.26" and
    // 0 gives "0".
    var amountString = canDescribe == null ? Generator.GenerateValue(SpawnEventSourceData.Default, HurtRandom.Global).ToString("+#.##;-#.##;0") : canDescribe.GetDescription();
    // An empty NameKey falls back to the key asset's own name before translation.
    var nameKey = !string.IsNullOrEmpty(Effect.NameKey) ? Effect.NameKey : Effect.name;
    if (Effect.ShowAsPercentage)
      return $"{amountString}% {nameKey.TryTranslation()}";

    return $"{amountString} {nameKey.TryTranslation()}";
  }

  public override string ToString()
  {
    return $"Gear Equip: {(Effect != null ? Effect.name : "No Key")}";
  }
}
