/*
 * Holds one placed attachment's prefab, placement transforms, mesh lists, owning structure and
 * index, and runtime properties, and turns incoming damage into a loss of the 16-bit health kept
 * in those properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class AttachmentData
{
    public StaticConstructionAttachment Prefab;

    public Vector3 AttachmentPosition;
    public Quaternion AttachmentRotation;
    public Vector3 ObjectPosition;
    public Quaternion ObjectRotation;

    public List<OriginalColliderMeshData> MeshColliderAttachments;
    public List<OriginalRenderMeshData> MeshRendererAttachments;

    public StructureManager Structure;
    public byte LocalAttachmentIndex;

    public StructureCommandBufferRow CommandRow;

    public AttachmentProperties Properties;

    public AttachmentData()
    {
        Properties = new AttachmentProperties();
    }

    /// <summary>
    /// Armor scales damage by a factor between 0 and 2, which is 1 at zero armor. The scaled damage
    /// divided by VolumeScale is a percentage of full health. For example, damage 50 with armor 0
    /// and VolumeScale 1 gives 50%, which removes 32767. Health stops at 0 instead of wrapping.
    /// </summary>
    public void DoDamage(float damage, float armorMultiplier = 1.0f)
    {
        float armorValue = Prefab.ConstructionConfiguration.PhysicalProperties.Armor * armorMultiplier;
        float x = Mathf.Clamp((1f - 0.06f * armorValue / (1f + 0.06f * Math.Abs(armorValue))), 0f, 5f);
        float damagePerc = (damage * x) / Prefab.ConstructionConfiguration.PhysicalProperties.VolumeScale;

        damagePerc = Mathf.Clamp(damagePerc, 0.0f, 100.0f); // limit damage.
        ushort toRemove = (ushort)((damagePerc / 100.0f) * ushort.MaxValue);

        if (toRemove > Properties.Health)
        {
            Properties.Health = 0;
            return;
        }
        Properties.Health -= toRemove;
    }
}
