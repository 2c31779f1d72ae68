/*
 * Keeps a ground entity wandering by chaining navigate children to random points up to 100 units
 * away on X and Z. Each point is placed on the terrain height below it. A child that turns
 * Impossible is dropped and Think slows to Normal. A child that completes is replaced on the next
 * frame. While a child is running, its think speed is passed through.
 */
using UnityEngine;

internal class AIActionWanderGround : AIBaseAction, IIntentionWander
{
	public AIActionWanderGround()
	{
	}

	public override EThinkSpeed Think(float deltaTime)
	{
		if (_status == EAIActionStatus.Running)
		{
			if (_childAction == null)
			{
				_childAction = GetRandomExploreAction();

				// When the terrain height is NaN, no child is made, and the next frame tries a new
				// random point.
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
		Vector3 diff = catPosition + new Vector3(Random.Range(-100, 100), 500, Random.Range(-100, 100));
		// Unlike the aerial version, no altitude is added, so the target sits on the ground
		// surface.
		diff = new Vector3(diff.x, _entity.HeightTester.GetHeightAt(diff.xz()), diff.z);

		if (float.IsNaN(diff.y))
			return null;

		IIntentionNavigate nav = this.CreateAction<IIntentionNavigate>();

		if (nav == null)
			return null;

		nav.SetData(diff, 2, EAIIntentionUrgency.Normal);
		return nav;
	}
}
