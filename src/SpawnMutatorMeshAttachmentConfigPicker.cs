/*
 * Generates a mesh attachment configuration and applies it. It prefers a MeshAttachmentManager
 * anywhere under the object, registering the configuration as a default for Type. Without one, it
 * adds the configuration to a SimpleMeshAttachmentRenderer and a SimpleMeshAttachmentCollider on
 * the root object, but only when it is a StaticMeshAttachmentConfiguration.
 */
using ParadoxNotion.Design;

using UnityEngine;

[Name("Appearance/Mesh Attachments/Skinned Config Picker")]
public class SpawnMutatorMeshAttachmentconfigPicker : SpawnMutatorBase
{
    public IMutatorGenerator<SkinnedMeshAttachmentConfiguration> Picker;
    public EDefaultMeshTypes Type;
    /// <summary>
    /// When true, existing entries are cleared first. For the manager this means attachments of
    /// Type only; for the simple components it means their whole Configs list.
    /// </summary>
    public bool Unique = true;

    public override void ProcessBase( GameObject go, SpawnEventSourceData sourceData, HurtRandom random )
    {
        if (Picker == null)
            return;

        SkinnedMeshAttachmentConfiguration config = Picker.GenerateValue(sourceData, random);

        var attachmenthandler = go.GetComponentInChildren<MeshAttachmentManager>();
        if (attachmenthandler != null)
        {
            if (Unique)
                attachmenthandler.ClearAllAttachmentsOfType(Type);

            attachmenthandler.AddAsDefault(Type, config);
            // Returning here means the simple renderer and collider are left untouched whenever a
            // manager exists.
            return;
        }

        var simpleRenderer = go.GetComponent<SimpleMeshAttachmentRenderer>();
        if (simpleRenderer != null)
        {
            // A configuration that is not static is ignored by the simple components. Type plays
            // no part on this path.
            var staticconfig = config as StaticMeshAttachmentConfiguration;

            if (staticconfig != null)
            {
                if (Unique)
                    simpleRenderer.Configs.Clear();

                simpleRenderer.Configs.Add(staticconfig);
                // Invalidate follows each list change so the component picks up the new
                // configuration.
                simpleRenderer.Invalidate();
            }
        }

        var simpleCollider = go.GetComponent<SimpleMeshAttachmentCollider>();
        if (simpleCollider != null)
        {
            var staticconfig = config as StaticMeshAttachmentConfiguration;
            if (staticconfig != null)
            {
                if (Unique)
                    simpleCollider.Configs.Clear();

                simpleCollider.Configs.Add(staticconfig);
                simpleCollider.Invalidate();
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0} : [{1}]", base.ToString(), Type);
    }
}
