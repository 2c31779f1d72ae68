/*
 * Generates a float and passes it with the property name to the object's SpawnObject via
 * AddRenderFloatProperty.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("Appearance/MaterialBlock Float")]
public class SpawnMutatorMaterialPropertyFloatSetter : SpawnMutatorBase
{
    public string Property;
    public IMutatorGenerator<float> Value;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Value == null)
            return;

        // An empty name only logs an error; the call below still goes ahead with it.
        if(string.IsNullOrEmpty(Property))
        {
            Debug.LogError("Property name was null!", go);
        }

        // A SpawnObject on the same object is required; no child lookup is made.
        var so = go.GetComponent<SpawnObject>();
        so.AddRenderFloatProperty(Property, Value.GenerateValue(sourceData, random));
    }

    public override string ToString()
    {
        return string.Format("MaterialPropertyBlock Float: ({0})", base.ToString());
    }
}
