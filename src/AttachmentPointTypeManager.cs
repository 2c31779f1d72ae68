using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[SDKScript(Full = true)]
public static class AttachmentPointTypeManager
{
    public const string REMOVAL_POINT = "RemovalPoint";

    private static readonly SymmetricDictionary<ushort, string> _typeIDMapping;

    /// <summary>
    /// Integral types, used to check if we want to remove a type at runtime.
    /// </summary>
    private readonly static HashSet<string> _integralTypeKeys;
    /// <summary>
    /// Custom types, all keys are in type mapping.
    /// </summary>
    private readonly static HashSet<string> _customTypeKeys;

    /// <summary>
    /// The built-in enum names take ids 0 to n-1 in declaration order.
    /// </summary>
    static AttachmentPointTypeManager()
    {
        _customTypeKeys = new HashSet<string>();
        _integralTypeKeys = new HashSet<string>();
        _typeIDMapping = new SymmetricDictionary<ushort, string>();

        string[] values = Enum.GetNames(typeof(EStructureAttachmentPointType));
        for (ushort i = 0; i != values.Length; ++i)
        {
            _typeIDMapping.Add(i, values[i]);
            _integralTypeKeys.Add(values[i]);
        }
        Load();
    }

    public static string Get(ushort id)
    {
        return _typeIDMapping[id];
    }

    public static ushort Get(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            // An empty or null name maps to the "Disabled" type.
            return _typeIDMapping["Disabled"];
        }
        return _typeIDMapping[name];
    }

    public static SymmetricDictionary<ushort, string> GetBase()
    {
        return _typeIDMapping;
    }

    /// <summary>
    /// The new id is one more than the highest id in use, and is the returned value.
    /// Duplicate keys are not checked here.
    /// </summary>
    public static ushort AddNewTypeEditor(string typeKey, bool save)
    {
        ushort id = NextId();
        _typeIDMapping.Add(id, typeKey);
        if (save)
        {
            Save();
        }
        _customTypeKeys.Add(typeKey);
        return id;
    }

    private static ushort NextId()
    {
        ushort next = 0;
        var enumerator = _typeIDMapping.GetFirstEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Key >= next)
            {
                next = (ushort)(enumerator.Current.Key + 1);
            }
        }
        return next;
    }

    /// <summary>
    /// Adding an existing key returns that key's id instead of adding a second entry. As in
    /// AddNewTypeEditor, a new key returns the id it was given.
    /// </summary>
    public static ushort AddNewType(string typeKey)
    {
        if (_typeIDMapping.Contains(typeKey))
        {
            UnityEngine.Debug.Log(string.Format("Duplicate custom type {0}", typeKey));
            return _typeIDMapping[typeKey];
        }

        UnityEngine.Debug.Log(string.Format("Added custom type {0}", typeKey));
        // Ids follow the highest id in use, so a new id never equals one still in use.
        ushort id = NextId();
        _typeIDMapping.Add(id, typeKey);
        _customTypeKeys.Add(typeKey);
        return id;
    }

    public static bool IsInbuiltType(string key)
    {
        return _integralTypeKeys.Contains(key);
    }

    public static HashSet<string> GetCustomTypesHashSet()
    {
        return _customTypeKeys;
    }

    public static List<string> GetCustomTypes()
    {
        return _customTypeKeys.ToList();
    }

    public static void ClearCustomTypes()
    {
        foreach (string typeKey in _customTypeKeys)
        {
            _typeIDMapping.Remove(typeKey);
        }
        _customTypeKeys.Clear();
    }

    /// <summary>
    /// Renaming removes the old key, which saves immediately, and then adds the new key under a
    /// fresh id without saving again.
    /// </summary>
    public static void RenameType(string oldName, string newName)
    {
        if (_integralTypeKeys.Contains(oldName))
        {
            UnityEngine.Debug.LogError("Cannot rename integral type!");
            return;
        }
        if (!_customTypeKeys.Contains(oldName))
        {
            UnityEngine.Debug.LogError("Type did not exist!");
            return;
        }
        RemoveType(oldName);
        AddNewType(newName);
    }

    /// <summary>
    /// Removes a custom type, will perform a save on completion.
    /// </summary>
    /// <param name="customType"></param>
    public static void RemoveType(string customType)
    {
        if (_integralTypeKeys.Contains(customType))
        {
            UnityEngine.Debug.LogError("Cannot remove integral type!");
            return;
        }
        if (!_customTypeKeys.Contains(customType))
        {
            UnityEngine.Debug.LogError("Type did not exist!");
            return;
        }
        _customTypeKeys.Remove(customType);
        _typeIDMapping.Remove(customType);
        Save();
    }

    private static void Load()
    {
        string configPath = GetConfigFilePath();
        if (!File.Exists(configPath))
        {
            return;
        }
        string[] lines = File.ReadAllLines(GetConfigFilePath());
        foreach (string line in lines)
        {
            // Each line becomes a custom type, in file order.
            AddNewTypeEditor(line, save: false);
        }
    }

    private static void Save()
    {
        var enumerator = _typeIDMapping.GetFirstEnumerator();
        string path = GetConfigFilePath();
        // The file is overwritten with every non-built-in key, one per line, in mapping order.
        using (StreamWriter sw = new StreamWriter(path))
        {
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                if (IsInbuiltType(entry.Value))
                {
                    continue; // can't save inbuilt types.
                }
                sw.WriteLine(enumerator.Current.Value);
            }
        }
    }

    private static string GetConfigFilePath()
    {
        return UnityEngine.Application.dataPath + "\\..\\customattachmenttypes.config";
    }
}
