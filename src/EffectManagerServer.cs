/*
 * Server-side singleton that sends effect RPCs to clients. The method names match EffectManager on
 * the receiving side. Destruction sounds are limited to one per material per second. Impulse
 * effects go to players subscribed to the network group that contains the effect's position, with
 * the source player optionally told the effect is local. Overlap counts mirror the client's and
 * are cleared every Update.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using Time = UnityEngine.Time;

public class EffectManagerServer : Singleton<EffectManagerServer>
{
	private ExplosionServer _explosionServer;
	/// <summary>
	/// Time of the last destruction RPC sent for each material.
	/// </summary>
	private Dictionary<EMaterialType, float> _lastDestructions = new Dictionary<EMaterialType, float>();
	private readonly Dictionary<int, int> _overlapEventCount = new Dictionary<int, int>();

	public void Update()
	{
		_overlapEventCount.Clear();
	}

	public static void NakedRagdollServer(Vector3 position, Vector3 forwardDirection, Vector3 force)
	{
		// Others sends to every connection except this one.
		Singleton<EffectManagerServer>.Instance.RPC("NakedRagdoll", RPCMode.Others, position, forwardDirection, force);
	}

	public static void ExplodeServer(Vector3 position, Vector3 normal)
	{
		Singleton<EffectManagerServer>.Instance.RPC("RPCExplode", RPCMode.Others, position, normal);
	}

	public static void TakeDamageServer(Vector3 fromDirection, float amount, NetworkPlayer player)
	{
		// Sent only to the given player.
		Singleton<EffectManagerServer>.Instance.RPC("TakeDamage", player, fromDirection, amount);
	}

	public static void CarImpactServer(Vector3 vector3, Quaternion quaternion,float Scale = 1f)
	{
		Singleton<EffectManagerServer>.Instance.RPC("CarImpact", RPCMode.Others, vector3, quaternion,Scale);
	}

	public static void PlaySoundFromGroup(Vector3 position, ESoundGroupType soundGroup, float volume = 1f)
	{
		Singleton<EffectManagerServer>.Instance.RPC("PlaySoundFromGroup", RPCMode.Others, position, soundGroup, volume);
	}

	public void DestructionServer(Vector3 vector3, EMaterialType material)
	{
		var time = 0f;
		_lastDestructions.TryGetValue(material, out time);
		// A missing entry reads as 0. A wood break at time 10 is sent, one at 10.5 is dropped, and
		// one at 11.2 is sent. Within the first second of game time even a first call is dropped.
		if(Time.time - time < 1f)
			return;

		UnreliableRPC("Destruction", RPCMode.Others, vector3, (byte)material);
		_lastDestructions[material] = Time.time;
	}

	//check with set if current event has more effect->image overlap
	public bool CheckEffectSaturation(int eventHash, int max)
	{
		int count = 0;
		_overlapEventCount.TryGetValue(eventHash, out count);
		//see if this event already has an effect this frame
		count++;
		_overlapEventCount[eventHash] = count;
		return count <= max;
	}

	public void SetCrosshairWipe(float value, float alpha, float velocity, NetworkPlayer player)
	{
		// Sent unreliably to one player, so a lost message only skips a crosshair update.
		UnreliableRPC("SetCrosshairWipe", player, value, alpha, velocity);
	}

	/// <summary>
	/// Returns without sending if the asset is null, if the position maps to group 0, or if no
	/// network group exists for it.
	/// </summary>
	public void TriggerEffectAsset(ImpulseEffectAsset impulseEffectAsset, ImpulseEffectContext context, NetworkPlayer? sourcePlayer = null, bool playOnSource = true, bool playOnProxies = true)
	{
		if (impulseEffectAsset == null)
		{
			return;
		}

		var group = Singleton<NetworkCullManager>.Instance.GetGroupByPosition(context.Position);
		if (group == 0)
		{
			return;
		}

		var networkGroup = Singleton<HNetworkManager>.Instance.GetNetworkGroup(group);
		if (networkGroup == null)
		{
			return;
		}

		var index = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceIndex<ImpulseEffectAsset>(impulseEffectAsset);
		if (playOnProxies)
		{
			var stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
			stream.Stream.WriteUInt16(index);
			context.WriteToStream(stream.Stream);
			// Proxies receive false for SourceLocal, and this single leased stream is reused for
			// every subscriber.
			stream.Stream.WriteBoolean(false);

			for (int i = 0; i < networkGroup.SubscribedPlayers.Count; i++)
			{
				var player = networkGroup.SubscribedPlayers[i];
				// The source is skipped here so it does not receive the effect twice.
				if (sourcePlayer.HasValue && player == sourcePlayer.Value)
				{
					continue;
				}

				RPCS("TriggerImpulseEffect", player, false, stream);
			}
		}

		if (playOnSource && sourcePlayer.HasValue)
		{
			// The server as source gets no RPC. Any other source gets its own stream marked local.
			if (!sourcePlayer.HasValue || sourcePlayer.GetValueOrDefault()  != NetworkPlayer.server)
			{
				var stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
				stream.Stream.WriteUInt16(index);
				context.WriteToStream(stream.Stream);
				stream.Stream.WriteBoolean(true);

				RPCS("TriggerImpulseEffect", sourcePlayer.Value, false, stream);
			}
		}
	}

	/// <summary>
	/// Sends to one target without a group lookup, always with SourceLocal false.
	/// </summary>
	public void TriggerEffectAssetSingle(ImpulseEffectAsset impulseEffectAsset, ImpulseEffectContext context, NetworkPlayer target)
	{
		if (impulseEffectAsset == null)
		{
			return;
		}

		var index = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceIndex<ImpulseEffectAsset>(impulseEffectAsset);

		var stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		stream.Stream.WriteUInt16(index);
		context.WriteToStream(stream.Stream);
		stream.Stream.WriteBoolean(false);

		RPCS("TriggerImpulseEffect", target, false, stream);
	}
}
