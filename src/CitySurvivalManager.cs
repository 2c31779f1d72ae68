/*
 * Places each city's machines on the server and moves them around on a timer. Initialize runs 60
 * seconds after TriggerInit. It gathers each configuration's filtered location markers, spawns
 * Count instances, optionally swaps their crafter recipe lists, and then calls TeleportAll.
 * SlowUpdate checks every 3 seconds and calls TeleportAll again once IntervalSeconds have passed
 * since the last move. Each instance then goes to a random marker with no machine nearby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;
using Random = UnityEngine.Random;

[Serializable][SDKScript]
public class CityMachineConfiguration {

	public GameObject Prefab;
	public int Count;
	public RecipeList ChangeRecipeList;
	public KeyObject LocationMarkerFilter;

	/// <summary>
	/// Filled at runtime by Initialize and read by TeleportAll; the lists themselves are never
	/// replaced.
	/// </summary>
	public readonly List<GameObject> Instances = new List<GameObject>();

	public readonly List<GameObject> LocationMarkers = new List<GameObject>();

}

[Serializable][SDKScript]
public class CityConfiguration {

	public GameObject CityRoot;
	public List<CityMachineConfiguration> Machines = new List<CityMachineConfiguration>();

}

[SDKScript]
public class CitySurvivalManager : SlowUpdater {

	public float IntervalSeconds = 600f;
	public List<CityConfiguration> Cities = new List<CityConfiguration>();

	private float _lastTeleportTime;

	public void TriggerInit() {

		this.Invoke("Initialize", 60);

	}

	public void Initialize() {

		if (!Network.isServer) {
			
			return;

		}

		foreach (var city in this.Cities) {

			foreach (var machine in city.Machines) {

				machine.LocationMarkers.Clear();
				SceneLocationMarker.GetFilteredList(machine.LocationMarkerFilter, machine.LocationMarkers);

				for (int i = 0; i < machine.Count; i++) {

					// Instances start at the origin and get their real place from TeleportAll at
					// the end of Initialize.
					var instance = Singleton<HNetworkManager>.Instance.NetInstantiate(machine.Prefab.GetComponent<NetworkInstantiateConfig>(), Vector3.zero, Quaternion.identity);
					machine.Instances.Add(instance);

					if (machine.ChangeRecipeList != null) {

						var crafter = instance.GetComponent<Crafter>();

						if (crafter != null) {

							crafter.RecipeLists = new[] { machine.ChangeRecipeList };

						}

					}

				}

			}

		}
		this.TeleportAll();

	}

	public override float SlowUpdate(float tickSizes) {

		if (!Network.isServer) {

			return 0f;

		}

		// The last teleport time starts at zero, so before the first move the interval counts from
		// game start.
		if (Time.time - this._lastTeleportTime > this.IntervalSeconds) {

			this.TeleportAll();

		}
		return 3f;

	}

	private void TeleportAll() {

		Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Teleporting Machines..." + this.gameObject.name, Color.cyan));

		foreach (var city in this.Cities) {

			foreach (var machine in city.Machines) {

				foreach (var instance in machine.Instances) {

					if (instance == null) {

						continue;

					}
					// An instance with no free marker stays where it is for this round.
					var location = this.FindEmptyLocation(machine.LocationMarkers);
					if (location == null) {

						continue;

					}
					instance.transform.position = location.transform.position;
					instance.transform.rotation = location.transform.rotation;

				}

			}

		}
		// The time is stamped after the pass even if some instances were not moved.
		this._lastTeleportTime = Time.time;

	}

	public GameObject FindEmptyLocation(List<GameObject> markers) {

		// Up to 100 random tries for a marker with nothing on the Machines layer mask within 3 units;
		// gives null if all of them are blocked.
		if (markers.Count == 0) {

			return null;

		}
		for (int i = 0; i < 100; i++) {

			var choice = markers.Random();
			var hits = Physics.OverlapSphere(choice.transform.position, 3.0f, (int)LayerMaskManager.Machines);

			if (hits.Length > 0) {

				continue;

			}
			return choice;

		}

		return null;

	}
	
}
