/*
 * Only exposes a serialized array of particle systems; it has no logic.
 */
using UnityEngine;

[SDKScript]
public class ParticleReference : MonoBehaviour
{
	public ParticleSystem[] Particles;
}
