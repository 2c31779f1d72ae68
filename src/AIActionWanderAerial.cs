/*
 * Keeps an aerial entity wandering by chaining navigate children toward random points in the air.
 * Each point is a random XZ offset of up to 100 units, set at the terrain height below it plus the
 * motor's desired altitude. When a child turns Impossible it is dropped and Think slows to Normal.
 * When a child completes, it is dropped and a new one is picked on the next frame. While a child
 * is running, its own think speed is passed through. Once this action is no longer Running, its
 * child is destroyed.
 */
using UnityEngine;

internal class AIActionWanderAerial : AIBaseAction, IIntentionWander
{
	private CharacterMotorAerialSimple _motor;

	public AIActionWanderAerial()
	{

	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		_motor = _entity.GetComponent<CharacterMotorAerialSimple>();
		if (!_motor)
			Debug.LogError("No motor found on entity in AIActionExploreAerial!");
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		if (_status == EAIActionStatus.Running)
		{
			if (_childAction == null)
			{
				// When no point can be picked, Think retries on the next frame.
				_childAction = GetRandomExploreAction();

				if (_childAction == null)
					return EThinkSpeed.Frame;
			}

			EThinkSpeed srpd = _childAction.Think(deltaTime);
			EAIActionStatus status = _childAction.GetStatus();

			switch (status)
			{
				case EAIActionStatus.Impossible:
					{
						DestroyAction(_childAction);
						_childAction = null;
						return EThinkSpeed.Normal;
					}
				case EAIActionStatus.Completed:
					{
						DestroyAction(_childAction);
						_childAction = null;
						return EThinkSpeed.Frame;
					}
				case EAIActionStatus.Running:
					return srpd;
				default:
					return EThinkSpeed.Frame;
			}
		}

		// Once this action has stopped running, any leftover child is released.
		DestroyAction(_childAction);
		_childAction = null;
		return EThinkSpeed.Normal;
	}

	protected override string GetDebugMessage()
	{
		return string.Empty;
	}

	private IAIIntention GetRandomExploreAction()
	{
		Vector3 catPosition = _entity.TrackedObject.GetCachedPosition();
		// The integer Random.Range gives -100..99 on each axis. The Y of 500 is replaced on the
		// next line.
		Vector3 diff = catPosition + new Vector3(Random.Range(-100, 100), 500, Random.Range(-100, 100));
		diff = new Vector3(diff.x, _entity.HeightTester.GetHeightAt(diff.xz()) + _motor.DesiredAltitude, diff.z);

		// A NaN height means no valid ground was found under the point, so no child is made this
		// time.
		if (float.IsNaN(diff.y))
		{
			return null;
		}

		IIntentionNavigate nav = this.CreateAction<IIntentionNavigate>();

		if (nav == null)
			return null;

		// Navigation counts as arrived within 2 units and runs at Normal urgency.
		nav.SetData(diff, 2, EAIIntentionUrgency.Normal);
		return nav;
	}
}
