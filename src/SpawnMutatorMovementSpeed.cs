/*
 * Generates a speed and stores it as ConstantSpeed on the object's
 * NetMovementDeterministicWaypointCommon.
 */
using ParadoxNotion.Design;

using UnityEngine;

[Name("AI/Movement Speed")]

public class SpawnMutatorMovementSpeed : SpawnMutatorBase
{
    public IMutatorGenerator<float> Value;
    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Value == null)
            return;

        float speed = Value.GenerateValue(sourceData, random);

        var waypoint = go.GetComponent<NetMovementDeterministicWaypointCommon>();
        if(waypoint == null)
        {
            // A missing movement component logs an error naming the object, and the drawn speed is
            // dropped.
            Debug.LogError("No NetMovementDeterministicWaypointCommon found on object " + go.name, go);
            return;
        }

        waypoint.ConstantSpeed = speed;
    }
}
