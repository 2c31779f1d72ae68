/*
 * Plays voice for a remote player: ReceiveFromServer reads an index, a frequency byte, a 16-bit
 * count and that many bytes, passes the packet to the base class and resets the talk timer, which
 * LateUpdate uses to toggle the name-tag voice icon.
 */
using DaikonForge.VoIP;
using UnityEngine;

[SDKScriptAttribute(Flatten=true)]
public class VoiceChatProxy : VoiceControllerBase
{
	public override bool IsLocal
	{
		get { return false; }
	}

	private float _timeSinceLastTalked = 0;
	private readonly float _timeThreshold = 0.2f;
	public bool IsTalking = false;

	private EntityReferenceCache _refCache;

	protected override void Awake()
	{
		base.Awake();
		_refCache = EntityReferenceCache.GetByTransform(transform);
	}

	public void OnNetInstantiate()
	{
		IsTalking = false;
		_timeSinceLastTalked = 0f;
		nextExpectedIndex = 0;
		nextFrameIndex = 0;
	}

	private void LateUpdate()
	{
		_timeSinceLastTalked += Time.deltaTime;
		IsTalking = true;
		// Talking lasts while the last packet is at most 0.2 s old; at 60 frames per second the
		// icon hides about 13 frames after it.
		if (_timeSinceLastTalked > _timeThreshold)
		{
			IsTalking = false;
		}
		if (_refCache.RenderManager != null)
		{
			_refCache.RenderManager.NameRenderer.VoiceChatIcon.SetActive(IsTalking);
		}
	}

	[uLink.RPC]
	public void ReceiveFromServer(uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		// On the server, packets are logged and dropped unread.
		if (uLink.Network.isServer)
		{
			Debug.LogError("Received voice chat packet as if we were a client. This shouldn't happen.");
			return;
		}

		var index = stream.ReadUInt64();
		var frequency = stream.ReadByte();
		var count = stream.ReadUInt16();

		var data = new byte[count];
		for (var i = 0; i < count; i++)
		{
			data[i] = stream.ReadByte();
		}

		var packet = new VoicePacketWrapper(index, frequency, data);
		if (data.Length == 0)
			Debug.LogWarning("Buffer length was 0!", this);
		ReceiveAudioData(packet);
		_timeSinceLastTalked = 0f;
	}
}
