using ParadoxNotion.Design;
using UnityEngine;

[Name("Color/Color By Level")]
[SDKScript]
public class MutatorGeneratorColorByLevel : IMutatorGenerator<Color>
{
  public Gradient LevelGradient;

  public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
  {
    // A gradient runs from 0 to 1, so the level is taken as a share of the highest level.
    return LevelGradient.Evaluate(source.Level / SpawnDirector.MaxLevel);
  }
}
