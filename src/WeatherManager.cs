/*
 * Clears the biome grid around a finished weather system. CleanUpSystem starts a coroutine that
 * waits one frame and then walks a square centred on the system, with sides twice its Range. It
 * steps through the square in grid-size increments, zeroing each cell's mapping value for the
 * system's biome, and yields after every 250 cells.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class WeatherManager : Singleton<WeatherManager>
{
	public delegate void WeatherSpawnEvent(WeatherSystem system);

	public static WeatherSpawnEvent OnSystemSpawned;
	public static WeatherSpawnEvent OnSystemDestroyed;

	readonly List<HurtBiome> _activeBiomes = new List<HurtBiome>();

	public void CleanUpSystem(WeatherSystem system)
	{
		StartCoroutine(CleanupRoutine(system));
	}

	IEnumerator CleanupRoutine(WeatherSystem system)
	{
		var gm = BiomeManager.LevelInstance.GridManager;
		float gridSize = gm.GRID_SIZE;

		Vector3 min = system.transform.position - new Vector3(system.Range, 0, system.Range);

		int updateCount = 0;
		// Spreads the work over frames. For example, Range 100 with grid size 10 gives 20 by 20 =
		// 400 cells, handled as 250 cells in one frame and 150 in the next.
		int updatesPerFrame = 250;
		
		HurtBiomeGridMapping biomeMapping = BiomeManager.LevelInstance.Data.BiomeGridDictionary[system.Biome];
		
		float range = system.Range;

		yield return null;

		for(float u = 0f; u < range * 2f; u += gridSize)
		{
			for(float v = 0f; v < range * 2f; v += gridSize)
			{
				Vector3 pos = min + new Vector3(u, 0f, v);
				// Several sample positions can map to the same cell; setting that cell to zero
				// again leaves it unchanged.
				int cell = gm.GetCell(pos);
				biomeMapping[cell] = 0;
				updateCount++;

				if(updateCount >= updatesPerFrame)
				{
					updateCount = 0;
					yield return null;
				}
			}
		}
	}
}
