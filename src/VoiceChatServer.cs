/*
 * Relays voice packets to nearby players: the index, frequency byte, 16-bit count and payload are
 * copied into a new stream and sent to the owner of each networked collider on layer 17 within
 * CastDistance.
 */
using Oxide.Core;
using uLink;
using UnityEngine;

public class VoiceChatServer : HurtMonoBehavior {
	public float CastDistance = 100.0f;

	[uLink.RPC]
	public void SendToServer(uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		// A non-null hook result cancels the relay, as does a sender that is not this object's
		// owner.
		if (Interface.CallHook("IOnPlayerVoice", info.sender) != null) return;

		if (info.sender != networkView.owner)
		{
			return;
		}

		const int castLayerMask = 1 << 17;

		// Dispatch to other clients as needed
		var bitstream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		bitstream.Stream.WriteUInt64(stream.ReadUInt64());
		bitstream.Stream.WriteByte(stream.ReadByte());
		var count = stream.ReadUInt16();
		bitstream.Stream.WriteUInt16(count);
		for (var i = 0; i < count; i++)
		{
			bitstream.Stream.WriteByte(stream.ReadByte());
		}

		var colliders = Physics.OverlapSphere(transform.position, CastDistance, castLayerMask);

		for (var i = 0; i < colliders.Length; i++)
		{
			if (colliders[i].transform.HNetworkView() == null)
				continue;

			var owner = colliders[i].transform.HNetworkView().owner;

			// Skips the sender's own owner, the server and disconnected players; an owner with
			// several colliders in range gets one copy per collider.
			if (owner != this.HNetworkView().owner && owner != uLink.NetworkPlayer.server && owner.isConnected)
			{
				RPCS("ReceiveFromServer", owner, Singleton<GameManager>.Instance.ServerConfig.ReliableVoicePackets, bitstream);
			}
		}
	}
}
