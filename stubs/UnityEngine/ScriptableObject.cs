// Stand-in for UnityEngine.ScriptableObject (Unity engine API): data assets created in code; Awake and OnEnable run on creation.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Instances are made by reflection and given serialized defaults, then get Awake and OnEnable.
    /// Destruction sends OnDisable and OnDestroy once.
    /// </summary>
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillSerializedDefaults(so, typeof(ScriptableObject), 0);
            so.name = "";
            EngineLoop.CallMessage(so, "Awake");
            EngineLoop.CallMessage(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            EngineLoop.CallMessage(this, "OnDisable");
            EngineLoop.CallMessage(this, "OnDestroy");
            MarkDestroyed();
        }
    }
}
