// Stand-in for uLink.BitStream (uLink networking library): a real byte buffer that values are written to and read back from.
// Format: every value is byte-aligned and little-endian (bool = 1 byte; string and byte[] = Int32 length, -1 for null, then the
// bytes/UTF-8). _bitIndex is the read position and _bitCount the written length, both in BITS (always multiples of 8 here);
// writes append at _bitCount, reads start at _bitIndex and may not pass _bitCount. _data is the backing buffer: it may be
// longer than ByteLength (spare capacity, zero unless reused), and since every value is self-delimiting and read in order,
// bytes past the written ones are never misread.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using UnityEngine;

namespace uLink
{
	public class BitStream
	{
		private byte[] _buffer;

		public int _bitIndex;
		public int _bitCount;
		public int _bitCapacity;

		public int RefCount { get; set; }

		public byte[] _data
		{
			get { return _buffer; }
			set { _buffer = value ?? new byte[0]; _bitCapacity = _buffer.Length * 8; }
		}

		public int ByteLength => (_bitCount + 7) >> 3;

		public int bytesRemaining => (_bitCount - _bitIndex) >> 3;

		public BitStream(bool isTypeSafe) : this(64, isTypeSafe) { }

		public BitStream(int capacityInBytes, bool isTypeSafe)
		{
			_data = new byte[Math.Max(0, capacityInBytes)];
		}

		/// <summary>Reads the given bytes (the array is used as it is, not copied).</summary>
		public BitStream(byte[] data, bool isTypeSafe)
		{
			_data = data;
			_bitCount = _buffer.Length * 8;
		}

		public void Reset()
		{
			_bitIndex = 0;
			_bitCount = 0;
		}

		public void SetState(int bitIndex, int bitCount, bool isTypeSafe)
		{
			_bitIndex = bitIndex;
			_bitCount = bitCount;
		}

		#region raw bytes

		private int Reserve(int bytes)
		{
			int pos = ByteLength;
			int need = pos + bytes;
			if (need * 8 > _bitCapacity || need > _buffer.Length)
			{
				if (need > _buffer.Length)
				{
					var grown = new byte[Math.Max(need, Math.Max(16, _buffer.Length * 2))];
					Buffer.BlockCopy(_buffer, 0, grown, 0, pos);
					_buffer = grown;
				}
				_bitCapacity = _buffer.Length * 8;
			}
			_bitCount = need * 8;
			return pos;
		}

		private int Consume(int bytes)
		{
			int pos = (_bitIndex + 7) >> 3;
			if (bytes < 0 || (pos + bytes) * 8 > _bitCount || pos + bytes > _buffer.Length)
				throw new EndOfStreamException("BitStream: tried to read " + bytes + " bytes at byte " + pos + " of " + ByteLength);
			_bitIndex = (pos + bytes) * 8;
			return pos;
		}

		public void WriteFixed(byte[] value, int offset, int length)
		{
			int pos = Reserve(length);
			Buffer.BlockCopy(value, offset, _buffer, pos, length);
		}

		public void ReadFixed(byte[] value, int offset, int length)
		{
			int pos = Consume(length);
			Buffer.BlockCopy(_buffer, pos, value, offset, length);
		}

		private Span<byte> WriteSpan(int n) { int pos = Reserve(n); return new Span<byte>(_buffer, pos, n); }
		private ReadOnlySpan<byte> ReadSpan(int n) { int pos = Consume(n); return new ReadOnlySpan<byte>(_buffer, pos, n); }

		#endregion

		#region primitives

		public void WriteByte(byte value) { int pos = Reserve(1); _buffer[pos] = value; }
		public byte ReadByte() { int pos = Consume(1); return _buffer[pos]; }
		public void WriteSByte(sbyte value) { WriteByte((byte)value); }
		public sbyte ReadSByte() { return (sbyte)ReadByte(); }
		public void WriteBoolean(bool value) { WriteByte(value ? (byte)1 : (byte)0); }
		public bool ReadBoolean() { return ReadByte() != 0; }
		public void WriteInt16(short value) { BinaryPrimitives.WriteInt16LittleEndian(WriteSpan(2), value); }
		public short ReadInt16() { return BinaryPrimitives.ReadInt16LittleEndian(ReadSpan(2)); }
		public void WriteUInt16(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(WriteSpan(2), value); }
		public ushort ReadUInt16() { return BinaryPrimitives.ReadUInt16LittleEndian(ReadSpan(2)); }
		public void WriteInt32(int value) { BinaryPrimitives.WriteInt32LittleEndian(WriteSpan(4), value); }
		public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(ReadSpan(4)); }
		public void WriteUInt32(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(WriteSpan(4), value); }
		public uint ReadUInt32() { return BinaryPrimitives.ReadUInt32LittleEndian(ReadSpan(4)); }
		public void WriteInt64(long value) { BinaryPrimitives.WriteInt64LittleEndian(WriteSpan(8), value); }
		public long ReadInt64() { return BinaryPrimitives.ReadInt64LittleEndian(ReadSpan(8)); }
		public void WriteUInt64(ulong value) { BinaryPrimitives.WriteUInt64LittleEndian(WriteSpan(8), value); }
		public ulong ReadUInt64() { return BinaryPrimitives.ReadUInt64LittleEndian(ReadSpan(8)); }
		public void WriteSingle(float value) { BinaryPrimitives.WriteSingleLittleEndian(WriteSpan(4), value); }
		public float ReadSingle() { return BinaryPrimitives.ReadSingleLittleEndian(ReadSpan(4)); }
		public void WriteDouble(double value) { BinaryPrimitives.WriteDoubleLittleEndian(WriteSpan(8), value); }
		public double ReadDouble() { return BinaryPrimitives.ReadDoubleLittleEndian(ReadSpan(8)); }

		public void WriteString(string value)
		{
			if (value == null) { WriteInt32(-1); return; }
			int n = Encoding.UTF8.GetByteCount(value);
			WriteInt32(n);
			Encoding.UTF8.GetBytes(value, WriteSpan(n));
		}

		public string ReadString()
		{
			int n = ReadInt32();
			return n < 0 ? null : Encoding.UTF8.GetString(ReadSpan(n));
		}

		public void WriteBytes(byte[] value)
		{
			if (value == null) { WriteInt32(-1); return; }
			WriteInt32(value.Length);
			WriteFixed(value, 0, value.Length);
		}

		public byte[] ReadBytes()
		{
			int n = ReadInt32();
			if (n < 0) return null;
			var result = new byte[n];
			ReadFixed(result, 0, n);
			return result;
		}

		#endregion

		#region Unity value types

		public void WriteVector2(Vector2 value) { WriteSingle(value.x); WriteSingle(value.y); }
		public Vector2 ReadVector2() { float x = ReadSingle(); return new Vector2(x, ReadSingle()); }
		public void WriteVector3(Vector3 value) { WriteSingle(value.x); WriteSingle(value.y); WriteSingle(value.z); }
		public Vector3 ReadVector3() { float x = ReadSingle(), y = ReadSingle(); return new Vector3(x, y, ReadSingle()); }
		public void WriteQuaternion(Quaternion value) { WriteSingle(value.x); WriteSingle(value.y); WriteSingle(value.z); WriteSingle(value.w); }
		public Quaternion ReadQuaternion() { float x = ReadSingle(), y = ReadSingle(), z = ReadSingle(); return new Quaternion(x, y, z, ReadSingle()); }
		public void WriteColor(Color value) { WriteSingle(value.r); WriteSingle(value.g); WriteSingle(value.b); WriteSingle(value.a); }
		public Color ReadColor() { float r = ReadSingle(), g = ReadSingle(), b = ReadSingle(); return new Color(r, g, b, ReadSingle()); }

		#endregion

		#region through the codec registry

		public void Write<T>(T value, params object[] codecOptions)
		{
			BitStreamCodec.FindOrThrow(typeof(T)).serializer(this, value, codecOptions);
		}

		public T Read<T>(params object[] codecOptions)
		{
			return (T)BitStreamCodec.FindOrThrow(typeof(T)).deserializer(this, codecOptions);
		}

		/// <summary>Writes a value by its runtime type (null cannot be written: its type is unknown).</summary>
		public void WriteObject(object value, params object[] codecOptions)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value), "BitStream.WriteObject: a null value has no type to pick a codec by");
			BitStreamCodec.FindOrThrow(value.GetType()).serializer(this, value, codecOptions);
		}

		#endregion
	}
}
