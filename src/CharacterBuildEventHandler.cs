/*
 * Equip-event handler that places a construction and reports the result through the session
 * blackboard keys BuildValid and BuildChecked. On the standard server tick it lets the
 * OnEntityDeploy hook veto the placement, deploys the server construction prefab, notifies deploy
 * callbacks on the item and on the new instance, and uses up one item unless IsHammer is set. On
 * client ticks, replay included, it deploys the proxy prefab to get a local result.
 * OnEntityDeployed is called at the end for any source that gets past the early returns.
 */
using UnityEngine;

[SDKScript]
public class CharacterBuildEventHandler : EquipEventHandlerBase
{
	public override void HandleEvent(EquipEventData data)
	{
		// An empty stack returns before any blackboard write, so BuildChecked keeps whatever value
		// it already had.
		if (data.Session.RootItem.StackSize <= 0)
		{
			Debug.LogWarning("Tried to deploy item with 0 stack size");
			return;
		}

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			if (data.Session.Handler == null || data.Session.Handler.RefCache == null || data.Session.Handler.RefCache.PlayerConstructionManager == null)
			{
				Debug.LogWarning($"Entity {data.Session.Handler} wanted to equip an item but it isn't set up to!");
				return;
			}

			// Any non-null hook result counts as a veto: the attempt is reported as checked but
			// invalid, and OnEntityDeployed is not called.
			if (Oxide.Core.Interface.CallHook("OnEntityDeploy", data) != null)
			{
				data.Session.Blackboard.SetValue("BuildValid", false);
				data.Session.Blackboard.SetValue("BuildChecked", true);
				return;
			}

			var success = false;
			var mgr = data.Session.Handler.RefCache.PlayerConstructionManager;
			if (mgr.ServerConstructionPrefab != null)
			{
				GameObject instance;
				success = mgr.ServerConstructionPrefab.Deploy(out instance);
				if (success && instance != null)
				{
					// The item's callback runs before the callback on the deployed instance.
					var callback = data.Session.RootItem.GetComponentByInterface<IConstructionDeployedCallback>();
					callback?.Deployed(instance, data);
					var callback2 = instance.GetComponent<IConstructionDeployedCallback>();
					callback2?.Deployed(instance, data);
				}
			}

			data.Session.Blackboard.SetValue("BuildValid", success);
			data.Session.Blackboard.SetValue("BuildChecked", true);

			// With IsHammer set, a successful placement consumes nothing from the stack.
			if (success && !data.Session.Blackboard.GetValue<bool>("IsHammer") )
			{
				data.Session.RootItem.ReduceStackSize(1);
			}
		}

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickClient ||
			data.Session.ExecutionSource == EEventExecutionSource.ReplayTickClient)
		{
			var success = false;
			var mgr = data.Session.Handler.RefCache.PlayerConstructionManager;
			if (mgr.ProxyConstructionPrefab != null)
			{
				success = mgr.ProxyConstructionPrefab.Deploy();
			}

			data.Session.Blackboard.SetValue("BuildValid", success);
			data.Session.Blackboard.SetValue("BuildChecked", true);
		}

		Oxide.Core.Interface.CallHook("OnEntityDeployed", data);
	}
}
