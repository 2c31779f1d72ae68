// Stand-in for uLink.BitStreamCodec (uLink networking library): the registry of per-type writers/readers that
// BitStream.Write<T>/Read<T>/WriteObject and the game's RPC parameter reader use, the same codec for both directions.
// Built in: the primitives, string, byte[], System.Version, the Unity value types, BitStream (as the rest of the payload);
// made on first use: enums (as their underlying type), T[] and T? of any codec type, and [Serializable] structs/classes
// (their instance fields in declaration order; a class writes a Boolean "not null" first).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace uLink
{
	public enum BitStreamTypeCode : byte { }

	public enum SerializationType { }

	public class BitStreamCodec
	{
		public delegate object Deserializer(BitStream stream, params object[] codecOptions);

		public delegate void Serializer(BitStream stream, object value, params object[] codecOptions);

		public readonly Deserializer deserializer;
		public readonly Serializer serializer;

		private static readonly object _lock = new object();
		private static readonly Dictionary<Type, BitStreamCodec> _codecs = new Dictionary<Type, BitStreamCodec>();

		public BitStreamCodec(Deserializer deserializer, Serializer serializer)
		{
			this.deserializer = deserializer;
			this.serializer = serializer;
		}

		static BitStreamCodec()
		{
			Add<byte>(s => s.ReadByte(), (s, v) => s.WriteByte(v));
			Add<sbyte>(s => s.ReadSByte(), (s, v) => s.WriteSByte(v));
			Add<bool>(s => s.ReadBoolean(), (s, v) => s.WriteBoolean(v));
			Add<short>(s => s.ReadInt16(), (s, v) => s.WriteInt16(v));
			Add<ushort>(s => s.ReadUInt16(), (s, v) => s.WriteUInt16(v));
			Add<int>(s => s.ReadInt32(), (s, v) => s.WriteInt32(v));
			Add<uint>(s => s.ReadUInt32(), (s, v) => s.WriteUInt32(v));
			Add<long>(s => s.ReadInt64(), (s, v) => s.WriteInt64(v));
			Add<ulong>(s => s.ReadUInt64(), (s, v) => s.WriteUInt64(v));
			Add<float>(s => s.ReadSingle(), (s, v) => s.WriteSingle(v));
			Add<double>(s => s.ReadDouble(), (s, v) => s.WriteDouble(v));
			Add<char>(s => (char)s.ReadUInt16(), (s, v) => s.WriteUInt16(v));
			Add<string>(s => s.ReadString(), (s, v) => s.WriteString(v));
			Add<byte[]>(s => s.ReadBytes(), (s, v) => s.WriteBytes(v));
			Add<Vector2>(s => s.ReadVector2(), (s, v) => s.WriteVector2(v));
			Add<Vector3>(s => s.ReadVector3(), (s, v) => s.WriteVector3(v));
			Add<Quaternion>(s => s.ReadQuaternion(), (s, v) => s.WriteQuaternion(v));
			Add<Color>(s => s.ReadColor(), (s, v) => s.WriteColor(v));
			Add<Color32>(s => new Color32(s.ReadByte(), s.ReadByte(), s.ReadByte(), s.ReadByte()),
				(s, v) => { s.WriteByte(v.r); s.WriteByte(v.g); s.WriteByte(v.b); s.WriteByte(v.a); });
			Add<Version>(s => ReadVersion(s), (s, v) =>
			{
				s.WriteBoolean(v != null);
				if (v == null) return;
				s.WriteInt32(v.Major); s.WriteInt32(v.Minor); s.WriteInt32(v.Build); s.WriteInt32(v.Revision);
			});
			// A BitStream argument carries the rest of the payload: written raw, read as everything still unread.
			Add<BitStream>(s =>
			{
				var rest = new byte[Math.Max(0, s.bytesRemaining)];
				s.ReadFixed(rest, 0, rest.Length);
				return new BitStream(rest, false);
			}, (s, v) => s.WriteFixed(v._data, 0, v.ByteLength));
		}

		private static Version ReadVersion(BitStream s)
		{
			if (!s.ReadBoolean()) return null;
			int major = s.ReadInt32(), minor = s.ReadInt32(), build = s.ReadInt32(), revision = s.ReadInt32();
			return build < 0 ? new Version(major, minor) : revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);
		}

		private static void Add<T>(Func<BitStream, T> read, Action<BitStream, T> write)
		{
			_codecs[typeof(T)] = new BitStreamCodec((s, o) => read(s), (s, v, o) => write(s, (T)v));
		}

		/// <summary>Registers the codec for T and, for value types, T? (a Boolean "has value" first); T[] is made on demand.</summary>
		public static void AddAndMakeNullableAndArray<T>(Deserializer deserializer, Serializer serializer, BitStreamTypeCode typeCode, bool replaceExisting)
		{
			lock (_lock)
			{
				if (!replaceExisting && _codecs.ContainsKey(typeof(T))) return;
				_codecs[typeof(T)] = new BitStreamCodec(deserializer, serializer);
				_codecs.Remove(typeof(T[]));
				if (typeof(T).IsValueType) _codecs.Remove(typeof(Nullable<>).MakeGenericType(typeof(T)));
			}
		}

		public static BitStreamCodec Find(RuntimeTypeHandle typeHandle)
		{
			return Find(Type.GetTypeFromHandle(typeHandle));
		}

		/// <summary>The codec for the type, or null when the type can't be written.</summary>
		public static BitStreamCodec Find(Type type)
		{
			lock (_lock)
			{
				if (_codecs.TryGetValue(type, out var codec)) return codec;
				codec = Make(type);
				if (codec != null) _codecs[type] = codec;
				return codec;
			}
		}

		internal static BitStreamCodec FindOrThrow(Type type)
		{
			return Find(type) ?? throw new ArgumentException("uLink.BitStreamCodec: no codec for type " + type.FullName);
		}

		private static BitStreamCodec Make(Type type)
		{
			if (type.IsEnum)
			{
				var inner = Find(Enum.GetUnderlyingType(type));
				return new BitStreamCodec((s, o) => Enum.ToObject(type, inner.deserializer(s, o)),
					(s, v, o) => inner.serializer(s, Convert.ChangeType(v, Enum.GetUnderlyingType(type)), o));
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				var elementType = type.GetElementType();
				if (Find(elementType) == null) return null;
				return new BitStreamCodec((s, o) =>
				{
					int n = s.ReadInt32();
					if (n < 0) return null;
					var element = Find(elementType);
					var array = Array.CreateInstance(elementType, n);
					for (int i = 0; i < n; i++) array.SetValue(element.deserializer(s, o), i);
					return array;
				}, (s, v, o) =>
				{
					var array = (Array)v;
					s.WriteInt32(array == null ? -1 : array.Length);
					if (array == null) return;
					var element = Find(elementType);
					foreach (var item in array) element.serializer(s, item, o);
				});
			}
			var nullableOf = Nullable.GetUnderlyingType(type);
			if (nullableOf != null)
			{
				if (Find(nullableOf) == null) return null;
				return new BitStreamCodec((s, o) => s.ReadBoolean() ? Find(nullableOf).deserializer(s, o) : null,
					(s, v, o) => { s.WriteBoolean(v != null); if (v != null) Find(nullableOf).serializer(s, v, o); });
			}
			if ((type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsAbstract && !type.IsInterface && !type.IsGenericTypeDefinition && !type.IsPointer)
				return MakeFieldCodec(type);
			return null;
		}

		private static BitStreamCodec MakeFieldCodec(Type type)
		{
			var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(f => !f.IsNotSerialized).OrderBy(f => f.MetadataToken).ToArray();
			bool isClass = !type.IsValueType;
			return new BitStreamCodec((s, o) =>
			{
				if (isClass && !s.ReadBoolean()) return null;
				object value = isClass ? Activator.CreateInstance(type, true) : Activator.CreateInstance(type);
				foreach (var f in fields) f.SetValue(value, FindOrThrow(f.FieldType).deserializer(s, o));
				return value;
			}, (s, v, o) =>
			{
				if (isClass) { s.WriteBoolean(v != null); if (v == null) return; }
				foreach (var f in fields) FindOrThrow(f.FieldType).serializer(s, f.GetValue(v), o);
			});
		}
	}
}
