/*
 * Mutator that adds Config as a default attachment of Type on the first MeshAttachmentManager
 * found in the spawned object or its children. It does nothing if either is missing.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("Appearance/Add Mesh Attachment Config")]
public class SpawnMutatorAddMeshAttachmentConfig : SpawnMutatorBase
{
    public EDefaultMeshTypes Type;
    public SkinnedMeshAttachmentConfiguration Config;
    public bool Unique = true;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Config == null)
        {
            return;
        }

        var mam = go.GetComponentInChildren<MeshAttachmentManager>();
        if (mam == null)
        {
            return;
        }
        // With Unique set, existing attachments of this type are cleared first, so the new config
        // replaces them instead of stacking.
        if (Unique)
        {
            mam.ClearAllAttachmentsOfType(Type);
        }
        mam.AddAsDefault(Type, Config);
    }
}
