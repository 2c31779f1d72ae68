/*
 * Declares concrete, non-generic subclasses of UnityEvent for common argument types, from none
 * (VoidEvent) to two floats. Unity serializes only concrete event types, so these subclasses are
 * what allow such events to be stored as fields and wired up in the inspector. Each one adds no
 * members beyond its UnityEvent base.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class BoolEvent : UnityEvent<bool>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class ColorEvent : UnityEvent<Color>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class FloatEvent : UnityEvent<float>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class FloatFloatEvent : UnityEvent<float, float>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class IntEvent : UnityEvent<int>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class InventoryEvent : UnityEvent<Inventory>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class StringEvent : UnityEvent<string>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class Vector2Event : UnityEvent<Vector2>
{
}

[System.Serializable]
[SDKScriptAttribute(Full = true)]
public class Vector3Event : UnityEvent<Vector3>
{
}

[SDKScriptAttribute(Full = true)]
[System.Serializable]
public class VoidEvent : UnityEvent
{
}
