// Stand-in for UnityEngine.Animator and its companions (AnimatorStateInfo, AnimatorTransitionInfo, AnimatorUtility, Avatar, RuntimeAnimatorController, StateMachineBehaviour): parameters and the current state kept, no clips evaluated.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int _hash;
		internal float _normalizedTime;
		public float normalizedTime { get { return _normalizedTime; } }
		/// <summary>
		/// Only the exact name passed to Play matches; Unity's IsName also accepts the state's full
		/// path with its layer prefix.
		/// </summary>
		public bool IsName(string name) { return _hash != 0 && _hash == Animator.StringToHash(name); }
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public int nameHash { get; internal set; }
		public AnimatorControllerParameterType type { get; internal set; }
	}

	public struct AnimatorTransitionInfo
	{
		public float normalizedTime { get { return 0f; } }
	}

	public class RuntimeAnimatorController : Object { }

	public class Avatar : Object { }

	public static class AnimatorUtility
	{
		/// <summary>
		/// Both leave the hierarchy as it is; Unity removes the bone transforms, bar exposed ones,
		/// or restores them.
		/// </summary>
		public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms) { }
		public static void DeoptimizeTransformHierarchy(GameObject go) { }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>No state machine runs here: Play/CrossFade switch the layer's state at once, with no transitions.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
		private readonly HashSet<int> _triggers = new HashSet<int>();
		private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();

		/// <summary>Stable hash of the name (CRC-32 of its UTF-8 bytes).</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return (int)(crc ^ 0xFFFFFFFF);
		}

		/// <summary>No controller asset is read here: the parameters are the ones set so far, each with the kind it was set as.</summary>
		public AnimatorControllerParameter[] parameters
		{
			get
			{
				var list = new List<AnimatorControllerParameter>();
				foreach (var k in _floats.Keys) list.Add(new AnimatorControllerParameter { nameHash = k, type = AnimatorControllerParameterType.Float });
				foreach (var k in _ints.Keys) list.Add(new AnimatorControllerParameter { nameHash = k, type = AnimatorControllerParameterType.Int });
				foreach (var k in _bools.Keys) list.Add(new AnimatorControllerParameter { nameHash = k, type = AnimatorControllerParameterType.Bool });
				foreach (var k in _triggers) list.Add(new AnimatorControllerParameter { nameHash = k, type = AnimatorControllerParameterType.Trigger });
				return list.ToArray();
			}
		}

		public void SetFloat(string name, float value) { _floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { _floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; _floats.TryGetValue(id, out v); return v; }
		public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { _bools[id] = value; }
		public bool GetBool(int id) { bool v; _bools.TryGetValue(id, out v); return v; }
		public void SetInteger(string name, int value) { _ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { _ints[id] = value; }
		public int GetInteger(int id) { int v; _ints.TryGetValue(id, out v); return v; }
		/// <summary>
		/// A trigger stays set until ResetTrigger, as no transition consumes it the way Unity's
		/// state machine does.
		/// </summary>
		public void SetTrigger(string name) { _triggers.Add(StringToHash(name)); }
		public void ResetTrigger(string name) { _triggers.Remove(StringToHash(name)); }
		public void SetLayerWeight(int layerIndex, float weight) { }

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// Layer -1 is stored as layer 0; Unity searches the layers for the state.
			_states[Mathf.Max(layer, 0)] = new AnimatorStateInfo { _hash = stateNameHash, _normalizedTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime };
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { AnimatorStateInfo s; _states.TryGetValue(layerIndex, out s); return s; }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
		/// <summary>
		/// Nothing advances, so normalizedTime stays at the value Play stored, whereas Unity steps
		/// the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
	}
}
