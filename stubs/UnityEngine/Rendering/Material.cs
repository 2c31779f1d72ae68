// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader (Unity engine API): property values kept by name/id, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Named property store shared by Material and MaterialPropertyBlock.</summary>
	public class ShaderPropertyStore
	{
		internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();
		internal T Get<T>(int id) { object v; return Values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
		internal void Set(int id, object v) { Values[id] = v; }
	}

	public class Material : Object
	{
		private readonly ShaderPropertyStore _props = new ShaderPropertyStore();
		private int _renderQueue = -1;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name; _renderQueue = source._renderQueue; enableInstancing = source.enableInstancing;
			foreach (var kv in source._props.Values) _props.Values[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }
		public bool enableInstancing { get; set; }
		/// <summary>
		/// A material whose queue was never set reads -1 here, whereas Unity's getter reports the
		/// shader's queue in that case.
		/// </summary>
		public int renderQueue { get { return _renderQueue; } set { _renderQueue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetFloat(string name, float value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetColor(string name, Color value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { _props.Set(nameID, value); }
		public Color GetColor(string name) { return _props.Get<Color>(Shader.PropertyToID(name)); }
		public void SetVector(string name, Vector4 value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { _props.Set(nameID, value); }
		public void SetTexture(string name, Texture value) { _props.Set(Shader.PropertyToID(name), value); }
		/// <summary>
		/// The keyword is dropped in this stub, whereas Unity enables it on the material.
		/// </summary>
		public void EnableKeyword(string keyword) { }
	}

	public sealed class MaterialPropertyBlock
	{
		private readonly ShaderPropertyStore _props = new ShaderPropertyStore();
		public void Clear() { _props.Values.Clear(); }
		public void SetFloat(string name, float value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetColor(string name, Color value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetVector(string name, Vector4 value) { _props.Set(Shader.PropertyToID(name), value); }
		public void SetTexture(string name, Texture value) { _props.Set(Shader.PropertyToID(name), value); }
		internal void CopyFrom(MaterialPropertyBlock other) { _props.Values.Clear(); foreach (var kv in other._props.Values) _props.Values[kv.Key] = kv.Value; }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		/// <summary>Returns the shader object of that name (one per name); no shader sources exist here.</summary>
		public static Shader Find(string name)
		{
			// Any name gives a shader here, whereas Unity's Shader.Find returns null when no
			// shader of that name exists.
			Shader s;
			if (!_shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; _shaders[name] = s; }
			return s;
		}

		/// <summary>Stable id per property name for the whole run (ids counted from 1 in order of first use).</summary>
		public static int PropertyToID(string name)
		{
			lock (_ids) { int id; if (!_ids.TryGetValue(name, out id)) { id = _ids.Count + 1; _ids[name] = id; } return id; }
		}

		// Nothing draws, so global shader values have no reader.
		public static void SetGlobalFloat(string name, float value) { }
		public static void SetGlobalVector(string name, Vector4 value) { }
		/// <summary>
		/// Ignored in this stub, whereas Unity enables the keyword globally for all shaders.
		/// </summary>
		public static void EnableKeyword(string keyword) { }
		public static void WarmupAllShaders() { }
	}
}
