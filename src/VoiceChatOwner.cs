using System;
using System.Linq;
using uLink;
using DaikonForge.VoIP;
using UnityEngine;

/// <summary>
/// The local talker hears its own frames and forwards them to the server.
/// </summary>
[SDKScriptAttribute(Flatten=true)]
public class VoiceChatOwner : VoiceControllerBase
{
	public override bool IsLocal
	{
		get { return true; }
	}

	/// <summary>
	/// Resets frame numbering so a re-instantiated object starts its sequence at 0.
	/// </summary>
	public void OnNetInstantiate()
	{
		nextExpectedIndex = 0;
		nextFrameIndex = 0;
	}

	protected override void OnAudioDataEncoded(VoicePacketWrapper encodedFrame)
	{
		// ask the audio play to buffer the audio data (as the test talker won't be able to take advantage of UDP compression)
		ReceiveAudioData(encodedFrame);

		// send the data off to be played back on other clients
		var bitstream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		// Wire order is UInt64 index, byte frequency, UInt16 length, then the bytes.
		// VoiceChatServer reads in this order.
		bitstream.Stream.WriteUInt64(encodedFrame.Index);
		bitstream.Stream.WriteByte(encodedFrame.Frequency);
		bitstream.Stream.WriteUInt16((ushort) encodedFrame.RawData.Length);
		for (var i = 0; i < encodedFrame.RawData.Length; i++)
		{
			bitstream.Stream.WriteByte(encodedFrame.RawData[i]);
		}
		RPCS("SendToServer", uLink.NetworkPlayer.server, false, bitstream);
	}
}
