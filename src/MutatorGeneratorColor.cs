/*
 * Returns the configured color multiplied by the weight. All four channels, alpha included, are
 * scaled, so a weight of 0.5 halves each one.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Literal/Color")]
[SDKScript]
public class MutatorGeneratorColor : IMutatorGenerator<Color>
{
  public Color Color;

  public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
  {
    return Color * weight;
  }
}
