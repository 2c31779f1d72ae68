/*
 * Loops the first microphone back to a local player through the voice codec: samples are read from
 * a looping clip in fixed chunks, resampled, split into chunks, converted to 16-bit, encoded, then
 * decoded again (or decoded as lost at a chosen rate) and buffered for playback. Start prepares
 * the codec, player and recording, and Update drains new samples into Resample. Number keys 0 to 5
 * set the simulated loss rate.
 */
using UnityEngine;
using UnityEngine.Networking;
using DaikonForge.VoIP;
using NSpeex;
using DaikonForge.VoIP.SpeexCodec;
using uLink;

[RequireComponent(typeof(UnityAudioPlayer))]
public class MicrophoneTest : HurtMonoBehavior
{
	public FrequencyMode Mode;

	private string _device;
	/// <summary>
	/// Sample offset in the looping clip up to which audio has already been consumed.
	/// </summary>
	private int _prevReadPosition;
	private AudioClip _recordedAudio;
	private int _recordingFrequency;
	private BigArray<float> _resampleBuffer;
	private AudioClip _outClip;
	private UnityAudioPlayer _audioPlayer;

	private CodecWrapper _codecWrapper;

	private ChunkBuffer ChunkBuffer = new ChunkBuffer();

	public int ChunkSize = 640;
	private BigArray<float> _tempOutputArray;

	/// <summary>
	/// Random.value lies in 0 to 1, so the default -1 never drops a frame and 0.1 drops roughly one
	/// in ten.
	/// </summary>
	public float PacketLossAmount = -1;

	public void Awake()
	{
		_audioPlayer = GetComponent<UnityAudioPlayer>();
	}

	public void Start()
	{
		// With no microphone, _recordedAudio stays null and Update returns at once.
		if (Microphone.devices.Length == 0)
			return;

		_codecWrapper = new CodecWrapper(BandMode.Narrow, true);
		_tempOutputArray = new BigArray<float>(1024);

		_audioPlayer.OnNetInstantiate();

		_device = Microphone.devices[0];
		_prevReadPosition = 0;

		_recordingFrequency = AudioUtils.GetFrequency(Mode);

		int min, max;
		Microphone.GetDeviceCaps(_device, out min, out max);
		Debug.Log("Frequency " + _recordingFrequency + " min " + min + " max " + max);
		if (max == 0)
			max = 48000;

		_audioPlayer.SetSampleRate(_recordingFrequency);

		// Records into a looping 5-second clip, so the write position wraps back to 0 and Update
		// must handle that.
		_recordedAudio = Microphone.Start(_device, true, 5, _recordingFrequency);
		if (_recordedAudio == null)
		{
			Debug.LogWarning(string.Format("Failed to start microphone {0}", _device ?? "Default Microphone"));
			return;
		}

		Debug.Log(string.Format("Successfully started microphone {0}", _device ?? "Default Microphone"));
	}

	public void Update()
	{
		if (_recordedAudio == null)
			return;

		var tempArray = new float[ChunkSize];

		if (_resampleBuffer == null)
			_resampleBuffer = new BigArray<float>(ChunkSize);
		Debug.Log("Sample rate " + _recordedAudio.frequency);
		// figure out how many samples to read
		int pos = Microphone.GetPosition(_device);
		// Writer is at least one chunk ahead without wrapping: whole chunks are consumed, and a
		// remainder under ChunkSize waits for a later frame.
		if (pos >= _prevReadPosition + ChunkSize)
		{
			while (pos >= _prevReadPosition + ChunkSize)
			{
				_recordedAudio.GetData(tempArray, _prevReadPosition);
				Resample(tempArray);

				_prevReadPosition += ChunkSize;
			}
		}
		else if (_prevReadPosition > pos)
		{
			// Writer has wrapped, so its distance is measured as if the clip repeated. With 80000
			// samples, ChunkSize 640, read offset 79600 and pos 300: end is 80300, 700 remain, one
			// chunk is taken, the offset becomes 80240, wraps to 240, and the loop stops so the
			// next frame continues in the first branch.
			int end = pos + _recordedAudio.samples;
			int amtToRead = end - _prevReadPosition;
			while (amtToRead >= ChunkSize)
			{
				_recordedAudio.GetData(tempArray, _prevReadPosition);
				Resample(tempArray);

				_prevReadPosition += ChunkSize;
				if (_prevReadPosition >= _recordedAudio.samples)
				{
					_prevReadPosition -= _recordedAudio.samples;
					break;
				}

				end = pos + _recordedAudio.samples;
				amtToRead = end - _prevReadPosition;
			}
		}

		#region Packet Loss Debug Stuff

		if (Input.GetKeyDown(KeyCode.Alpha1))
			PacketLossAmount = .1f;
		if (Input.GetKeyDown(KeyCode.Alpha0))
			PacketLossAmount = 0;
		if (Input.GetKeyDown(KeyCode.Alpha2))
			PacketLossAmount = .20f;
		if (Input.GetKeyDown(KeyCode.Alpha3))
			PacketLossAmount = .30f;
		if (Input.GetKeyDown(KeyCode.Alpha4))
			PacketLossAmount = .40f;
		if (Input.GetKeyDown(KeyCode.Alpha5))
			PacketLossAmount = .50f;
		#endregion
	}

	private void Resample(float[] tempArray)
	{
		int samples = 640;

		_resampleBuffer.Resize(samples);
		_resampleBuffer.CopyFrom(tempArray, 0, 0, samples * sizeof(float));

		AudioUtils.Resample(_resampleBuffer, _recordedAudio.frequency, _recordingFrequency);

		ChunkBuffer.AddSamples(_resampleBuffer);
			
		var chunkTempArray = TempArray<float>.Obtain(samples);
		while (true)
		{
			// Runs until ChunkBuffer has no full chunk left; the pooled chunk array is released
			// only on this exit.
			if (!ChunkBuffer.RetrieveChunk(chunkTempArray))
			{
				TempArray<float>.Release(chunkTempArray);
				break;
			}

			// convert to 16 bit values
			var convertedArray = TempArray<short>.Obtain(samples);
			for (var i = 0; i < samples; i++)
			{
				// Scales to the 16-bit range; 0.5 gives 16383.5, truncated to 16383.
				var newValue = chunkTempArray[i] * 32767;
				convertedArray[i] = (short)newValue;
			}

			var dataBufferCompressed = TempArray<byte>.Obtain(samples * 2);
			int numEncodedBytes = _codecWrapper.encoder.Encode(convertedArray, 0, samples, dataBufferCompressed, 0, dataBufferCompressed.Length);

			var decodedArray = TempArray<short>.Obtain(samples * 4);
			int amount;
			// A lost frame calls the decoder with no data and the lost flag set.
			if (Random.value > PacketLossAmount)
			{
				amount = _codecWrapper.decoder.Decode(dataBufferCompressed, 0, numEncodedBytes, decodedArray, 0, false);
			}
			else
			{
				amount = _codecWrapper.decoder.Decode((byte[])null, 0, 0, decodedArray, 0, true);
			}

			if (_tempOutputArray.Length != amount)
				_tempOutputArray.Resize(amount);
			for (int i = 0; i < amount; i++)
			{
				float n = decodedArray[i];
				n /= 32767;
				_tempOutputArray[i] = n;
			}
			TempArray<short>.Release(decodedArray);
			TempArray<short>.Release(convertedArray);
			TempArray<byte>.Release(dataBufferCompressed);
		}

		_audioPlayer.BufferAudio(_tempOutputArray);
	}

	private void ResampleDirect(float[] tempArray)
	{
		int samples = tempArray.Length;

		_resampleBuffer.Resize(samples);
		_resampleBuffer.CopyFrom(tempArray, 0, 0, samples * sizeof(float));

		AudioUtils.Resample(_resampleBuffer, _recordedAudio.frequency, _recordingFrequency);

		_audioPlayer.SetSampleRate(_recordingFrequency);
		_audioPlayer.BufferAudio(_resampleBuffer);
	}
}
