/*
 * Adds a target bone index and a bone offset matrix, defaulting to identity, to the skinned mesh
 * attachment configuration.
 */
using UnityEngine;

[HurtDBPublish]
[CreateAssetMenu(fileName = "StaticMeshAttachmentConfiguration", menuName = "MeshAttachments/Static Mesh Attachment Configuration")]
public class StaticMeshAttachmentConfiguration : SkinnedMeshAttachmentConfiguration
{
    public int TargetBoneIndex;
    public Matrix4x4 BoneOffset = Matrix4x4.identity;
}
