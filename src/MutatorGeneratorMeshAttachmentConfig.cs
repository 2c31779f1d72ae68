/*
 * Returns the configured mesh attachment configuration for every call. It makes no random draw and
 * ignores the source and weight.
 */
using ParadoxNotion.Design;

[SDKScript]
[Name("Appearance/MeshAttachmentConfig")]
public class MutatorGeneratorMeshAttachmentConfig : IMutatorGenerator<SkinnedMeshAttachmentConfiguration>
{
    public SkinnedMeshAttachmentConfiguration item;

    public SkinnedMeshAttachmentConfiguration GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        return item;
    }
}
