/*
 * Samples the gradient at a position made by passing a random float through a shaping curve. With
 * the default linear curve, the random value is used as it is. The weight argument is not used.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Color/Color By Random")]
public class MutatorGeneratorColorByRandom : IMutatorGenerator<Color>
{
  public Gradient Gradient;
  public AnimationCurve RandomCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

  public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
  {
    var rv = RandomCurve.Evaluate(random.Float());
    return Gradient.Evaluate(rv);
  }
}
