/*
 * Generates up to three colours and passes them to SetColorsForAllAttachments on the first
 * MeshAttachmentManager found under the target.
 */
using ParadoxNotion.Design;

using UnityEngine;

[Name("Appearance/Mesh Attachments/Set Colors")]
public class SpawnMutatorMeshColorSetter : SpawnMutatorBase
{
    public IMutatorGenerator<Color> Color1;
    public IMutatorGenerator<Color> Color2;
    public IMutatorGenerator<Color> Color3;

    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        // An unassigned generator yields Color.clear for its slot. All three are drawn before
        // checking for a manager.
        Color col1 = Color1 == null ? Color.clear : Color1.GenerateValue(sourceData, random);
        Color col2 = Color2 == null ? Color.clear : Color2.GenerateValue(sourceData, random);
        Color col3 = Color3 == null ? Color.clear : Color3.GenerateValue(sourceData, random);

        var handler = target.GetComponentInChildren<MeshAttachmentManager>();
        if (!handler)
            return;

        handler.SetColorsForAllAttachments(col1, col2, col3);
    }
}
