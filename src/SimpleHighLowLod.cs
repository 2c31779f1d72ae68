/*
 * Switches between high and low detail renderer sets on clients based on distance from the focused
 * player. It chooses once when a player spawns, then rechecks on each slow update with a band that
 * stops flicker at the boundary.
 */
using UnityEngine;
using Renderer = UnityEngine.Renderer;
using uLink;
using System.Collections.Generic;

[SDKScript(Full = true)]
public class SimpleHighLowLod : SlowUpdater, IPlayerSpawnedCallback 
{
	public Renderer[] HighLodRenderers;
	public Renderer[] LowLodRenderers;
	public float HighLodDistance = 200;
	
	private enum SimpleLodState { High, Low }
	private SimpleLodState _state = SimpleLodState.High;

	private void Awake ()
	{
		if (uLink.Network.isServer)
		{
			// Destroy is deferred, so the registration below still happens on the server, and
			// OnDestroy removes it.
			Destroy(this);
		}
		
		Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
	}
	
	public void OnPlayerSpawned( PlayerSession session )
	{
		Vector3 focusPos = Singleton<GameManager>.Instance.FocusedPlayer.transform.position;
		if ((focusPos - transform.position).sqrMagnitude < HighLodDistance * HighLodDistance)
		{
			ActivateHigh();
		}
		else
		{
			ActivateLow();
		}
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		if (Singleton<GameManager>.HasInstance())
		{
			Singleton<GameManager>.Instance.OnPlayerSpawned.Remove(this);
		}
	}
	
	public override float SlowUpdate( float tickSizes )
	{
		if (Singleton<GameManager>.Instance.FocusedPlayer == null)
		{
			// With no focused player, no switch happens.
			return 0;
		}
		
		Vector3 focusedPos = Singleton<GameManager>.Instance.FocusedPlayer.transform.position;
		Vector3 diff = focusedPos - transform.position;
		
		if (_state == SimpleLodState.High)
		{
			// With HighLodDistance 200, high switches to low only beyond 210, and low returns to
			// high only under 200, so between 200 and 210 the current state holds.
			float switchDistance = HighLodDistance * 1.05f;
			float switchDistanceSquared = switchDistance * switchDistance;
			if (diff.sqrMagnitude > switchDistanceSquared)
			{
				ActivateLow();
				// Returns 1 when renderers were switched and 0 otherwise.
				return 1.0f;
			}
		}
		else if (_state == SimpleLodState.Low)
		{
			float highLodDistance = HighLodDistance * HighLodDistance;
			if (diff.sqrMagnitude < highLodDistance)
			{
				ActivateHigh();
				return 1.0f;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Editor context menu entries allow toggling detail by hand.
	/// </summary>
	[ContextMenu("Activate High")]
	private void ActivateHigh()
	{
		for (int i = 0; i < HighLodRenderers.Length; i++)
		{
			HighLodRenderers[i].enabled = true;
		}
		
		for (int i = 0; i < LowLodRenderers.Length; i++)
		{
			LowLodRenderers[i].enabled = false;
		}
		
		_state = SimpleLodState.High;
	}

	[ContextMenu("Activate Low")]
	private void ActivateLow()
	{
		for (int i = 0; i < HighLodRenderers.Length; i++)
		{
			HighLodRenderers[i].enabled = false;
		}
		
		for (int i = 0; i < LowLodRenderers.Length; i++)
		{
			LowLodRenderers[i].enabled = true;
		}
		
		_state = SimpleLodState.Low;
	}
}
