/*
 * Construction piece contract exposing local and full attachment point lists, validation and
 * property configurations, an identifier, its GameObject and build-limit cost.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public interface IConstructionAttachment
{
    /// <summary>
    /// The nullable return type lets a piece report no removal point.
    /// </summary>
    AttachmentPoint? GetRemovalPoint();
    void Initialize();
    void InitInheritance();
    List<AttachmentPoint> GetLocalAttachmentPoints();
    List<AttachmentPoint> GetAttachmentPoints();
    ConstructionValidationConfiguration GetValidationConfiguration();
    StructureProperties GetConstructionProperties();
    ConstructionAttachmentProperties GetConstructionAttachmentProperties();
    uint GetBuildLimitCost();
    ConstructionAttachmentIdentifier GetIdentifier();
    GameObject GetGameObject();
    ushort GetLocalAttachmentType();
    BuildLimitCost GetBuildLimitConfig();
}
