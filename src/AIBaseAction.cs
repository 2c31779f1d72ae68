/*
 * Serves as the base for every action: it holds the status, one child action, perception and the
 * entity, and Initialize sets the status to Running. Actions form a chain through _childAction,
 * and GetLeafIntention follows it to the deepest child. CreateAction resolves an intention
 * interface to a concrete type through the entity's mapping, takes a pooled instance and
 * initializes it. DestroyAction calls the child's OnDestroy and returns it to the pool when one
 * exists.
 */
using UnityEngine;

public abstract class AIBaseAction : IAIIntention
{
	protected EAIActionStatus _status;
	protected IAIIntention _childAction;
	protected AIPerception _perception;
	protected AIEntity _entity;

	public abstract EThinkSpeed Think(float deltaTime);

	protected abstract string GetDebugMessage();

	public virtual void Initialize(AIEntity entity)
	{
		if (entity == null)
			Debug.LogError("Attempted to initialise entity but entity was null");

		_entity = entity;
		_perception = _entity.gameObject.GetComponent<AIPerception>();
		_status = EAIActionStatus.Running;
	}

	public EAIActionStatus GetStatus()
	{
		return _status;
	}

	public IAIIntention GetLeafIntention()
	{
		if (_childAction == null)
			return this;

		return _childAction.GetLeafIntention();
	}

	protected void DestroyAction(IAIIntention action)
	{
		// Nothing happens when there is no current child, whatever action is passed in.
		if (_childAction == null)
			return;

		action.OnDestroy();

		if (Singleton<ClassInstancePool>.HasInstance())
			Singleton<ClassInstancePool>.Instance.ReleaseInstance(action);

		_childAction = null;
	}

	public virtual void OnDestroy()
	{
		if (_childAction != null)
		{
			DestroyAction(_childAction);
			_childAction = null;
		}
	}

	protected TIntention CreateAction<TIntention>() where TIntention : class, IAIIntention
	{
		// A destroyed or missing entity yields null, so callers must check the result.
		if (!_entity)
			return null;

		TIntention result = (TIntention)Singleton<ClassInstancePool>.Instance.GetNewInstance(_entity.GetIntentionMapping(typeof(TIntention)));
		result.Initialize(_entity);

		return result;
	}
}
