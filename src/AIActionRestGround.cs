/*
 * Acts as a low-priority root rest intention that mostly idles. While rest time remains, Think
 * just counts it down at Slow speed. When the time runs out, it sends one random nearby move
 * through the advanced ground adapter if the entity has one, otherwise through the basic one, and
 * then adds 30–99 seconds of rest. Gaining focus adds 1–59 more seconds.
 */
using UnityEngine;

public class AIActionRestGround : AIBaseAction, IIntentionRest, IAIRootIntention, IAIPriorityCalculator
{
	private float _restTimeLeft;

	private AIControlAdapterGroundMovement _moveAdapter;
	private AIControlAdapterGroundMovementAdvanced _moveAdapterAdv;

	public AIActionRestGround()
	{
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		_moveAdapter = _entity.GetComponent<AIControlAdapterGroundMovement>();
		_moveAdapterAdv = _entity.GetComponent<AIControlAdapterGroundMovementAdvanced>();
		_restTimeLeft = 0f;
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		// Clamping caps stored rest at 120 seconds and lifts any negative leftover back to 0. For
		// example, 5 seconds left minus a delta of 8 gives -3, which is clamped to 0 on the next
		// Think.
		_restTimeLeft = Mathf.Clamp(_restTimeLeft, 0, 120f);
		_restTimeLeft -= deltaTime;
		if (_restTimeLeft > 0f)
			return EThinkSpeed.Slow;

		// The integer Random.Range excludes its upper bound, so the offset is -20..19 on X and
		// -50..49 on Z, with Normal or Urgent chosen by a coin flip.
		bool result = _moveAdapterAdv != null ? _moveAdapterAdv.MoveTowards(_entity.transform.position + new Vector3(Random.Range(-20, 20), 0, Random.Range(-50, 50)), Random.value > .5f ? EAIIntentionUrgency.Normal : EAIIntentionUrgency.Urgent) : _moveAdapter.MoveTowards(_entity.transform.position + new Vector3(Random.Range(-20, 20), 0, Random.Range(-50, 50)), Random.value > .5f ? EAIIntentionUrgency.Normal : EAIIntentionUrgency.Urgent);
		_restTimeLeft += Random.Range(30, 100);
		return EThinkSpeed.Slow;
	}

	protected override string GetDebugMessage()
	{
		return string.Format("Time: {0}", _restTimeLeft);
	}

	public void LoseFocus()
	{
	}

	public void GainFocus()
	{
		_restTimeLeft += Random.Range(1, 60);
	}

	public float GetPriority()
	{
		// This fixed priority never changes with the entity's state.
		return 0.2f;
	}
}
