/*
 * An eat intention whose SetData ignores its food item. Each Think only logs an error and returns
 * Fast, and it never changes the status.
 */
using UnityEngine;

public class AIActionCarnivoreEatAerial : AIBaseAction, IIntentionEat
{
    public override EThinkSpeed Think(float deltaTime)
    {
        Debug.LogError("This action has not been implemented!");
        return EThinkSpeed.Fast;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }

    public void SetData(IPerceivableObject foodItemToEat)
    {
    }
}
