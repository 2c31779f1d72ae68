using ParadoxNotion.Design;

using UnityEngine;

[Name("Appearance/Material Picker")]
public class SpawnMutatorMaterialSetter : SpawnMutatorBase
{
    public IMutatorGenerator<Material> MaterialPicker; 

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (MaterialPicker == null)
            return;

        // The roll happens before the server check, so server and client consume the same random
        // values.
        Material value = MaterialPicker.GenerateValue(sourceData, random);

        //We can't do anything for the server and we don't know if it's a static or skinned mesh
        if (uLink.Network.isServer)
            return;

        // Only the first renderer found in children gets the material; if there is none, a
        // MeshRenderer is added on the root.
        Renderer r = go.GetComponentInChildren<Renderer>();
        if (r == null)
        {
            r = go.AddComponent<MeshRenderer>();
        }

        r.sharedMaterial = value;
    }
}
