// Stand-in for Time of Day (TOD, sky package) parameter classes: plain data that the game's TOD_*ParametersStack
// classes blend.
using System;
using UnityEngine;

[Serializable]
public class TOD_DayParameters
{
	public Gradient SunColor = new Gradient();
	public Gradient LightColor = new Gradient();
	public Gradient RayColor = new Gradient();
	public Gradient SkyColor = new Gradient();
	public Gradient CloudColor = new Gradient();
	public Gradient FogColor = new Gradient();
	public Gradient AmbientColor = new Gradient();
	public float LightIntensity = 1f;
	public float ShadowStrength = 1f;
	public float AmbientMultiplier = 1f;
	public float ReflectionMultiplier = 1f;
}

[Serializable]
public class TOD_NightParameters
{
	public Gradient MoonColor = new Gradient();
	public Gradient LightColor = new Gradient();
	public Gradient RayColor = new Gradient();
	public Gradient SkyColor = new Gradient();
	public Gradient CloudColor = new Gradient();
	public Gradient FogColor = new Gradient();
	public Gradient AmbientColor = new Gradient();
	public float LightIntensity = 0.1f;
	public float ShadowStrength = 1f;
	public float AmbientMultiplier = 1f;
	public float ReflectionMultiplier = 1f;
}

[Serializable]
public class TOD_AtmosphereParameters
{
	public float RayleighMultiplier = 1f;
	public float MieMultiplier = 1f;
	public float Brightness = 1f;
	public float Contrast = 1f;
	public float Directionality = 0.7f;
	public float Fogginess;
}

[Serializable]
public class TOD_CloudParameters
{
	public float Size = 2f;
	public float Opacity = 1f;
	public float Coverage = 0.5f;
	public float Sharpness = 0.5f;
	public float Attenuation = 0.5f;
	public float Saturation = 0.5f;
	public float Scattering = 1f;
	public float Brightness = 1.5f;
}

[Serializable]
public class TOD_LightParameters
{
	public float UpdateInterval;
	public float MinimumHeight;
}

[Serializable]
public class TOD_SunParameters
{
	public float MeshSize = 1f;
	public float MeshBrightness = 2f;
	public float MeshContrast = 1f;
}

[Serializable]
public class TOD_MoonParameters
{
	public float MeshSize = 1f;
	public float MeshBrightness = 2f;
	public float MeshContrast = 1f;
	public float HaloSize = 0.1f;
	public float HaloBrightness = 1f;
}

[Serializable]
public class TOD_StarParameters
{
	public float Size = 1f;
	public float Brightness = 1f;
}
