/*
 * Takes a snapshot, at construction time, of the Terrain of every registered
 * TerrainSettingsManager. Terrains registered later are not added to TerrainList.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainCollection
{
    public TerrainCollection()
    {
        TerrainList = new List<Terrain>();
        var enumerator = RefTrackedBehavior<TerrainSettingsManager>.GetEnumerator();
        while (enumerator.MoveNext())
        {
            TerrainList.Add(enumerator.Current.Value.Terrain);
        }
    }

    public List<Terrain> TerrainList;
}
