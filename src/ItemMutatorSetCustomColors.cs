/*
 * Fills the item's three custom colors from generators and then invalidates the color component.
 */
using UnityEngine;

public class ItemMutatorSetCustomColors : ItemMutatorBase
{
  public IMutatorGenerator<Color> Color1Generator;
  public IMutatorGenerator<Color> Color2Generator;
  public IMutatorGenerator<Color> Color3Generator;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var colors = item.GetOrAddUniqueComponent<ItemComponentCustomColors>();

    if (Color1Generator != null)
      colors.Color1 = Color1Generator.GenerateValue(sourceData, random);

    // A missing second generator falls back to the first, and a missing third falls back to the
    // resulting second. So with only Color1Generator set, all three colors come from it, through
    // three separate GenerateValue calls. The fallback is written back to the fields, so they stay
    // filled on later runs.
    Color2Generator = Color2Generator ?? Color1Generator;
    if (Color2Generator != null)
      colors.Color2 = Color2Generator.GenerateValue(sourceData, random);

    Color3Generator = Color3Generator ?? Color2Generator;
    if (Color3Generator != null)
      colors.Color3 = Color3Generator.GenerateValue(sourceData, random);

    colors.Invalidate(item, false);
  }
}
