/*
 * Voice controller for a player object: on the owning client it binds the VoiceChat button to the
 * on-screen indicator and sends each encoded frame to the server by RPC; on other clients it plays
 * frames received from the server and shows SpeakerIcon while packets keep arriving. IsLocal comes
 * from IsLocalMic, which also decides whether LateUpdate touches the icon.
 */
using DaikonForge.VoIP;
using UnityEngine;
using System.Linq;
using Rewired;
using uLink;

[SDKScriptAttribute(Flatten=true)]
public class VoiceChatWorker : VoiceControllerBase
{
	public override bool IsLocal
	{
		get { return IsLocalMic; }
	}

	public GameObject SpeakerIcon;

	private float _timeSinceLastTalked = 0;
	private readonly float _timeThreshold = 0.2f;
	public bool IsLocalMic = false;

	private VoiceChatIndicator _voiceChatUIIndicator;
	/// <summary>
	/// Records that input delegates were added, so OnNetDestroy removes only what OnNetInstantiate
	/// registered.
	/// </summary>
	private bool InputLinked = false;
	public bool IsTalking = false;
	public float CastDistance = 100.0f;

	protected override void Awake()
	{
		base.Awake();

		_voiceChatUIIndicator = Singleton<VoiceChatIndicator>.Instance;
	}

	public void OnNetInstantiate()
	{
		InputLinked = false;
		IsTalking = false;
		_timeSinceLastTalked = 0f;
		nextExpectedIndex = 0;
		nextFrameIndex = 0;

		// Input is bound only for the local owner when a game manager and player input exist;
		// otherwise InputLinked stays false.
		if (Singleton<GameManager>.HasInstance() && networkView.isMine)
		{
			var player = Singleton<GameManager>.Instance.CurrentPlayerInput;
			if (player == null)
			{
				return;
			}

			player.AddInputEventDelegate(OnVoiceChatDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "VoiceChat");
			player.AddInputEventDelegate(OnVoiceChatUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "VoiceChat");

			InputLinked = true;
		}
	}

	private void OnNetDestroy()
	{
		if (InputLinked && Singleton<GameManager>.HasInstance())
		{
			var player = Singleton<GameManager>.Instance.CurrentPlayerInput;
			if (player == null)
			{
				return;
			}

			// Removal failures are swallowed, and InputLinked is cleared either way.
			try
			{
				player.RemoveInputEventDelegate(OnVoiceChatDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "VoiceChat");
				player.RemoveInputEventDelegate(OnVoiceChatUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "VoiceChat");
			}
			catch (System.Exception)
			{
				//We don't actually really care about this.
			}

			InputLinked = false;
		}
	}

	private void OnVoiceChatDown(InputActionEventData inputActionEventData)
	{
		// The indicator is not shown while UI input is locked, but releasing the button always
		// hides it.
		if (!Singleton<UIFocusManager>.Instance.InputLocked)
		{
			_voiceChatUIIndicator.Show();
		}
	}

	private void OnVoiceChatUp(InputActionEventData inputActionEventData)
	{
		_voiceChatUIIndicator.Hide();
	}

	private void LateUpdate()
	{
		_timeSinceLastTalked += Time.deltaTime;
		IsTalking = true;
		if (_timeSinceLastTalked > _timeThreshold)
		{
			// Talking means a packet arrived within the last 0.2 seconds; the icon is toggled only
			// on non-local instances, so SpeakerIcon must be set on those.
			IsTalking = false;
		}
		if (!IsLocal)
		{
			SpeakerIcon.SetActive(IsTalking);
		}
	}

	protected override void OnAudioDataEncoded(VoicePacketWrapper encodedFrame)
	{
		// send the data off to be played back on other clients
		var bitstream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		// Packet layout is the index, the frequency byte, then the raw bytes through WriteBytes;
		// ReceiveFromServer reads them back in the same order with ReadBytes.
		bitstream.Stream.WriteUInt64(encodedFrame.Index);
		bitstream.Stream.WriteByte(encodedFrame.Frequency);
		bitstream.Stream.WriteBytes(encodedFrame.RawData);
		RPCS("SendToServer", uLink.NetworkPlayer.server, false, bitstream);
		DebugHelper.Dump("VC: STS", 222, DebugLoggingLevel.High);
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
		var data = stream.ReadBytes();

		var packet = new VoicePacketWrapper(index, frequency, data);
		if (data.Length == 0)
			Debug.LogWarning("Buffer length was 0!", this);
		ReceiveAudioData(packet);
		_timeSinceLastTalked = 0f;
		DebugHelper.Dump("VC: RFS", 221, DebugLoggingLevel.High);
	}
}
