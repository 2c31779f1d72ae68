/*
 * Asset pairing a Skeleton with a bone index, created from the MeshAttachments menu.
 */
using UnityEngine;

[SDKScript]
[CreateAssetMenu(fileName = "BoneReference", menuName = "MeshAttachments/BoneReference")]
public class BoneReference : ScriptableObject
{
    public int BoneIndex;
    public Skeleton Skeleton;
}
