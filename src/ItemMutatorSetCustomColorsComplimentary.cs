/*
 * Sets color 1 from the primary generator. Colors 2 and 3 get the same color with its hue turned
 * by plus and minus ColorWheelOffset degrees, keeping saturation, value and alpha. Without a
 * primary generator, nothing on the item changes.
 */
using UnityEngine;

public class ItemMutatorSetCustomColorsComplimentary : ItemMutatorBase
{
  public IMutatorGenerator<Color> PrimaryColorGenerator;
  public float ColorWheelOffset = 30f;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    if (PrimaryColorGenerator != null)
    {
      var colors = item.GetOrAddUniqueComponent<ItemComponentCustomColors>();

      var primaryColor = PrimaryColorGenerator.GenerateValue(sourceData, random);
      colors.Color1 = primaryColor;

      // Write secondary ones
      {
        float h, s, v;
        Color.RGBToHSV(primaryColor, out h, out s, out v);
        // Hue runs from 0 to 1, so the degrees are divided by 360 and Repeat wraps the result. For
        // example, h = 0.95 with 30 degrees gives 1.033, which wraps to 0.033, and the other side
        // gives 0.867.
        float hueA = Mathf.Repeat(h + ColorWheelOffset / 360f, 1f);
        float hueB = Mathf.Repeat(h - ColorWheelOffset / 360f, 1f);

        var altColor1 = Color.HSVToRGB(hueA, s, v);
        altColor1.a = primaryColor.a;
        var altColor2 = Color.HSVToRGB(hueB, s, v);
        altColor2.a = primaryColor.a;

        colors.Color2 = altColor1;
        colors.Color3 = altColor2;
      }

      colors.Invalidate(item, false);
    }
  }
}
