/*
 * Holds one construction raycast hit: the attachment data, its structure manager and a damage
 * multiplier. Equality and the hash use only AttachmentData, so two hits on the same attachment
 * are equal even with different multipliers or managers.
 */
using UnityEngine;

public struct ConstructionAttachmentRaycastResult
{
    public readonly AttachmentData AttachmentData;
    public StructureManager StructureManager;
    public float DamageMultiplier;

    public ConstructionAttachmentRaycastResult(AttachmentData data, float multiplier, StructureManager structureManager)
    {
        AttachmentData = data;
        StructureManager = structureManager;
        DamageMultiplier = multiplier;
    }

    public bool Equals(ConstructionAttachmentRaycastResult other)
    {
        return Equals(AttachmentData, other.AttachmentData);
    }

    public override int GetHashCode()
    {
        // A null AttachmentData hashes to 0, which agrees with Equals, since the static Equals
        // treats two nulls as equal.
        return AttachmentData == null ? 0 : AttachmentData.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        return obj is ConstructionAttachmentRaycastResult && Equals((ConstructionAttachmentRaycastResult)obj);
    }
}
