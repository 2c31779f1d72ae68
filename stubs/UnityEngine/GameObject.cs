// Stand-in for UnityEngine.GameObject (Unity engine API): a named, taggable node holding a Transform and components; activation drives the lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => t == typeof(RectTransform));
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        /// <summary>
        /// Any int is stored in this stub; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted here, and null becomes Untagged; Unity throws when the tag is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return _tag == tag; }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.HierarchyActivationChanged(this, now);
        }

        #region Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
                Debug.LogError("AddComponent: cannot add " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform)) return ReplaceTransformWithRect();
                return componentType.IsInstanceOfType(_transform) ? _transform : null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is MonoBehaviour) Cloner.FillSerializedDefaults(c, typeof(MonoBehaviour), 0);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.AwakeAndEnable(mb);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
        }

        RectTransform ReplaceTransformWithRect()
        {
            var old = _transform;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt.CopyLocalFrom(old);
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var ch in old._children) { ch._parent = rt; rt._children.Add(ch); }
            old._children.Clear();
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
            old.MarkDestroyed();
            return rt;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + name + "'."); return; }
            if (c is MonoBehaviour mb) EngineLoop.TeardownBehaviour(mb);
            _components.Remove(c);
            c.MarkDestroyed();
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t && !c._destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (type.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in _components) if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0) {
                var g = stack.Pop();
                yield return g;
                var ch = g._transform._children;
                for (int i = ch.Count - 1; i >= 0; i--)
                    if (includeInactive || ch[i]._gameObject._activeSelf) stack.Push(ch[i]._gameObject);
            }
        }
        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t._parent)
                if (includeInactive || t._gameObject.activeInHierarchy) yield return t._gameObject;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var g in SelfAndAncestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
        #endregion

        #region Messages
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static bool Deliver(GameObject g, string methodName, object value)
        {
            bool any = false;
            foreach (var c in g._components.ToArray()) {
                if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                MethodInfo m = MonoBehaviour.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                try { m.Invoke(c, ps.Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            }
            return any;
        }
        #endregion

        #region Find

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // Components are added only where this stub's assembly defines a type of that name,
            // and no mesh or material is assigned. In Unity, the MeshFilter gets the built-in
            // primitive mesh and the renderer gets the default material.
            foreach (var n in new[] { "MeshFilter", "MeshRenderer",
                type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider"
                : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider" }) {
                var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) g.AddComponent(t);
            }
            return g;
        }
        #endregion

        internal override void DestroyNow() { EngineLoop.DestroyGameObject(this); }
    }
}
