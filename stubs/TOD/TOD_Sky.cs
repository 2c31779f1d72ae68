// Stand-in for Time of Day (TOD, sky package) TOD_Sky: the sky component holding the game's parameter stacks
// (ISkybox), the day cycle, and the sun/moon directions computed for real from the cycle's hour and latitude.
using System;
using UnityEngine;

[Serializable]
public class TOD_CycleParameters
{
	public float Hour = 12f;
	public float Latitude;
}

[Serializable]
public class TOD_Components
{
	public GameObject Light;
}

public class TOD_Sky : MonoBehaviour, ISkybox
{
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_Components Components = new TOD_Components();

	public readonly TOD_AtmosphereParametersStack Atmosphere = new TOD_AtmosphereParametersStack();
	public readonly TOD_DayParametersStack Day = new TOD_DayParametersStack();
	public readonly TOD_NightParametersStack Night = new TOD_NightParametersStack();
	public readonly TOD_SunParametersStack Sun = new TOD_SunParametersStack();
	public readonly TOD_MoonParametersStack Moon = new TOD_MoonParametersStack();
	public readonly TOD_StarParametersStack Stars = new TOD_StarParametersStack();
	public readonly TOD_CloudParametersStack Clouds = new TOD_CloudParametersStack();
	public readonly TOD_LightParametersStack Light = new TOD_LightParametersStack();
	public readonly TOD_FogParametersStack Fog = new TOD_FogParametersStack();
	public readonly TOD_TerrainImposterStack TerrainImposter = new TOD_TerrainImposterStack();

	// Sun angles in radians: zenith (0 = overhead) and azimuth (0 = north, +x = east).
	public float SunZenith { get; private set; }
	public float SunAzimuth { get; private set; }

	public int StackCount { get; set; }

	public Vector2 FogDistance
	{
		get { return new Vector2(Fog.StartFogDistance, Fog.EndFogDistance); }
	}

	// A direction in the sky's local frame (y up, z north, x east) from zenith angle theta and azimuth phi.
	public static Vector3 OrbitalToLocal(float theta, float phi)
	{
		float sinTheta = Mathf.Sin(theta);
		float cosTheta = Mathf.Cos(theta);
		float sinPhi = Mathf.Sin(phi);
		float cosPhi = Mathf.Cos(phi);
		return new Vector3(sinTheta * sinPhi, cosTheta, sinTheta * cosPhi);
	}

	// Local direction towards the sun.
	public Vector3 GetSunRayDirection()
	{
		UpdateCelestials();
		return OrbitalToLocal(SunZenith, SunAzimuth);
	}

	public Vector3 SunDirection { get { return transform.TransformDirection(GetSunRayDirection()); } }

	// Equinox sun: hour angle from the cycle hour, altitude and azimuth from the latitude.
	private void UpdateCelestials()
	{
		float lat = Cycle.Latitude * Mathf.Deg2Rad;
		float hourAngle = (Cycle.Hour - 12f) * 15f * Mathf.Deg2Rad;
		float sinAlt = Mathf.Cos(lat) * Mathf.Cos(hourAngle);
		float altitude = Mathf.Asin(Mathf.Clamp(sinAlt, -1f, 1f));
		float azimuth = Mathf.Atan2(-Mathf.Sin(hourAngle), -Mathf.Cos(hourAngle) * Mathf.Sin(lat));
		if (azimuth < 0f) azimuth += 2f * Mathf.PI;
		SunZenith = Mathf.PI * 0.5f - altitude;
		SunAzimuth = azimuth;
	}

	private void Awake()
	{
		if (Components.Light == null)
		{
			Components.Light = new GameObject("Light");
			Components.Light.transform.SetParent(transform, false);
			Components.Light.AddComponent<UnityEngine.Light>();
		}
	}

	private void Update()
	{
		UpdateCelestials();
		if (Components.Light != null)
		{
			Components.Light.transform.rotation = Quaternion.LookRotation(-SunDirection);
		}
	}

	public void SetTime(float t)
	{
		Cycle.Hour = Mathf.Repeat(t, 1f) * 24f;
	}

	public void ClearStack()
	{
		Atmosphere.ClearStack(); Day.ClearStack(); Night.ClearStack(); Sun.ClearStack(); Moon.ClearStack();
		Stars.ClearStack(); Clouds.ClearStack(); Light.ClearStack(); Fog.ClearStack(); TerrainImposter.ClearStack();
		StackCount = 0;
	}

	public void Stack(ISkyboxSettings settings, float weight)
	{
		var s = settings as SkyboxSettings;
		if (s == null)
		{
			return;
		}
		Atmosphere.AddToStack(s.Atmosphere, weight);
		Day.AddToStack(s.Day, weight);
		Night.AddToStack(s.Night, weight);
		Sun.AddToStack(s.Sun, weight);
		Moon.AddToStack(s.Moon, weight);
		Stars.AddToStack(s.Stars, weight);
		Clouds.AddToStack(s.Clouds, weight);
		Light.AddToStack(s.Light, weight);
		Fog.AddToStack(s.Fog, weight);
		TerrainImposter.AddToStack(s.TerrainImposter, weight);
		StackCount++;
	}

	// Each modifier picks the stack it belongs to.
	public void AddModifier(ISkyboxModifier modifier, float weight)
	{
		modifier.Apply(Atmosphere, weight); modifier.Apply(Day, weight); modifier.Apply(Night, weight);
		modifier.Apply(Sun, weight); modifier.Apply(Moon, weight); modifier.Apply(Stars, weight);
		modifier.Apply(Clouds, weight); modifier.Apply(Light, weight); modifier.Apply(Fog, weight);
		modifier.Apply(TerrainImposter, weight);
	}

	public void FinaliseForFrame()
	{
		Atmosphere.Recalculate(); Day.Recalculate(); Night.Recalculate(); Sun.Recalculate(); Moon.Recalculate();
		Stars.Recalculate(); Clouds.Recalculate(); Light.Recalculate(); Fog.Recalculate(); TerrainImposter.Recalculate();
	}

	public void ForceUpdate()
	{
		FinaliseForFrame();
		Update();
	}
}
