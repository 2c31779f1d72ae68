/*
 * Serializable settings for construction validation, grouped by raycast, ground cast, build
 * volume, biome and world raycast checks, each field starting as a new default instance.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
[Serializable]
[SDKScript]
public class ConstructionValidationConfiguration
{
    public RaycastValidationConfiguration RaycastValidation = new RaycastValidationConfiguration();
    public GroundCastValidationConfiguration GroundCastConfiguration = new GroundCastValidationConfiguration();
    public BuildVolumeConfiguration BuildVolumeConfiguration = new BuildVolumeConfiguration();
    public BiomeRestrictionConfiguration BiomeRestrictionConfiguration = new BiomeRestrictionConfiguration();
    public WorldRaycastRestrictionCollection WorldRaycastRestrictions = new WorldRaycastRestrictionCollection();

}

[Serializable]
[SDKScript]
public class BiomeRestrictionConfiguration
{
    public bool Inverse;
    /// <summary>
    /// No initializer here, unlike the fields above, so it holds whatever value serialization
    /// assigns.
    /// </summary>
    public List<HurtBiome> Biomes;
}

[Serializable]
[SDKScript]
public class WorldRaycastRestrictionCollection
{
    public List<WorldRaycastRestriction> WorldRaycastRestrictions;
}
