/*
 * Builds and returns an EffectZoneConfiguration on request.
 */
using UnityEngine;

[SDKScript]
public interface IEffectZoneBuilder
{
	EffectZoneConfiguration GetEffect();
}
