/*
 * Holds a mask index, three Color32 slots created in the constructor, a bone override index
 * starting at -1 and a color dirty flag.
 */
using UnityEngine;

[SDKScript(Full=true)]
public class ExtraMeshAttachmentData
{
	public int                           MaskIndex;
	public Color32[]                     Colors;
	public int                           BoneOverrideIndex = -1;
	public bool                          DirtyColor;

	public ExtraMeshAttachmentData()
	{
		Colors = new Color32[3];
	}
}
