/*
 * Draws a sensitivity from the generator and writes it to the hearing sensor of the target's
 * AIPerception. A missing generator, perception component or sensor makes the call do nothing.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("AI/Set Creature Hearing")]
public class SpawnMutatorCreatureHearing : SpawnMutatorBase
{
    public IMutatorGenerator<float> Sensitivity;

    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Sensitivity == null)
            return;

        // The value is drawn before the components are checked.
        float sensitivity = Sensitivity.GenerateValue(sourceData, random);
        AIPerception perception = target.GetComponent<AIPerception>();
        if (!perception)
            return;

        HearingSensor hearing = perception.GetHearingSensor();
        if (hearing)
        {
            hearing.Sensitivity = sensitivity;
        }
    }
}
