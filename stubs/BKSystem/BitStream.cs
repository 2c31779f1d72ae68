// Stand-in for BKSystem.IO.BitStream (bit-level stream library): real bit storage; values are written and read
// least-significant bit first at the bit Position, which advances.
using System;
using System.IO;

namespace BKSystem.IO
{
	public class BitStream
	{
		private byte[] _buffer = new byte[16];
		private long _length;
		private long _position;

		public BitStream() { }

		public BitStream(Stream bits)
		{
			using (var ms = new MemoryStream())
			{
				bits.CopyTo(ms);
				_buffer = ms.ToArray();
				if (_buffer.Length == 0) _buffer = new byte[16];
				_length = ms.Length * 8;
			}
		}

		public long Position
		{
			get { return _position; }
			set
			{
				if (value < 0 || value > _length) throw new ArgumentOutOfRangeException("value");
				_position = value;
			}
		}

		private void WriteBits(ulong value, int count)
		{
			long needBytes = (_position + count + 7) / 8;
			if (needBytes > _buffer.Length) Array.Resize(ref _buffer, (int)Math.Max(needBytes, _buffer.Length * 2L));
			for (int i = 0; i < count; i++, _position++)
			{
				int b = (int)(_position >> 3), bit = (int)(_position & 7);
				if (((value >> i) & 1UL) != 0) _buffer[b] |= (byte)(1 << bit);
				else _buffer[b] &= (byte)~(1 << bit);
			}
			if (_position > _length) _length = _position;
		}

		private int ReadBits(out ulong value, int count)
		{
			value = 0;
			int read = (int)Math.Min(count, _length - _position);
			for (int i = 0; i < read; i++, _position++)
			{
				if ((_buffer[_position >> 3] & (1 << (int)(_position & 7))) != 0) value |= 1UL << i;
			}
			return read;
		}

		public void Write(int bits) { WriteBits((uint)bits, 32); }
		public void Write(short bits) { WriteBits((ushort)bits, 16); }
		public void Write(float bits) { WriteBits((uint)BitConverter.SingleToInt32Bits(bits), 32); }

		public void Write(byte[] bits)
		{
			if (bits == null) throw new ArgumentNullException("bits");
			foreach (byte b in bits) WriteBits(b, 8);
		}

		public int Read(out int bits)
		{
			ulong v;
			int n = ReadBits(out v, 32);
			bits = (int)(uint)v;
			return n;
		}

		public int Read(out short bits)
		{
			ulong v;
			int n = ReadBits(out v, 16);
			bits = (short)(ushort)v;
			return n;
		}

		public int Read(out float bits)
		{
			ulong v;
			int n = ReadBits(out v, 32);
			bits = BitConverter.Int32BitsToSingle((int)(uint)v);
			return n;
		}

		public int Read(byte[] bits)
		{
			if (bits == null) throw new ArgumentNullException("bits");
			int total = 0;
			for (int i = 0; i < bits.Length; i++)
			{
				ulong v;
				int n = ReadBits(out v, 8);
				if (n == 0) break;
				bits[i] = (byte)v;
				total += n;
			}
			return total;
		}

		public byte[] ToByteArray()
		{
			var result = new byte[(_length + 7) / 8];
			Array.Copy(_buffer, result, result.Length);
			return result;
		}
	}
}
