/*
 * Keeps a static list of every constructed TrackedLight until its OnDestroy runs, and fetches the
 * attached Light lazily.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedLight : MonoBehaviour
{
	private Light __light;
	public Light Light
	{
		get
		{
			if (__light == null)
			{
				__light = GetComponent<Light>();
				// A missing Light leaves the field null, so the lookup and the error log repeat on
				// every access.
				if (__light == null)
				{
					Debug.LogError("TrackedLight without a Light! " + name, this);
				}
			}
			return __light;
		}
	}
	public TrackedLight()
    {
		Lights.Add(this);
    }

	public static List<TrackedLight> Lights = new List<TrackedLight>();
	public void OnDestroy()
    {
		Lights.Remove(this);
    }
}
