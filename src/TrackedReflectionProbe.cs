/*
 * Registers each instance in a static Probes list from construction until OnDestroy, and fetches
 * the attached ReflectionProbe lazily. Every frame, Update copies the probe's texture into the
 * public Texture field.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedReflectionProbe : MonoBehaviour
{
	public Texture Texture;

	private ReflectionProbe __probe;
	public ReflectionProbe Probe
	{
		get
		{
			if (__probe == null)
			{
				__probe = GetComponent<ReflectionProbe>();
				if (__probe == null)
				{
					Debug.LogError("TrackedLight without a Light! " + name, this);
				}
			}
			return __probe;
		}
	}
	public TrackedReflectionProbe()
	{
		Probes.Add(this);
	}

	public static List<TrackedReflectionProbe> Probes = new List<TrackedReflectionProbe>();
	public void OnDestroy()
	{
		Probes.Remove(this);
	}

    private Texture _lastTexture;

	public void Update()
	{
		Texture = Probe.texture;
	}
}
