// Stand-in for DaikonForge VoIP (voice chat library): the voice controller base that the game's voice components
// derive from (on the game's network behaviour base), packet wrapper and audio helpers; received packets are
// sequenced, nothing is played.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaikonForge.VoIP
{
	public struct VoicePacketWrapper
	{
		public ulong Index;
		public byte Frequency;
		public byte[] RawData;

		public VoicePacketWrapper(ulong index, byte frequency, byte[] rawData)
		{
			Index = index;
			Frequency = frequency;
			RawData = rawData;
		}
	}

	public abstract class VoiceControllerBase : HurtMonoBehavior
	{
		protected ulong nextExpectedIndex;
		protected ulong nextFrameIndex;

		public abstract bool IsLocal { get; }

		protected virtual void Awake()
		{
		}

		// Called with each locally encoded frame; there is no microphone here, so it is never called by the stand-in.
		protected virtual void OnAudioDataEncoded(VoicePacketWrapper encodedFrame)
		{
		}

		public void ReceiveAudioData(VoicePacketWrapper packet)
		{
			if (packet.Index < nextExpectedIndex)
			{
				return;
			}
			nextExpectedIndex = packet.Index + 1;
		}
	}

	public static class AudioUtils
	{
		public static int GetFrequency(FrequencyMode mode)
		{
			switch (mode)
			{
				case FrequencyMode.Narrow: return 8000;
				case FrequencyMode.Wide: return 16000;
				default: return 32000;
			}
		}

		// Linear-interpolation resample in place.
		public static void Resample(BigArray<float> samples, int oldFrequency, int newFrequency)
		{
			if (oldFrequency == newFrequency || samples.Length == 0 || oldFrequency <= 0 || newFrequency <= 0)
			{
				return;
			}
			var source = new float[samples.Length];
			for (int i = 0; i < source.Length; i++) source[i] = samples[i];
			int newLength = (int)Math.Max(1L, (long)source.Length * newFrequency / oldFrequency);
			samples.Resize(newLength);
			double step = (double)oldFrequency / newFrequency;
			for (int i = 0; i < newLength; i++)
			{
				double pos = i * step;
				int i0 = Math.Min((int)pos, source.Length - 1);
				int i1 = Math.Min(i0 + 1, source.Length - 1);
				float t = (float)(pos - i0);
				samples[i] = source[i0] + (source[i1] - source[i0]) * t;
			}
		}
	}

	public class BigArray<T>
	{
		private T[] _items;

		public BigArray(int length) { _items = new T[length]; }

		public int Length { get { return _items.Length; } }

		public T this[int index]
		{
			get { return _items[index]; }
			set { _items[index] = value; }
		}

		public void Resize(int newLength) { Array.Resize(ref _items, newLength); }

		// Offsets are element indices; count is in bytes, as Buffer.BlockCopy takes it.
		public void CopyFrom(Array source, int sourceIndex, int destinationIndex, int count)
		{
			int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			Buffer.BlockCopy(source, sourceIndex * size, _items, destinationIndex * size, count);
		}

	}

	public static class TempArray<T>
	{
		private static readonly Dictionary<int, Stack<T[]>> _pool = new Dictionary<int, Stack<T[]>>();

		public static T[] Obtain(int length)
		{
			lock (_pool)
			{
				Stack<T[]> stack;
				if (_pool.TryGetValue(length, out stack) && stack.Count > 0) return stack.Pop();
			}
			return new T[length];
		}

		public static void Release(T[] array)
		{
			if (array == null) return;
			lock (_pool)
			{
				Stack<T[]> stack;
				if (!_pool.TryGetValue(array.Length, out stack)) _pool[array.Length] = stack = new Stack<T[]>();
				stack.Push(array);
			}
		}
	}

	// Collects samples and hands them out in chunks of the requested size.
	public class ChunkBuffer
	{
		private readonly List<float> _samples = new List<float>();

		public void AddSamples(BigArray<float> samples)
		{
			for (int i = 0; i < samples.Length; i++) _samples.Add(samples[i]);
		}

		public bool RetrieveChunk(float[] chunk)
		{
			if (_samples.Count < chunk.Length)
			{
				return false;
			}
			_samples.CopyTo(0, chunk, 0, chunk.Length);
			_samples.RemoveRange(0, chunk.Length);
			return true;
		}
	}

	// Playback component: there is no audio output, so nothing is buffered.
	public class UnityAudioPlayer : MonoBehaviour
	{
		public void SetSampleRate(int rate) { }
		public void BufferAudio(BigArray<float> samples) { }
		public void OnNetInstantiate() { }
	}
}
