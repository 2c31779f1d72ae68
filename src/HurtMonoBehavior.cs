/*
 * Caches its GameObject, Transform and HNetworkView, and routes RPCs through the HNetworkManager
 * singleton. Arguments are written into pooled bit streams. The mode-based RPCS overload fans a
 * stream out to the owner, to the subscribed and partially subscribed players of the view's
 * network group, and to the server, and registers it as buffered when the mode asks for that. Each
 * single send goes through the player-targeted RPCS overload, which drops disconnected players and
 * destroyed views and logs exceptions. Other helpers target a view's group, a numbered group or
 * the group at a world position, or remove buffered RPCs.
 */
using System;
using UnityEngine;

[SDKScript(NoMethods=true)]
public class HurtMonoBehavior : MonoBehaviour
{
	[NonSerialized]
	private GameObject _gameObject;

	[NonSerialized]
	private Transform _transform;

	[NonSerialized]
	private HNetworkView _networkView;

	/// <summary>
	/// These new properties hide the MonoBehaviour members. Each fetches the value once and caches
	/// it, fetching again only while the cached reference compares equal to null.
	/// </summary>
	public new GameObject gameObject
	{
		get
		{
			if (_gameObject == null)
			{
				_gameObject = base.gameObject;
			}
			return _gameObject;
		}
	}

	public new Transform transform
	{
		get
		{
			if (_transform == null)
			{
				_transform = base.transform;
			}
			return _transform;
		}
	}

	/// <summary>
	/// Looked up with GetComponent on first use. The RPCS methods read this property before using
	/// the _networkView field directly, so the field is filled by the time it is read.
	/// </summary>
	public HNetworkView networkView
	{
		get
		{
			if (_networkView == null)
			{
				_networkView = GetComponent<HNetworkView>();
			}
			return _networkView;
		}
	}

	/// <summary>
	/// Writes the arguments into a pooled stream chosen by whether the mode is buffered, then sends
	/// it unreliably. The stream goes back to the pool only if nothing still references it after
	/// sending.
	/// </summary>
	public void UnreliableRPC(string rpcName, uLink.RPCMode mode, params object[] args)
	{
		BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetStream(mode.IsBuffered(), 1);
		stream.WriteArgs(args);
		RPCS(rpcName, mode, false, stream);
		if (!stream.HasReference())
		{
			Singleton<HNetworkManager>.Instance.BitStreamPool.Release(stream);
		}
	}

	/// <summary>
	/// Same flow as the mode overload of UnreliableRPC, but reliable. It returns the buffered
	/// registration from RPCS, or null when nothing was registered.
	/// </summary>
	public BufferedRPCConfig RPC(string rpcName, uLink.RPCMode mode, params object[] args)
	{
		BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetStream(mode.IsBuffered(), 2);
		stream.WriteArgs(args);
		BufferedRPCConfig result = RPCS(rpcName, mode, true, stream);
		if (!stream.HasReference())
		{
			Singleton<HNetworkManager>.Instance.BitStreamPool.Release(stream);
		}
		return result;
	}

	/// <summary>
	/// Owner and Server modes send to a single target and never buffer. Every other mode fans out
	/// over the view's network group. The method returns null unless a buffered registration is
	/// made.
	/// </summary>
	public BufferedRPCConfig RPCS(string rpcName, uLink.RPCMode mode, bool isReliable, BitStreamPooled stream, uLink.NetworkPlayer? exclude = default(uLink.NetworkPlayer?))
	{
		// Views without an assigned id send nothing. Reading the property here also caches
		// _networkView for the lines below.
		if (networkView.viewID.isUnassigned)
		{
			return null;
		}
		if (mode == uLink.RPCMode.Owner)
		{
			RPCS(rpcName, _networkView.owner, isReliable, stream);
		}
		else if (mode == uLink.RPCMode.Server)
		{
			// Nothing goes to the server while the manager holds a pending destroy for this view.
			if (!Singleton<HNetworkManager>.Instance.HasPendingDestroy(_networkView))
			{
				RPCS(rpcName, uLink.NetworkPlayer.server, isReliable, stream);
			}
		}
		else
		{
			// On the server, the owner gets its own copy unless the mode excludes the owner or the
			// owner is the server. Both group loops below skip the owner, so it is never sent
			// twice.
			if (uLink.Network.isServer && !mode.ExcludesOwner())
			{
				uLink.NetworkPlayer owner = _networkView.owner;
				if (!owner.isServer)
				{
					RPCS(rpcName, _networkView.owner, isReliable, stream);
				}
			}
			// Without group data, only the owner copy above has gone out, and buffering is
			// skipped.
			NetworkGroupData networkGroupData = Singleton<HNetworkManager>.Instance.GetNetworkGroupData(_networkView);
			if (networkGroupData == null)
			{
				return null;
			}
			for (int i = 0; i < networkGroupData.SubscribedPlayers.Count; i++)
			{
				uLink.NetworkPlayer networkPlayer = networkGroupData.SubscribedPlayers[i];
				if (!(networkPlayer == _networkView.owner) && (!exclude.HasValue || !(exclude.Value == networkPlayer)))
				{
					RPCS(rpcName, networkPlayer, isReliable, stream);
				}
			}
			for (int j = 0; j < networkGroupData.PartiallySubscribedPlayers.Count; j++)
			{
				uLink.NetworkPlayer networkPlayer2 = networkGroupData.PartiallySubscribedPlayers[j];
				// A partially subscribed player receives the RPC only if the view requires instant
				// spawn or that player has no deferred spawn pending for the view.
				if (!(networkPlayer2 == _networkView.owner) && (!exclude.HasValue || !(exclude.Value == networkPlayer2)) && (_networkView.RequiresInstantSpawn || !Singleton<HNetworkManager>.Instance.HasPendingDeferredSpawn(networkPlayer2, _networkView)))
				{
					RPCS(rpcName, networkPlayer2, isReliable, stream);
				}
			}
			if (mode.IncludesServer())
			{
				RPCS(rpcName, uLink.NetworkPlayer.server, isReliable, stream);
			}
			// By this point the stream has already been sent. A frame-lease stream only logs an
			// error and is not registered, because buffering needs a long-term stream.
			if (mode.IsBuffered())
			{
				if (stream.FrameLease)
				{
					Debug.LogError("Frame lease stream used for buffered RPC. Use a long term one. Not buffered");
					return null;
				}
				return Singleton<HNetworkManager>.Instance.RegisterBufferedRPC(networkView, rpcName, isReliable, stream);
			}
			// A long-term stream on a non-buffered RPC only triggers a warning; the sends above
			// still happened.
			if (!stream.FrameLease)
			{
				Debug.LogWarning("Long term stream used for non-buffered RPC. Use a frame lease. ");
			}
		}
		return null;
	}

	/// <summary>
	/// Each subscriber other than the view's owner gets a fresh non-buffered lease with the
	/// arguments written again. Partially subscribed players are not included.
	/// </summary>
	public void UnreliableRPCToViewSubscribed(string rpcName, HNetworkView view, params object[] args)
	{
		NetworkGroupData networkGroupData = Singleton<HNetworkManager>.Instance.GetNetworkGroupData(view);
		if (networkGroupData != null)
		{
			for (int i = 0; i < networkGroupData.SubscribedPlayers.Count; i++)
			{
				uLink.NetworkPlayer networkPlayer = networkGroupData.SubscribedPlayers[i];
				if (!(networkPlayer == view.owner))
				{
					BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
					nonBufferedRPCLease.WriteArgs(args);
					RPCS(rpcName, networkPlayer, false, nonBufferedRPCLease);
				}
			}
		}
	}

	/// <summary>
	/// Sends unreliably to every subscribed player of the numbered group, including any owner, each
	/// with its own lease.
	/// </summary>
	public void RPCToGroupSubscribed(string rpcName, int group, params object[] args)
	{
		NetworkGroupData networkGroup = Singleton<HNetworkManager>.Instance.GetNetworkGroup(group);
		if (networkGroup != null)
		{
			for (int i = 0; i < networkGroup.SubscribedPlayers.Count; i++)
			{
				uLink.NetworkPlayer targetPlayer = networkGroup.SubscribedPlayers[i];
				BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
				nonBufferedRPCLease.WriteArgs(args);
				RPCS(rpcName, targetPlayer, false, nonBufferedRPCLease);
			}
		}
	}

	/// <summary>
	/// The cull manager maps the position to a group, and 0 means there is none. Subscribers of
	/// that group are sent to, except excludePlayer and this view's owner.
	/// </summary>
	public void UnreliableRPCToCellSubscribed(string rpcName, Vector3 position, uLink.NetworkPlayer? excludePlayer = default(uLink.NetworkPlayer?), params object[] args)
	{
		int groupByPosition = Singleton<NetworkCullManager>.Instance.GetGroupByPosition(position);
		if (groupByPosition == 0)
		{
			return;
		}
		NetworkGroupData networkGroup = Singleton<HNetworkManager>.Instance.GetNetworkGroup(groupByPosition);
		if (networkGroup == null)
		{
			return;
		}
		for (int i = 0; i < networkGroup.SubscribedPlayers.Count; i++)
		{
			uLink.NetworkPlayer targetPlayer = networkGroup.SubscribedPlayers[i];
			if (excludePlayer.HasValue && targetPlayer == excludePlayer.Value)
			{
				continue;
			}
			if (!(targetPlayer == networkView.owner))
			{
				BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
				nonBufferedRPCLease.WriteArgs(args);
				RPCS(rpcName, targetPlayer, false, nonBufferedRPCLease);
			}
		}
	}

	/// <summary>
	/// Sends reliably to one player using a frame lease that holds the written arguments.
	/// </summary>
	public void RPC(string rpcName, uLink.NetworkPlayer player, params object[] args)
	{
		BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		nonBufferedRPCLease.WriteArgs(args);
		RPCS(rpcName, player, true, nonBufferedRPCLease);
	}

	/// <summary>
	/// The lease is sent without any arguments written to it.
	/// </summary>
	public void RPC(string rpcName, uLink.NetworkPlayer player)
	{
		BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		RPCS(rpcName, player, true, nonBufferedRPCLease);
	}

	public void UnreliableRPC(string rpcName, uLink.NetworkPlayer player, params object[] args)
	{
		BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		nonBufferedRPCLease.WriteArgs(args);
		RPCS(rpcName, player, false, nonBufferedRPCLease);
	}

	/// <summary>
	/// Disconnected players and destroyed views are dropped silently. Exceptions are logged with
	/// this component as context instead of being rethrown, so one failing target does not stop the
	/// fan-out loops.
	/// </summary>
	public void RPCS(string rpcName, uLink.NetworkPlayer player, bool isReliable, BitStreamPooled stream)
	{
		if (!player.isConnected)
		{
			return;
		}
		try
		{
			if (Singleton<HNetworkManager>.Instance.WasDestroyed(networkView))
			{
				return;
			}
			Singleton<HNetworkManager>.Instance.SendRPC(_networkView, rpcName, player, stream.Stream, isReliable);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception, this);
		}
	}

	/// <summary>
	/// Sends a registered buffered RPC's name and stream again, reliably, to a single target.
	/// </summary>
	public void RPCC(BufferedRPCConfig config, uLink.NetworkPlayer target)
	{
		RPCS(config.RPCName, target, true, config.Stream);
	}

	public void RemoveRPCsByName(string rpcName)
	{
		Singleton<HNetworkManager>.Instance.RemoveRPCsByName(networkView, rpcName);
	}

	public void RemoveRPCExplicit(BufferedRPCConfig config)
	{
		Singleton<HNetworkManager>.Instance.RemoveRPCExplicit(networkView, config);
	}

	public void RemoveAllRPCs()
	{
		Singleton<HNetworkManager>.Instance.RemoveAllRPCs(networkView);
	}

	/// <summary>
	/// A dead player never has authority; the view's owner always does; anyone else needs the
	/// permission of the object's usable.
	/// </summary>
	public bool HasAuthority(uLink.NetworkPlayer player)
	{
		PlayerStatManager stats = GameManagerUtilities.GetPlayerEntity(player).GetComponent<PlayerStatManager>();
		IUsable usable = gameObject.GetComponentByInterface<IUsable>();
		return !stats.Dead && (networkView.owner == player || (usable != null && usable.IsAllowed(stats.RefCache.InteractServer)));
	}

	/// <summary>
	/// Hands the GameObject back to GameObjectPool instead of destroying it. Subclasses can
	/// override this.
	/// </summary>
	public virtual void DestroyPooled()
	{
		Singleton<GameObjectPool>.Instance.ReturnObject(gameObject);
	}
}
