/*
 * Bundles one instance of each TOD parameter block, from atmosphere through fog to the terrain
 * imposter, into a single serializable settings object.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds skybox aesthetic configuration, useful for tweaking crazy stuff.
/// </summary>
[SDKScript(Full = true)]
[Serializable]
[UniqueBiomeComponent]
public class SkyboxSettings: ISkyboxSettings {
	
	/// <summary>
	/// Every block is created inline, so a new settings object has no null parts.
	/// </summary>
	public TOD_AtmosphereParameters Atmosphere = new TOD_AtmosphereParameters();
	public TOD_DayParameters Day = new TOD_DayParameters();
	public TOD_NightParameters Night = new TOD_NightParameters();
	public TOD_SunParameters Sun = new TOD_SunParameters();
	public TOD_MoonParameters Moon = new TOD_MoonParameters();
	public TOD_StarParameters Stars = new TOD_StarParameters();
	public TOD_CloudParameters Clouds = new TOD_CloudParameters();
	public TOD_LightParameters Light = new TOD_LightParameters();
	public TOD_FogParameters Fog = new TOD_FogParameters();
	public TOD_TerrainImposter TerrainImposter = new TOD_TerrainImposter();
	
}
