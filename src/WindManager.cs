/*
 * Singleton that, every ThinkSpeed seconds, sums AmbientWind and each registered contributor's
 * wind, turns the WindZone to face along the total and scales the zone's settings by its
 * magnitude.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindManager : Singleton<WindManager> 
{
	WindZone _windZone;
	List<IWindContributor> _windContributors;

	public Vector3 AmbientWind;

	public float ThinkSpeed = 0.1f;

	public override void Awake()
	{
		base.Awake();
		_windZone = GetComponent<WindZone>();
		_windContributors = new List<IWindContributor>();
		// The interval is read once here, so later ThinkSpeed changes don't alter the rate.
		InvokeRepeating("Think", ThinkSpeed, ThinkSpeed);
	}

	void Think()
	{
		if (_windContributors == null)
		{
			return;
		}

		Vector3 totalWind = AmbientWind;
		for (int i = 0; i < _windContributors.Count; i++)
		{
			totalWind += _windContributors[i].GetPlayerWind();
		}

		// A zero total leaves the previous direction in place, since LookRotation needs a nonzero
		// vector.
		if (totalWind.magnitude > 0)
		{
			_windZone.transform.rotation = Quaternion.LookRotation(totalWind);
		}

		var windScale = totalWind.magnitude;

		// Magnitude 2 gives main 2.4, turbulence 1.2, pulse magnitude 0.8 and pulse frequency 6.
		_windZone.windMain = windScale * 1.2f;
		_windZone.windTurbulence = windScale * 0.6f;
		_windZone.windPulseMagnitude = windScale * 0.4f;
		_windZone.windPulseFrequency = windScale * 3f;
	}

	public void RegisterWindContributor(IWindContributor windContributor)
	{
		_windContributors.Add(windContributor);
	}

	public void DeregisterWindContributor(IWindContributor windContributor)
	{
		_windContributors.Remove(windContributor);
	}
}
