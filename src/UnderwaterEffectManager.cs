/*
 * Decides each frame whether the water material renders in underwater mode by summing the levels
 * reported by the water level providers and setting the shader's _UnderwaterMode to 1 when the sum
 * exceeds 0.5, otherwise 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnderwaterEffectManager : Singleton<UnderwaterEffectManager>
{
    private Dictionary<IWaterLevelProvider, float> _waterLevels = new Dictionary<IWaterLevelProvider, float>();

    public Color FogMultiplierColor;

    public float UnderwaterLevel
    {
        get
        {
            float total = 0f;
            Dictionary<IWaterLevelProvider, float>.Enumerator enumerator = _waterLevels.GetEnumerator();
            while (enumerator.MoveNext())
            {
                total += enumerator.Current.Value;
            }
            return total;
        }
    }

    private void Update()
    {
        if (UnderwaterLevel > 0.5f)
        {
            Singleton<RuntimeAssetManager>.Instance.HurtWaterBuilder.WaterMaterial.SetFloat("_UnderwaterMode", 1f);
        }
        else
        {
            Singleton<RuntimeAssetManager>.Instance.HurtWaterBuilder.WaterMaterial.SetFloat("_UnderwaterMode", 0f);
        }
    }

    public void SetLevel(IWaterLevelProvider cameraWaterCollider, float yLevel)
    {
        // A level of zero or less removes the provider, so only positive levels are stored, and a
        // repeated call replaces that provider's value. Example: two providers at 0.3 sum to 0.6,
        // which turns underwater mode on.
        if (yLevel <= 0f)
        {
            _waterLevels.Remove(cameraWaterCollider);
            return;
        }
        _waterLevels[cameraWaterCollider] = yLevel;
    }
}
