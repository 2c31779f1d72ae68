/*
 * Chooses a relationship type for a newly tracked object, or returns null when none applies.
 */
using UnityEngine;

public class GenericRelationshipBuilder : RelationshipBuilderBase
{
    public override AIIRelationship GenerateRelationship(ITrackedObject trackedObject)
    {
        var trackedGameObject = trackedObject.GetGameObject();
        if (!trackedGameObject)
        {
            Debug.LogError(string.Format("Tracked Object {0}: GameObject was null.", trackedObject));
            return null;
        }

        var uid = trackedObject.GetUID();

        // Names containing "PlayerServer" get an Enemy creature relationship at float.MinValue.
        // That value stays far below -100 until HearAbout, or a perceived Tick that finds the
        // object, clamps it.
        if (trackedGameObject.name.Contains("PlayerServer"))
        {
            return new AIRelationshipSingularCreature(uid, ERelationshipTag.Enemy, float.MinValue);
        }

        // Other objects qualify only with an IPerceivableObject component, and they start
        // Uncategorised at 0.
        var perceivableObject = trackedGameObject.GetComponentByInterface<IPerceivableObject>();
        if (perceivableObject == null)
        {
            return null;
        }

        return new AiRelationshipSingularObject(uid, ERelationshipTag.Uncategorised, 0f);
    }
}
