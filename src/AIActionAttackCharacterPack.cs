/*
 * Runs a pack-hunt attack on one target, choosing a fresh child action whenever the current one
 * ends or perception of the target changes. Think reads the relationship from perception on every
 * call, so _relationship is only valid after Think has run at least once. When the target is
 * perceived this tick, GetNextAction goes to DoKnowledgableChase, which attacks or repositions.
 * When it is not perceived, the action heads for the last known position and wanders once it is
 * close. A child that turns Impossible ends the whole hunt as Impossible, while a Completed child
 * just triggers the next plan. SetData must follow Initialize, because it reads the entity's
 * combat adapter.
 */
using UnityEngine;

public class AIActionAttackCharacterPack : AIBaseAction, IIntentionAttackCharacter, IIntentionEat
{
	private enum EPackHuntState
	{
		BlindChasing,
		MovingAway,
		Attacking
	}

	/// <summary>
	/// Only GetNextAction assigns this, and it is read just for the debug message.
	/// </summary>
	private EPackHuntState _state;
	/// <summary>
	/// Holds whether the target was perceived on the previous Think, so a flip in perception can be
	/// detected.
	/// </summary>
	private bool _knowledgable;
	private float _maxAttackDistance;
	private Vector3 _attackDirection;
	/// <summary>
	/// Holds the last offset given to a moving-navigate child, kept for the debug message.
	/// </summary>
	private Vector3 _currentOffsetFromTarget;
	private AIIRelationshipSingular _relationship;
	private IPerceivableObject _target;
	private IAIControlCombatAdapter _combatAdapter;

	public AIActionAttackCharacterPack()
	{
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		_combatAdapter = _entity.GetComponentByInterface<IAIControlCombatAdapter>();
		// SetData reads the range again, so a range change between Initialize and SetData is
		// picked up.
		_maxAttackDistance = _combatAdapter.Range;

		_currentOffsetFromTarget = Vector3.zero;
	}

	private float TargetHealth
	{
		get
		{
			return 0f;
		}
	}

	public void SetData(IPerceivableObject target, Vector3 dir)
	{
		// Rejects both a real null and an object whose own Equals reports it as null.
		if (object.Equals(target, null) || target.Equals(null))
		{
			_status = EAIActionStatus.Impossible;
			return;
		}

		_attackDirection = dir;
		_target = target;

		_maxAttackDistance = _entity.GetComponentByInterface<IAIControlCombatAdapter>().Range;

		// Tells the entity's communicator who is being attacked and from which direction.
		_entity.Communicator.BroadcastMessage(new AIMessage_Attacking(_entity.TrackedObject.GetUID(), target.GetUID(), _attackDirection, 5));
	}

	public void SetData(IPerceivableObject target)
	{
		// The direction points from the target toward this entity: entity at (10,0,0) and target
		// at the origin give (1,0,0).
		Vector3 dir = (_entity.TrackedObject.GetCachedPosition() - target.GetCachedPosition()).normalized;
		SetData(target, dir);
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		// The relationship is looked up again on every Think rather than kept from SetData.
		_relationship = (AIIRelationshipSingular)_perception.GetRelationship(_target);

		// With no relationship yet, the target is forced into perception and the action retries on
		// the next frame.
		if (_relationship == null || _relationship.Equals(null))
		{
			_perception.ForcePercieve(_target);
			return EThinkSpeed.Frame;
		}

		bool perceived = _relationship.PerceivedThisTick;

		//Need to replan
		if (perceived != _knowledgable)
		{
			DestroyAction(_childAction);
			_childAction = null;
		}

		_knowledgable = perceived;

		if (_target == null)
		{
			_status = EAIActionStatus.Impossible;
			GiveUp();
			return EThinkSpeed.Frame;
		}

		if (_childAction == null)
		{
			_childAction = GetNextAction();
			if (_childAction == null)
			{
				GiveUp();
				return EThinkSpeed.Frame;
			}
		}

		if (_childAction.GetStatus() == EAIActionStatus.Impossible)
		{
			GiveUp();
			return EThinkSpeed.Frame;
		}

		// A null result here is fine, because the next Think sees no child and asks GetNextAction
		// again.
		if (_childAction.GetStatus() == EAIActionStatus.Completed)
		{
			//Complete is not success.
			_childAction = GetNextAction();
			return EThinkSpeed.Frame;
		}

		_childAction.Think(deltaTime);

		return EThinkSpeed.Frame;
	}

	protected override string GetDebugMessage()
	{
		return string.Format("State:{0}\nOff:{1}", _state, _currentOffsetFromTarget);
	}

	private IAIIntention GetNextAction()
	{
		// Without a target, the hunt is marked Impossible before returning.
		if (_target == null)
		{
			GiveUp();
			return null;
		}

		//Something has broke
		if (_relationship == null)
		{
			Debug.LogWarning("Error getting relationship with creature!");
			return null;
		}

		if (_relationship.PerceivedThisTick)
		{
			return DoKnowledgableChase(_target);
		}

		// When the target is not seen, the plan falls back to its last known position.
		_state = EPackHuntState.BlindChasing;

		return DoBlindChase();
	}

	private IAIIntention DoBlindChase()
	{
		// Within 2 units of the last known position there is nowhere left to head for, so the
		// entity wanders instead.
		if (Vector3.Distance(_entity.transform.position, _relationship.LastKnownPosition) < 2)
		{
			return this.CreateAction<IIntentionWander>();
		}

		IIntentionNavigate nav = this.CreateAction<IIntentionNavigate>();

		if (nav == null)
			return null;

		// Navigation stops within combat range of the last known position, at urgent speed.
		nav.SetData(_relationship.LastKnownPosition, _combatAdapter.Range, EAIIntentionUrgency.Urgent);
		return nav;
	}

	private IAIIntention DoKnowledgableChase(ITrackedObject target)
	{
		// When TargetHealth is at or below zero, the hunt is marked Completed and no child is
		// returned.
		if (TargetHealth <= 0)
		{
			Success();
			return null;
		}

		IAIIntention attack = Attack(target);

		// A null attack means the target is out of reach or too close, so the entity backs off
		// instead.
		if (attack != null && !attack.Equals(null))
			return attack;

		return MoveAway(target);
	}

	private IAIIntention MoveAway(ITrackedObject target)
	{
		IIntentionNavigateToMoving moveAway = this.CreateAction<IIntentionNavigateToMoving>();
		// The offset points from the target toward the entity and is twice the attack range long.
		// For example, with range 3 and the entity 10 units east of the target, the offset is
		// (6,0,0).
		_currentOffsetFromTarget = (_entity.TrackedObject.GetCachedPosition() - target.GetCachedPosition()).normalized * _maxAttackDistance * 2;
		moveAway.SetData(target, _currentOffsetFromTarget, 2, EAIIntentionUrgency.Urgent);
		return moveAway;
	}

	private IAIIntention Attack(ITrackedObject target)
	{
		// Distances are measured on the XZ plane, so height differences are ignored.
		Vector2 catPosition = _entity.TrackedObject.GetCachedPosition().xz();
		Vector2 targetPosition = _target.GetCachedPosition().xz();

		float distance = Vector2.Distance(catPosition, targetPosition);

		if (!_combatAdapter.CanAttack(target))
			return null;

		// The target is attacked only at a distance between half and full range. With range 4, a
		// distance of 1.5 returns null so the entity moves away, 3 attacks, and 6 approaches.
		if (distance < _maxAttackDistance)
		{
			if (distance < _maxAttackDistance / 2)
			{
				return null;
			}

			IIntentionAttack attack = this.CreateAction<IIntentionAttack>();

			if (attack == null)
				return null;

			attack.SetData(_target);
			return attack;
		}

		IIntentionNavigateToMoving move = this.CreateAction<IIntentionNavigateToMoving>();
		_currentOffsetFromTarget = GetRandomOffset();
		// The entity closes in toward a random point around the target and counts as arrived
		// within three quarters of the attack range.
		move.SetData(target, _currentOffsetFromTarget, _maxAttackDistance * .75f, EAIIntentionUrgency.Urgent);
		return move;
	}

	private Vector3 GetRandomOffset()
	{
		// X and Z are each in [-range, range], so the offset can be up to range·√2 long on the
		// diagonal.
		return new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * _maxAttackDistance;
	}

	private void Success()
	{
		// Success marks the hunt Completed and GiveUp marks it Impossible; both clear the child.
		_status = EAIActionStatus.Completed;
		DestroyAction(_childAction);
		_childAction = null;
	}

	private void GiveUp()
	{
		DestroyAction(_childAction);
		_childAction = null;
		_status = EAIActionStatus.Impossible;
	}
}
