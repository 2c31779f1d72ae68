/*
 * Drives a ground entity toward a fixed point, calling the ground movement adapter once per Think.
 * The action finishes when the horizontal distance falls under the tolerance. Progress is judged
 * by the squared XZ distance compared with the previous Think. The action gives up when there is
 * no progress or when the target is far away, and it stops the adapter on giving up and on
 * destroy. Initialize resets every field, and SetData must come after it, since SetData fetches
 * the adapter that Think uses.
 */
using UnityEngine;

[Pool(100, false)]
public class AIActionMoveGround : AIBaseAction, IIntentionMove
{
	private Vector3 _targetPosition;
	private float _lastDistanceSquared;
	private int _backwardMoveCount;
	private float _distanceToleranceSquared;
	private AIControlAdapterGroundMovement _controlAdapter;
	private EAIIntentionUrgency _urgency;
	private const int _stuckThinkCount = 2;
	private float _dotToTarget;

	public AIActionMoveGround()
	{
	}

	public void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters)
	{
		_urgency = urgency;
		_targetPosition = targetPosition;
		// The tolerance is stored squared, to match the squared distances computed in Think.
		_distanceToleranceSquared = distanceTolerance * distanceTolerance;
		_controlAdapter = _entity.GetComponent<AIControlAdapterGroundMovement>();
		_backwardMoveCount = 0;
		// A large seed makes the first comparison in Think normally register as progress.
		_lastDistanceSquared = 999f;
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		_targetPosition = Vector3.zero;
		_lastDistanceSquared = 0f;
		_backwardMoveCount = 0;
		_distanceToleranceSquared = 0f;
		_controlAdapter = null;
		_urgency = EAIIntentionUrgency.Normal;
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		if (!_entity || _entity.Equals(null))
		{
			_status = EAIActionStatus.Completed;
			return EThinkSpeed.Frame;
		}

		Vector3 toGo = (_targetPosition - _entity.TrackedObject.GetCachedPosition());
		// Height is dropped, so slopes and steps don't count toward distance.
		toGo = new Vector3(toGo.x, 0f, toGo.z);
		float dis = toGo.sqrMagnitude;

		// An unchanged or growing distance counts as a move that made no progress.
		if (Mathf.Approximately(dis, _lastDistanceSquared) || dis > _lastDistanceSquared)
		{
			_backwardMoveCount++;
		}

		_lastDistanceSquared = dis;

		// The action also gives up when the squared distance is above 500, which is farther than
		// about 22.4 units.
		if (_backwardMoveCount >= 2 || dis > 500)
		{
			Debug.LogError("Gave up on move action as we got stuck.");
			GiveUp();
			return EThinkSpeed.Frame;
		}

		// With a tolerance of 2, the squared limit is 4, so the move succeeds within 2 units.
		if (dis < _distanceToleranceSquared)
		{
			Success();
			return EThinkSpeed.Frame;
		}

		// This dot product is shown only in the debug message; 1 means the entity faces the
		// target.
		_dotToTarget = Vector2.Dot(toGo.normalized.xz(), this._entity.transform.forward.xz());

		toGo.Normalize();
		_controlAdapter.MoveTowards(_targetPosition, _urgency);

		_backwardMoveCount = 0;

		if (_urgency == EAIIntentionUrgency.Urgent)
		{
			return EThinkSpeed.Frame;
		}
		else
		{
			// At Normal urgency, thinking slows once inside √2 times the tolerance. With tolerance
			// 2, that means a distance between 2 and about 2.83.
			return (!(dis < _distanceToleranceSquared * 2f)) ? EThinkSpeed.Frame : EThinkSpeed.Slow;
		}
	}



	protected override string GetDebugMessage()
	{
		return string.Format("Target:{0}\nDot:{1}", _targetPosition.ToString(), _dotToTarget);
	}

	private void Success()
	{
		_status = EAIActionStatus.Completed;
	}

	private void GiveUp()
	{
		_status = EAIActionStatus.Impossible;
		_controlAdapter.Stop();
	}

	public override void OnDestroy()
	{
		_controlAdapter.Stop();
		base.OnDestroy();
	}
}
