/*
 * Serves as the base for per-creature tables that map intention interfaces to concrete action
 * types. Each subclass passes itself as T, so the static dictionary, root list and built flag
 * exist separately for every subclass. These tables are filled on the first GetMappings call.
 * Later calls reuse them but take fresh root intention instances from the pool for the entity
 * passed in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public abstract class AIActionMappingBase<T> : HurtMonoBehavior, IAIActionMappingBuilder where T : AIActionMappingBase<T>
{
	private static bool _isBuilt;
	protected static Dictionary<Type, Type> _mappings;
	protected static List<Type> _rootIntentions;

	protected abstract void BuildMappings();

	public Dictionary<Type, Type> GetMappings(AIEntity entity, ref List<IAIRootIntention> rootIntentionsInstances)
	{
		if (!_isBuilt)
		{
			_isBuilt = true;

			_rootIntentions = new List<Type>();
			_mappings = new Dictionary<Type, Type>();

			BuildMappings();
		}

		// The caller's list is reused when one is given: it is cleared, or created with room for
		// the root count when it is null.
		if (rootIntentionsInstances == null)
			rootIntentionsInstances = new List<IAIRootIntention>(_rootIntentions.Count);
		else if (rootIntentionsInstances.Count > 0)
			rootIntentionsInstances.Clear();

		for (int i = 0; i < _rootIntentions.Count; i++)
		{
			var rootIntention = (IAIRootIntention)Singleton<ClassInstancePool>.Instance.GetNewInstance(_rootIntentions[i]);
			// Root instances are initialized with the entity and added in the order BuildMappings
			// registered them.
			rootIntention.Initialize(entity);
			rootIntentionsInstances.Add(rootIntention);
		}

		return _mappings;
	}

	protected void AddRootMapping<TIntention, TAction>()
		where TIntention : IAIRootIntention
		where TAction : TIntention
	{
		AddMapping<TIntention, TAction>();
		// The root list records the action type, not the intention, because GetMappings
		// instantiates it directly.
		_rootIntentions.Add(typeof(TAction));
	}

	protected void AddMapping<TIntention, TAction>() where TIntention : IAIIntention where TAction : TIntention
	{
		// These checks run only in debug builds, and they only log, so the mapping is stored
		// either way.
		if (Debug.isDebugBuild)
		{
			if (!typeof(TIntention).IsInterface)
				Debug.LogError("Intention must be an interface");

			if (!typeof(TIntention).IsAssignableFrom(typeof(TAction)))
				Debug.LogError("Action doesn't implement intention");
		}

		// Registering the same intention again overwrites the earlier action type.
		_mappings[typeof(TIntention)] = typeof(TAction);
	}
}
