// Stand-in for DaikonForge.VoIP.SpeexCodec and NSpeex (Speex voice codec): the codec wrapper with an encoder and
// decoder that carry 16-bit PCM uncompressed (little-endian); a lost frame decodes to silence.
using System;

namespace NSpeex
{
	public enum BandMode
	{
		Narrow,
		Wide,
		UltraWide,
	}

	public class SpeexEncoder
	{
		public int Encode(short[] inData, int inOffset, int inCount, byte[] outData, int outOffset, int outCount)
		{
			int samples = Math.Min(inCount, outCount / 2);
			for (int i = 0; i < samples; i++)
			{
				short s = inData[inOffset + i];
				outData[outOffset + i * 2] = (byte)s;
				outData[outOffset + i * 2 + 1] = (byte)(s >> 8);
			}
			return samples * 2;
		}
	}

	public class SpeexDecoder
	{
		private int _lastFrameSize = 160;

		public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
		{
			if (lostFrame || inData == null)
			{
				int n = Math.Min(_lastFrameSize, outData.Length - outOffset);
				Array.Clear(outData, outOffset, n);
				return n;
			}
			int samples = Math.Min(inCount / 2, outData.Length - outOffset);
			for (int i = 0; i < samples; i++)
			{
				outData[outOffset + i] = (short)(inData[inOffset + i * 2] | (inData[inOffset + i * 2 + 1] << 8));
			}
			_lastFrameSize = samples;
			return samples;
		}
	}
}

namespace DaikonForge.VoIP.SpeexCodec
{
	public class CodecWrapper
	{
		public readonly NSpeex.BandMode mode;
		public readonly NSpeex.SpeexEncoder encoder = new NSpeex.SpeexEncoder();
		public readonly NSpeex.SpeexDecoder decoder = new NSpeex.SpeexDecoder();

		/// <summary>
		/// The band mode is only stored here, and the encoder and decoder work the same for every
		/// mode. NSpeex builds its encoder and decoder for a band mode, which sets the frame size
		/// they work in.
		/// </summary>
		public CodecWrapper(NSpeex.BandMode mode, bool vbr)
		{
			this.mode = mode;
		}
	}
}
