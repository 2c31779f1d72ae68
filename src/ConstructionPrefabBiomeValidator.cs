/*
 * Accepts a placement by biome, checking the biome strengths generated at this object's horizontal
 * position against the restriction list. A listed biome counts as present when its strength is at
 * least 0.5. Inverse turns the list into a deny list, and an empty or missing list accepts
 * everything, whether Inverse is set or not.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionPrefabBiomeValidator : ConstructionPrefabValidatorBase
{
	/// <summary>
	/// One static buffer is shared by every instance and refilled on each check.
	/// </summary>
	private static BiomeCellData _data = new BiomeCellData();

	private BiomeRestrictionConfiguration _biomeRestrictionConfiguration;

	public ConstructionPrefabBiomeValidator()
	{
	}

	public override bool IsValid()
	{
		return CheckBiome();
	}

	private bool CheckBiome()
	{
		if (_biomeRestrictionConfiguration.Biomes == null || _biomeRestrictionConfiguration.Biomes.Count == 0)
		{
			return true;
		}
		bool biomeFound = false;
		LevelSingleton<BiomeManager>.LevelInstance.FillGenerateBiomeData(transform.position.xz(), _data);
		for (int i = 0; i < _biomeRestrictionConfiguration.Biomes.Count; i++)
		{
			HurtBiome restrictedBiome = _biomeRestrictionConfiguration.Biomes[i];
			foreach (KeyValuePair<HurtBiome, BiomeCellData.BiomeStrengthData> item in _data.Result)
			{
				HurtBiome key = item.Key;
				if (!(item.Value.Value < 0.5f))
				{
					if (restrictedBiome == key)
					{
						biomeFound = true;
						// This break leaves only the inner loop; the outer loop keeps going, but
						// biomeFound can no longer be cleared.
						break;
					}
				}
			}
		}
		if (_biomeRestrictionConfiguration.Inverse)
		{
			biomeFound = !biomeFound;
		}
		return biomeFound;
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
		// Each call replaces the configuration, so the last attachment added wins.
		_biomeRestrictionConfiguration = attachment.GetValidationConfiguration().BiomeRestrictionConfiguration;
	}
}
