/*
 * Keeps the agent fed by running a find-food child intention while the action is Running, and
 * replacing it whenever it completes or fails. Food events from perception raise an additive
 * value, and each Think decays that value toward zero. GetPriority is a constant 1.
 */
using UnityEngine;

public class AIActionMaintainNutrition : AIBaseAction, IIntentionMaintainNutrition
{
    private float _additive = 0f;

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
 
        // These subscriptions are made once, in Initialize, and are what feed _additive.
        _perception.OnFoodPerceivedFirstTime += OnFoodPerceivedFirstTime;
        _perception.OnFoodPerceived += OnFoodPerceived;
    }

    private void OnFoodPerceived(ITrackedObject trackedObject)
    {
        _additive += 0.01f;
    }


    private void OnFoodPerceivedFirstTime(ITrackedObject trackedObject)
    {
        // A first sighting adds 0.1; the OnFoodPerceived handler adds only 0.01 per sighting.
        _additive += 0.1f;
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        // Lerp with t = 0.1 keeps 90% each Think, so 0.1 becomes 0.09 and then 0.081.
        _additive = Mathf.Lerp(_additive, 0, 0.1f);

        if (_status == EAIActionStatus.Running)
        {
            if (_childAction == null)
            {
                _childAction = FindFood();
            }

            // CreateAction can return null. Fast asks for another attempt soon.
            if (_childAction == null)
            {
                return EThinkSpeed.Fast;
            }

            EThinkSpeed childSpeed = _childAction.Think(deltaTime);
            EAIActionStatus childStatus = _childAction.GetStatus();

            switch (childStatus)
            {
                // Impossible returns Normal, so the retry waits a little. Completed returns Frame,
                // so the search for the next food starts at once.
                case EAIActionStatus.Impossible:
                    DestroyAction(_childAction);
                    _childAction = null;
                    return EThinkSpeed.Normal;
                case EAIActionStatus.Completed:
                    DestroyAction(_childAction);
                    _childAction = null;
                    return EThinkSpeed.Frame;
                case EAIActionStatus.Running:
                    return childSpeed;
                default:
                    return EThinkSpeed.Frame;
            }
        }

        return EThinkSpeed.Normal;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }

    private IAIIntention FindFood()
    {
        var action = CreateAction<IIntentionFindFood>();
        return action;
    }

    public void LoseFocus()
    {
        // Dropping the child on focus loss means a fresh search starts once the action runs again.
        if (_childAction != null)
        {
            DestroyAction(_childAction);
            _childAction = null;
        }
    }

    public void GainFocus()
    {

    }


    public float GetPriority()
    {
        return 1f;
    }
}
