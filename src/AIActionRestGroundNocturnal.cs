/*
 * Acts as a root rest intention whose Think only idles at Slow speed; its only logic is a priority
 * that changes with the time of day. The TimeManager singleton is fetched lazily, in GainFocus or
 * GetPriority, whichever runs first.
 */
using UnityEngine;

public class AIActionRestGroundNocturnal : AIBaseAction, IIntentionRest, IAIRootIntention, IAIPriorityCalculator
{
	private TimeManager _timeManager;

	public AIActionRestGroundNocturnal()
	{
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		return EThinkSpeed.Slow;
	}

	protected override string GetDebugMessage()
	{
		return string.Empty;
	}

	public void LoseFocus()
	{
		if (_childAction != null)
		{
			DestroyAction(_childAction);
			_childAction = null;
		}
	}

	public void GainFocus()
	{
		if (!_timeManager)
			_timeManager = Singleton<TimeManager>.Instance;
	}

	public float GetPriority()
	{
		if (!_timeManager)
			_timeManager = Singleton<TimeManager>.Instance;

		float dayTime = _timeManager.GetCurrentGameTime().DayPercentage;
		// With day fraction t, the priority is ((2t−1)² + 0.5)·0.3. That gives 0.45 at t = 0 or 1
		// and 0.15 at t = 0.5, so rest is favoured near the ends of the day.
		return (Mathf.Pow(-(2 * dayTime - 1), 2) + .5f) * .3f;
	}
}
