/*
 * Component exposing attachment data for a structure that takes sub-structures.
 */
using UnityEngine;

[ScriptDoc("Defines a structure which can have sub structures attached to it.")]
public class IntactGameObjectStructureLink : HurtMonoBehavior
{
    [ScriptDoc("Defines the attachment data used by this structure.")]
    public AttachmentData AttachmentData;
}
