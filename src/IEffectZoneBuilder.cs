using UnityEngine;

/// <summary>
/// Builds the EffectZoneConfiguration describing an effect zone.
/// </summary>
[SDKScript]
public interface IEffectZoneBuilder
{
	// Token: 0x06000F7D RID: 3965
	EffectZoneConfiguration GetEffect();
}
