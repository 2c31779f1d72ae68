// Stand-in for UnityEngine.Object (Unity engine API): base of engine objects, with a live-object registry, Unity's null rule, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int _nextId;
        internal static readonly List<Object> Registry = new List<Object>();
        static int _deadInRegistry;
        internal static readonly object RegistryLock = new object();

        int _instanceId;
        string _name = "";
        internal bool _destroyed;
        internal bool _destroyPending;
        internal bool _dontDestroyOnLoad;

        public Object()
        {
            lock (RegistryLock) {
                _instanceId = ++_nextId;
                Registry.Add(this);
            }
        }

        internal void RegisterUninitialized()
        {
            lock (RegistryLock) {
                _instanceId = ++_nextId;
                Registry.Add(this);
            }
            _destroyed = false;
            _destroyPending = false;
            _name = "";
        }

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return _instanceId; }
        public override int GetHashCode() { return _instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal void MarkDestroyed()
        {
            if (_destroyed) return;
            _destroyed = true;
            lock (RegistryLock) {
                if (++_deadInRegistry > 256 && _deadInRegistry > Registry.Count / 2) {
                    Registry.RemoveAll(o => o._destroyed);
                    _deadInRegistry = 0;
                }
            }
        }

        internal static List<Object> LiveSnapshot()
        {
            lock (RegistryLock) {
                var list = new List<Object>(Registry.Count);
                foreach (var o in Registry) if (!o._destroyed) list.Add(o);
                return list;
            }
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an && bn) return true;
            if (an || bn) return false;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && _destroyed;
        }

        #region Destroy
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object;
        /// Unity refuses to destroy an asset unless this is true and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }

        internal virtual void DestroyNow() { MarkDestroyed(); }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            // A child object, or a component on one, flags its hierarchy's root here without any
            // warning; Unity applies DontDestroyOnLoad only to root objects and warns for others.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
            target._dontDestroyOnLoad = true;
        }
        #endregion

        #region Find
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in LiveSnapshot()) if (Matches(o, type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return LiveSnapshot().Where(o => Matches(o, type, includeInactive)).ToArray();
        }

        static bool Matches(Object o, Type type, bool includeInactive)
        {
            if (!type.IsInstanceOfType(o)) return false;
            if (includeInactive) return true;
            if (o is GameObject g) return g.activeInHierarchy;
            if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy;
            return true;
        }
        #endregion

        #region Instantiate
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        #endregion
    }
}
