using ParadoxNotion.Design;
using UnityEngine;

[Name("Color/Color By Level")]
[SDKScript]
public class MutatorGeneratorColorByLevel : IMutatorGenerator<Color>
{
  public Gradient LevelGradient;

  public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
  {
    // A Unity gradient clamps times outside 0 to 1, so every level from 1 up gets the last color.
    return LevelGradient.Evaluate(source.Level);
  }
}
