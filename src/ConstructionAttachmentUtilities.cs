/*
 * Checks a construction attachment's setup and returns false with the first problem found as the
 * error message, or true with an empty message. The checks run in a fixed order: the attachment
 * must not inherit itself, and it needs at least one local attachment point, a visualisation mesh,
 * a non-zero scale, at least one no-build volume and a non-zero layer mask; static attachments
 * also need a removal point.
 */
using UnityEngine;

[SDKScriptAttribute(Full = true)]
public static class ConstructionAttachmentUtilities
{
    public static bool IsValid(ConstructionAttachmentBase attachment, out string error)
    {
        // An attachment with no inherited object passes this check.
        if (attachment.Inheritance.InheritedObject != null && attachment.Inheritance.InheritedObject == attachment)
        {
            error = "ConstructionAttachment inherits itself!";
            return false;
        }
        
        if (attachment.GetLocalAttachmentPoints().Count == 0)
        {
            error = "No local attachment points defined! You need at least 1.";
            return false;
        }

        ConstructionAttachmentProperties props = attachment.GetConstructionAttachmentProperties();

        if (props.PrefabVisualisation.Mesh == null)
        {
            error = "You need to define a visualisation mesh.";
            return false;
        }

        // Only a scale equal to Vector3.zero fails; a scale with one zero axis, such as (1, 0, 1),
        // passes.
        if (props.PrefabVisualisation.Scale == Vector3.zero)
        {
            error = "The scale on your visualisation is zero.";
            return false;
        }

        if (attachment.GetValidationConfiguration().BuildVolumeConfiguration.NoBuildVolumes.Count == 0)
        {
            error = "No build volumes defined!";
            return false;
        }
        
        if (attachment.GetValidationConfiguration().BuildVolumeConfiguration.LayerMask == 0)
        {
            error = "No mask defined for build volumes!";
            return false;
        }

        // Other attachment types skip this check and may have no removal point.
        if (attachment is StaticConstructionAttachment)
        {
            if (attachment.GetRemovalPoint() == null)
            {
                error = "No removal point defined.";
                return false;
            }
        }
        
        error = string.Empty;
        return true;
    }
}
