using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the nearest perceived food and eats it through an eat child. With no food perceived the
/// search is impossible, and the nutrition intention tries again later.
/// </summary>
[Pool(10, false)]
public class AIActionFindFood : AIBaseAction, IIntentionFindFood
{
    public override EThinkSpeed Think(float deltaTime)
    {
        if (_status != EAIActionStatus.Running)
        {
            return EThinkSpeed.Normal;
        }

        if (_childAction == null)
        {
            IPerceivableObject food = GetNearestFood();
            IIntentionEat eatAction = food == null ? null : CreateAction<IIntentionEat>();
            if (eatAction == null)
            {
                _status = EAIActionStatus.Impossible;
                return EThinkSpeed.Normal;
            }

            eatAction.SetData(food);
            _childAction = eatAction;
        }

        EThinkSpeed childSpeed = _childAction.Think(deltaTime);
        EAIActionStatus childStatus = _childAction.GetStatus();

        // The search ends the way the eating ends.
        if (childStatus != EAIActionStatus.Running)
        {
            _status = childStatus;
            DestroyAction(_childAction);
            return EThinkSpeed.Frame;
        }

        return childSpeed;
    }

    /// <summary>
    /// Relationships come sorted by distance, so the first valid food is the nearest.
    /// </summary>
    private IPerceivableObject GetNearestFood()
    {
        SortedList<float, AIIRelationshipSingular> foods = _perception.GetNearestRelationships(ERelationshipTag.Food, float.MaxValue);
        for (int i = 0; i < foods.Count; i++)
        {
            AIIRelationshipSingular relationship = foods.Values[i];
            IPerceivableObject food = relationship.Source as IPerceivableObject;
            if (relationship.IsValid() && food != null)
            {
                return food;
            }
        }

        return null;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }
}
