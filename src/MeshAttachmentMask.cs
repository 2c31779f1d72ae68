/*
 * Asset data: a target KeyObject, the list of mask textures it supports, and a preview texture.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MeshAttachmentMask", menuName = "MeshAttachments/Mesh Attachment Mask")]
[HurtDBPublish]
[SDKScript]
public class MeshAttachmentMask : ScriptableObject
{
	public KeyObject TargetType;

	public List<Texture2D> SupportedMasks;

	public Texture2D PreviewTexture;
}
