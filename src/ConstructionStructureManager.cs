/*
 * Defines the key that names a construction attachment: prefab, placement mode, size and material
 * strings, plus a priority. It also defines the per-attachment property data. The key can be
 * written to and read from a uLink BitStream, but Priority is not sent and comes back as 0. Equals
 * and GetHashCode ignore Priority and treat null and empty as the same only for PrefabKey and
 * MaterialKey, so the hash stays consistent with equality. ConstructionPrefab uses IsEmpty and
 * Equals to decide whether to reload attachments.
 */
using System;

using Debug = UnityEngine.Debug;

using UnityEngine;
using UnityEngine.Scripting;

using ParadoxNotion.Design;

[Serializable, SDKScript]
public struct ConstructionAttachmentIdentifier : IEquatable<ConstructionAttachmentIdentifier>
{
    public string PrefabKey;
    public string PlacementMode;
    public string SizeKey;
    public string MaterialKey;
    public ushort Priority;

    /// <summary>
    /// Reads the four strings in the order Serialise writes them. Priority is not on the wire and
    /// is set to 0.
    /// </summary>
    public ConstructionAttachmentIdentifier(uLink.BitStream stream)
    {
        PrefabKey = stream.ReadString();
        PlacementMode = stream.ReadString();
        SizeKey = stream.ReadString();
        MaterialKey = stream.ReadString();
        Priority = 0;
    }

    /// <summary>
    /// The optional keys default to empty strings. Equals treats empty like null only for
    /// MaterialKey, not for PlacementMode or SizeKey.
    /// </summary>
    public ConstructionAttachmentIdentifier(string prefabKey, string placementMode = "", string sizeKey = "", string materialKey = "", ushort priority = 0)
    {
        this.PrefabKey = prefabKey;
        this.PlacementMode = placementMode;
        this.SizeKey = sizeKey;
        this.MaterialKey = materialKey;
        this.Priority = priority;
    }

    /// <summary>
    /// The write order must match the stream constructor's read order.
    /// </summary>
    public void Serialise(uLink.BitStream stream)
    {
        stream.WriteString(PrefabKey);
        stream.WriteString(PlacementMode);
        stream.WriteString(SizeKey);
        stream.WriteString(MaterialKey);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        // A boxed value of another type, or a null, is never equal.
        return obj is ConstructionAttachmentIdentifier && Equals((ConstructionAttachmentIdentifier)obj);
    }

    public bool Equals(ConstructionAttachmentIdentifier other)
    {
        // PrefabKey and MaterialKey treat null and empty as equal. PlacementMode and SizeKey use
        // ordinal ==, so null and "" differ there, and Priority is not compared.
        var PrefabKey_Result = string.Equals(this.PrefabKey, other.PrefabKey);
        if (string.IsNullOrEmpty(this.PrefabKey) && string.IsNullOrEmpty(other.PrefabKey))
            PrefabKey_Result = true;

        var MaterialKey_Result = string.Equals(this.MaterialKey, other.MaterialKey);
        if (string.IsNullOrEmpty(this.MaterialKey) && string.IsNullOrEmpty(other.MaterialKey))
            MaterialKey_Result = true;

        // Example: new ConstructionAttachmentIdentifier("wall") does not equal a copy whose
        // PlacementMode is null, because "" == null is false.
        return
              PrefabKey_Result
              &&
              this.PlacementMode == other.PlacementMode
              &&
              this.SizeKey == other.SizeKey
              &&
              MaterialKey_Result;
    }

    public override int GetHashCode()
    {
        // Each field's hash is multiplied by 397 and XORed in turn. Unchecked arithmetic lets
        // overflow wrap instead of throwing.
        unchecked
        {
            // Null and empty hash the same for PrefabKey and MaterialKey, matching Equals, which
            // treats null and empty as equal for those two keys.
            int hashCode = (!string.IsNullOrEmpty(this.PrefabKey) ? this.PrefabKey.GetHashCode() : 0);
            // PlacementMode and SizeKey hash null as 0 but "" by its string hash, which is
            // consistent with Equals treating the two as different.
            hashCode = (hashCode*397) ^ (this.PlacementMode != null ? this.PlacementMode.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (this.SizeKey != null ? this.SizeKey.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(this.MaterialKey) ? this.MaterialKey.GetHashCode() : 0);
            return hashCode;
        }
    }

    public override string ToString()
    {
        // Null fields print as NULL so they can be told apart from empty strings in logs. Priority
        // is not printed.
        return $"PrefabKey: \"{PrefabKey ?? "NULL"}\" | PlacementMode: \"{PlacementMode ?? "NULL"}\" | MaterialKey: \"{MaterialKey ?? "NULL"}\" | SizeKey: \"{SizeKey ?? "NULL"}\"";
    }

    public bool IsEmpty()
    {
        // True only when all four strings are null or empty. Priority is ignored.
        return
            string.IsNullOrEmpty(PrefabKey)
         && string.IsNullOrEmpty(MaterialKey)
         && string.IsNullOrEmpty(SizeKey)
         && string.IsNullOrEmpty(PlacementMode);
    }
}

/// <summary>
/// Per-attachment settings: browser display, refund values, the construction prefab and its
/// configuration, the material, and physical, visual and placement properties. ConstructionPrefab
/// reads PlacementProperties from here.
/// </summary>
[Serializable, SDKScript(Full = true)]
public class ConstructionAttachmentProperties
{
    public bool ShowInBrowser;
    public string DisplayName;
    public string IconName;
    public float RefundRatio = 0.5f;
    public ItemGeneratorAsset RefundItem;
    public int RefundAmount;
    public GameObject ConstructionPrefab;
    public ConstructionPrefabConfiguration Configuration;
    public EMaterialType MaterialType;

    /// <summary>
    /// The nested property objects are created inline, so a new instance never has null sections.
    /// </summary>
    public StructureProperties PhysicalProperties = new StructureProperties();
    public MeshTransform PrefabVisualisation = new MeshTransform();
    public PlacementProperties PlacementProperties = new PlacementProperties();
}
