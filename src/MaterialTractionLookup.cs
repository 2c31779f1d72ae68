/*
 * Maps material types to traction multipliers, with 1 for any material that is not listed. The
 * dictionary is copied into two parallel lists before serialization and rebuilt from them
 * afterward.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MaterialTractionLookup", menuName = "Vehicles/Material Traction Lookup"), SDKScript(Full = true)]
public class MaterialTractionLookup : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField] private List<EMaterialType> _materials = new List<EMaterialType>();
    [SerializeField] private List<float> _tractionModifiers = new List<float>();
    public Dictionary<EMaterialType, float> Lookup = new Dictionary<EMaterialType, float>(new MaterialComparer());

    public float GetTractionModifier(EMaterialType material)
    {
        // A material missing from Lookup yields 1, leaving traction unchanged.
        float mod = 1;
        if (!Lookup.TryGetValue(material, out mod))
        {
            mod = 1;
        }
        return mod;
    }

    public void OnBeforeSerialize()
    {
        if (Lookup == null)
        {
            return;
        }
        _materials.Clear();
        _tractionModifiers.Clear();
        foreach (var pair in Lookup)
        {
            _materials.Add(pair.Key);
            _tractionModifiers.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        // This also runs when Lookup already holds entries, so it is rebuilt from empty.
        Lookup.Clear();
        // The lists pair by index and the count comes from _materials, so _tractionModifiers must
        // be at least as long.
        for (int i = 0; i < _materials.Count; i++)
        {
            // Add throws on a duplicate key.
            Lookup.Add(_materials[i], _tractionModifiers[i]);
        }
    }
}
