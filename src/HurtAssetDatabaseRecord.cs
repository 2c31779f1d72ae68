/*
 * Serializable entry for one asset: its object, id, type, name, and proxy and workshop details.
 */
using UnityEngine;
using System;

[System.Serializable]
[SDKScript(Full = true)]
public class HurtAssetDatabaseRecord : ISerializationCallbackReceiver 
{
    public string Guid;
    public UnityEngine.Object Object;
    [NonSerialized]
    public UnityEngine.Object OriginalObject;
    public Type Type;
    public string Name;
    public bool IsProxy;
    public string ProxyWorkshopName = string.Empty;
    public long ProxyWorkshopId;
    public bool IsNetworked;

    [SerializeField]
    string _typeString;
    [NonSerialized]
    public object SortStorage;
    [NonSerialized]
    public string Path;
    public bool WasDuplicate;
    public string ReplacementTarget;
    public string JsonSerialisation;

    /// <summary>
    /// Unity does not serialize System.Type, so the type is kept as its assembly-qualified name.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if(Type != null)
            _typeString = Type.AssemblyQualifiedName;
    }

    public void OnAfterDeserialize()
    {
        if (!string.IsNullOrEmpty(_typeString))
            Type = Type.GetType(_typeString);
        // OriginalObject is not serialized and is reset to the loaded object on each deserialize.
        OriginalObject = Object;
    }
}
