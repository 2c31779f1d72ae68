// Stand-in for Unity's audio API (AudioSource, AudioClip, AudioSettings, Microphone, filters, AudioMixer): settings kept, no sound made.
// No clip here holds samples (no assets load), so a source counts as playing only while it loops or waits for its scheduled start,
// until it is stopped or its scheduled end passes.
using System.Diagnostics;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

	public static class AudioSettings
	{
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		/// <summary>Seconds since start-up, from a monotonic clock.</summary>
		public static double dspTime { get { return _clock.Elapsed.TotalSeconds; } }
	}

	public sealed class AudioClip : Object
	{
		private float[] _data = new float[0];
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; } = 1;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		/// <summary>Copies samples from offsetSamples on, wrapping round the clip.</summary>
		public bool GetData(float[] data, int offsetSamples)
		{
			if (_data.Length == 0) return false;
			for (int i = 0; i < data.Length; i++) data[i] = _data[(offsetSamples * channels + i) % _data.Length];
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private bool _playing;
		private double _startDsp;
		private double? _endDsp;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		/// <summary>Playing from the start (or scheduled) time until the clip's length has passed, or until stopped when looping.</summary>
		public bool isPlaying
		{
			get
			{
				if (!_playing || clip == null) return false;
				if (_endDsp.HasValue && AudioSettings.dspTime >= _endDsp.Value) return false;
				double elapsed = (AudioSettings.dspTime - _startDsp) * Mathf.Abs(pitch);
				return loop || elapsed < clip.length;
			}
		}

		public float time
		{
			get { if (!_playing || clip == null || clip.length <= 0f) return 0f; double t = (AudioSettings.dspTime - _startDsp) * Mathf.Abs(pitch); return (float)(loop ? t % clip.length : System.Math.Min(t, clip.length)); }
			set { _startDsp = AudioSettings.dspTime - value / Mathf.Max(0.0001f, Mathf.Abs(pitch)); }
		}

		public void Play() { _playing = true; _startDsp = AudioSettings.dspTime; _endDsp = null; }
		public void PlayDelayed(float delay) { _playing = true; _startDsp = AudioSettings.dspTime + delay; _endDsp = null; }
		public void PlayScheduled(double time) { _playing = true; _startDsp = time; _endDsp = null; }
		public void SetScheduledEndTime(double time) { _endDsp = time; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { _playing = false; }
		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
	}

	public sealed class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
	}

	/// <summary>A machine without recording devices.</summary>
	public static class Microphone
	{
		public static string[] devices { get { return new string[0]; } }
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) { return null; }
		public static int GetPosition(string deviceName) { return 0; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		public bool SetFloat(string name, float value) { return true; }
	}
}
