/*
 * Keeps client-side biome effect objects alive for the owning player, weighted by the biomes at
 * its position. Each slow update spawns one clone for each effect found in the biomes'
 * HurtBiomeClientEffectContainer components and sets the clone's weight. It destroys clones whose
 * source effect no longer appears, and OnDestroy tears down all remaining clones.
 */
using System.Collections.Generic;
using UnityEngine;

public class BiomeObjectPlayerOwner : SlowUpdater, IBiomeAffectedObject
{
	private BiomeManager _biomeManager;
	private BiomeCellData _data;
	private Vector3 _positionCache;

	private void Awake()
	{
		_data = new BiomeCellData();
	}

	public override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		_biomeManager = LevelSingleton<BiomeManager>.LevelInstance;
	}

	public Vector3 GetPosition()
	{
		return _positionCache;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public EntityStats GetEntityStats()
	{
		return null;
	}

	private IList<HurtBiomeClientEffectContainer> _clientEffectList;

	/// <summary>
	/// Maps each source effect from a container to the clone spawned for it.
	/// </summary>
	private Dictionary<IHurtBiomeClientEffect, IHurtBiomeClientEffect> _liveObjects = new Dictionary<IHurtBiomeClientEffect, IHurtBiomeClientEffect>();
	private List<IHurtBiomeClientEffect> _destroyCache = new List<IHurtBiomeClientEffect>();

	public override float SlowUpdate(float tickSizes)
	{
		if (_biomeManager == null)
			return 1f;
		_destroyCache.Clear();
		// Every live clone starts as a candidate for destruction and is struck off the list when
		// its source effect is found again.
		foreach (var effect in _liveObjects)
		{
			_destroyCache.Add(effect.Key);
		}
		_biomeManager.FillGenerateBiomeData(GetPosition().xz(), _data);
		foreach (var keyValuePair in _data.Result)
		{
			HurtBiome key = keyValuePair.Key;
			float value = keyValuePair.Value.Value;
			if (_clientEffectList != null)
				_clientEffectList.Clear();
			_clientEffectList = key.GetComponents(_clientEffectList);
			if (_clientEffectList != null)
			{
				for (int i = 0; i < _clientEffectList.Count; i++)
				{
					HurtBiomeClientEffectContainer clientEffectContainer = _clientEffectList[i];
					for (int j = 0; j < clientEffectContainer.Effects.Count; j++)
					{
						var effect = clientEffectContainer.Effects[j];
						if (effect == null)
						{
							Debug.LogWarning("Failed to cast IHurtBiomeClientEffect");
							continue;
						}
						IHurtBiomeClientEffect inst;
						// Instantiating a component clones its whole GameObject; the clone is made
						// once per source and reused on later updates.
						if (!_liveObjects.TryGetValue(effect, out inst))
						{
							inst = (IHurtBiomeClientEffect) Object.Instantiate((Object) effect);
							_liveObjects[effect] = inst;
						}
						// If one source effect appears in several biomes, the weight from the last
						// biome visited wins.
						inst.SetWeight(value);
						_destroyCache.Remove(effect);
					}
				}
			}
		}

		for (int i = 0; i < _destroyCache.Count; i++)
		{
			IHurtBiomeClientEffect key = _destroyCache[i];
			var val = _liveObjects[key];
			_liveObjects.Remove(key);
			// Equals(null) also catches clones whose Unity object has already been destroyed.
			if (val == null || val.Equals(null))
				continue;
			var comp = val as Component;
			if (comp != null)
				Object.Destroy(comp.gameObject);
		}
		_destroyCache.Clear();
		return 20f;
	}

	private void MuteAll()
	{
		foreach (var effect in _liveObjects)
		{
			var val = effect.Value;
			if (val != null)
				val.SetWeight(0f);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		foreach (var keyValuePair in _liveObjects)
		{
			var val = keyValuePair.Value as Component;
			if (val != null)
				Object.Destroy(val.gameObject);
		}
	}

	public void Update()
	{
		_positionCache = transform.position;
	}
}
