// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): ParadoxNotion.Serialization.JSONSerializer, real polymorphic JSON through Newtonsoft.Json.
// Fields are (de)serialised like Unity does (public fields and [SerializeField] private ones, not readonly or [NonSerialized]); a value whose type
// differs from the declared one carries "$type" (full type name); UnityEngine.Object references are written as indexes into the objectReferences list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ParadoxNotion.Serialization
{
	public static class JSONSerializer
	{
		///Serialises value as type; full gives indented output.
		public static string Serialize(Type type, object value, bool full = false, List<UnityEngine.Object> objectReferences = null) {
			return JsonConvert.SerializeObject(value, type, full ? Formatting.Indented : Formatting.None, Settings(objectReferences ?? new List<UnityEngine.Object>()));
		}

		///Object graphs with shared objects and cycles (graph assets): objects get "$id" and repeats are written as "$ref".
		internal static string SerializeShared(Type type, object value, List<UnityEngine.Object> objectReferences) {
			var settings = Settings(objectReferences);
			settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
			return JsonConvert.SerializeObject(value, type, Formatting.None, settings);
		}

		public static object Deserialize(Type type, string serializedState, List<UnityEngine.Object> objectReferences = null) {
			if (string.IsNullOrEmpty(serializedState)) { return null; }
			var settings = Settings(objectReferences);
			settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects; // resolves "$id"/"$ref" where present
			return JsonConvert.DeserializeObject(serializedState, type, settings);
		}

		public static T Deserialize<T>(string serializedState, List<UnityEngine.Object> objectReferences = null) {
			var result = Deserialize(typeof(T), serializedState, objectReferences);
			return result == null ? default(T) : (T)result;
		}

		static JsonSerializerSettings Settings(List<UnityEngine.Object> objectReferences) {
			return new JsonSerializerSettings {
				TypeNameHandling = TypeNameHandling.Auto,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				ContractResolver = UnityFieldResolver.Instance,
				SerializationBinder = FullNameBinder.Instance,
				Converters = { new ObjectReferenceConverter(objectReferences) },
			};
		}

		///Unity's field rules; types without a parameterless constructor are created uninitialised.
		sealed class UnityFieldResolver : DefaultContractResolver
		{
			public static readonly UnityFieldResolver Instance = new UnityFieldResolver();

			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				var members = new List<MemberInfo>();
				var names = new HashSet<string>();
				for (var t = objectType; t != null && t != typeof(object) && t != typeof(UnityEngine.Object); t = t.BaseType) {
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (f.IsNotSerialized || f.IsInitOnly || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) { continue; }
						if (!f.IsPublic && !f.IsDefined(typeof(UnityEngine.SerializeField), true)) { continue; }
						if (names.Add(f.Name)) { members.Add(f); }
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				var property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType) {
				var contract = base.CreateObjectContract(objectType);
				if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface) {
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				}
				return contract;
			}
		}

		///"$type" holds the full type name without assembly (as authored assets have it); any loaded assembly is searched.
		sealed class FullNameBinder : ISerializationBinder
		{
			public static readonly FullNameBinder Instance = new FullNameBinder();
			static readonly Dictionary<string, Type> Cache = new Dictionary<string, Type>();

			public void BindToName(Type serializedType, out string assemblyName, out string typeName) {
				assemblyName = null;
				typeName = serializedType.FullName;
			}

			public Type BindToType(string assemblyName, string typeName) {
				var key = assemblyName == null ? typeName : typeName + ", " + assemblyName;
				lock (Cache) {
					Type type;
					if (Cache.TryGetValue(key, out type)) { return type; }
					type = Type.GetType(key) ?? Type.GetType(typeName);
					if (type == null) {
						foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
							type = assembly.GetType(typeName);
							if (type != null) { break; }
						}
					}
					if (type == null) { throw new JsonSerializationException("Unknown type in JSON: " + key); }
					Cache[key] = type;
					return type;
				}
			}
		}

		///Writes a UnityEngine.Object as its index in the reference list (adding it), reads it back from there.
		sealed class ObjectReferenceConverter : JsonConverter
		{
			readonly List<UnityEngine.Object> _references;
			public ObjectReferenceConverter(List<UnityEngine.Object> references) { _references = references; }

			public override bool CanConvert(Type objectType) { return typeof(UnityEngine.Object).IsAssignableFrom(objectType); }

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				var obj = value as UnityEngine.Object;
				if (ReferenceEquals(obj, null)) { writer.WriteNull(); return; }
				var index = _references.FindIndex(o => ReferenceEquals(o, obj));
				if (index < 0) { index = _references.Count; _references.Add(obj); }
				writer.WriteValue(index);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
				if (reader.TokenType != JsonToken.Integer) {
					// Null or an unexpected shape: no reference.
					if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray) { reader.Skip(); }
					return null;
				}
				var index = Convert.ToInt32(reader.Value);
				if (_references == null || index < 0 || index >= _references.Count) { return null; }
				var obj = _references[index];
				return objectType.IsInstanceOfType(obj) ? obj : null;
			}
		}
	}
}
