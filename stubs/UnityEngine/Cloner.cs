// Stand-in for Unity's object cloning behind Object.Instantiate (Unity engine API): copies a hierarchy and its serialized fields, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> _serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> _all = new Dictionary<Type, FieldInfo[]>();

        sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(new RefComparer());
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null) {
                var copy = CloneAsset(original, map);
                return copy;
            }

            var root = BuildHierarchy(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map)) {
                if (pair.Key is Component sc && !(sc is Transform)) CopyComponent(sc, (Component)pair.Value, map);
            }
            var rt = root._transform;
            var st = srcRoot._transform;
            if (position.HasValue) {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            } else if (parent != null) {
                if (worldSpace) { rt.SetParent(parent, false); rt.position = st.position; rt.rotation = st.rotation; }
                else rt.SetParent(parent, false);
            }
            root._activeSelf = srcRoot._activeSelf;
            if (root.activeInHierarchy) EngineLoop.HierarchyActivationChanged(root, true);
            return original is GameObject ? root : map[original];
        }

        static GameObject BuildHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var g = src._transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            g._activeSelf = false;
            g.tag = src.tag; g.layer = src.layer; g.isStatic = src.isStatic; g.hideFlags = src.hideFlags;
            map[src] = g;
            map[src._transform] = g._transform;
            g._transform.CopyLocalFrom(src._transform);
            if (src._transform is RectTransform srt) ((RectTransform)g._transform).CopyRectFrom(srt);
            foreach (var c in src._components) {
                if (c is Transform || c._destroyed) continue;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (MissingMethodException) { nc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType()); }
                g.AttachComponent(nc);
                if (c is Behaviour b) ((Behaviour)nc)._enabled = b._enabled;
                nc.hideFlags = c.hideFlags;
                map[c] = nc;
            }
            foreach (var ch in src._transform._children) {
                var cg = BuildHierarchy(ch._gameObject, map);
                cg._activeSelf = ch._gameObject._activeSelf;
                cg._transform._parent = g._transform;
                g._transform._children.Add(cg._transform);
            }
            return g;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool script = src is MonoBehaviour;
            if (script && src is ISerializationCallbackReceiver sr) { try { sr.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e); } }
            CopyFields(src, dst, script ? typeof(MonoBehaviour) : typeof(Component), script, map, 0);
            if (script && dst is ISerializationCallbackReceiver dr) { try { dr.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); } }
        }

        static Object CloneAsset(Object original, Dictionary<Object, Object> map)
        {
            var t = original.GetType();
            Object copy;
            bool so = original is ScriptableObject;
            try { copy = (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = (Object)RuntimeHelpers.GetUninitializedObject(t); copy.RegisterUninitialized(); }
            map[original] = copy;
            if (so && original is ISerializationCallbackReceiver sr) { try { sr.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e); } }
            CopyFields(original, copy, so ? typeof(ScriptableObject) : typeof(Object), so, map, 0);
            copy.name = original.name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            if (so) {
                if (copy is ISerializationCallbackReceiver dr) { try { dr.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); } }
                EngineLoop.CallMessage(copy, "Awake");
                EngineLoop.CallMessage(copy, "OnEnable");
            }
            return copy;
        }

        static FieldInfo[] GetFields(Type t, Type stop, bool serializedOnly)
        {
            var cache = serializedOnly ? _serialized : _all;
            lock (cache) {
                FieldInfo[] fs;
                if (cache.TryGetValue(t, out fs)) return fs;
                var list = new List<FieldInfo>();
                for (var x = t; x != null && x != stop && x != typeof(object); x = x.BaseType) {
                    foreach (var f in x.GetFields(Fields)) {
                        if (f.IsLiteral || f.IsInitOnly && serializedOnly) continue;
                        if (serializedOnly && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType, true))) continue;
                        if (f.IsInitOnly) continue;
                        list.Add(f);
                    }
                }
                fs = list.ToArray();
                cache[t] = fs;
                return fs;
            }
        }

        static bool IsSerializable(Type t, bool allowCollections)
        {
            // Any value type passes here, while Unity serializes a custom struct only when it is
            // marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return !t.IsPointer;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollections && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollections && IsSerializable(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Type stop, bool serializedOnly, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in GetFields(src.GetType(), stop, serializedOnly)) {
                var v = f.GetValue(src);
                f.SetValue(dst, serializedOnly ? CopyValue(v, map, depth) : ShallowValue(v, map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a) {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            // Nested serializable objects are copied only below depth 7 here, and deeper ones are
            // shared with the original, whereas Unity's serializer limit is 10 levels.
            if (depth >= 7 || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, copy, typeof(object), true, map, depth + 1);
            return copy;
        }

        // Unity's serializer leaves no serialized field null: strings, arrays, lists and [Serializable] classes
        // (UnityEvents among them) are made when a script or asset is created.
        internal static void FillSerializedDefaults(object obj, Type stop, int depth)
        {
            foreach (var f in GetFields(obj.GetType(), stop, true)) {
                if (f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (typeof(Object).IsAssignableFrom(t) || depth >= 7) continue;
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (!t.IsValueType) {
                    try { v = Activator.CreateInstance(t, true); } catch (MissingMethodException) { continue; }
                    FillSerializedDefaults(v, typeof(object), depth + 1);
                }
                if (v != null) f.SetValue(obj, v);
            }
        }

        static object ShallowValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            if (v is Array a) return a.Clone();
            var t = v.GetType();
            if (t.IsGenericType) {
                var d = t.GetGenericTypeDefinition();
                if (d == typeof(List<>) || d == typeof(Dictionary<,>) || d == typeof(HashSet<>))
                    return Activator.CreateInstance(t, v);
            }
            return v;
        }
    }
}
