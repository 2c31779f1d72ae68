/*
 * Abstract base for asset types, with an empty OnEnable that subclasses can override.
 */
using ParadoxNotion.Serialization.FullSerializer;

using UnityEngine;

[SDKScript]
public abstract class HurtDataBaseScriptableObject : ScriptableObject
{
    public virtual void OnEnable()
    {
    }
}
