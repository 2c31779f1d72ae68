/*
 * Applies biome entity effects to an object's EntityStats according to where it stands, and
 * forwards the object's death as an event. On network start and on each slow update, it asks the
 * level's BiomeManager for the biome weights at its horizontal position. It applies every entity
 * effect of those biomes with that weight, then removes effects that were applied last time but
 * not this time.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class BiomeObject : SlowUpdater, IBiomeAffectedObject
{
	private BiomeManager _biomeManager;
	private EntityStats _entityStats;
	private BiomeCellData _data;

	public BiomeEvent OnEntityDie { get { return _onEntityDie; } }
	private BiomeEvent _onEntityDie;

	private HashSet<BiomeEntityEffect> _effectsLastThink = new HashSet<BiomeEntityEffect>();
	private HashSet<BiomeEntityEffect> _effectsThisThink = new HashSet<BiomeEntityEffect>();

	private void Awake()
	{
		_onEntityDie = new BiomeEvent();
		_entityStats = this.GetComponent<EntityStats>();
		if (_entityStats)
			_entityStats.OnEventPublished += EntityStatsOnOnEventPublished;
		_data = new BiomeCellData();
		if (!_entityStats)
		{
			Debug.LogError("Failed to get EntityStats for object " + this.name, this);
		}
	}

	private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
	{
		var eventTypeEventData = eventData as IEventTypeEventData;
		if (eventTypeEventData == null)
			return;
		if (eventTypeEventData.EventType == EEntityEventType.Die)
			OnEntityDie.Invoke(this);
	}

	public override void NetworkStart()
	{
		base.NetworkStart();
		_biomeManager = LevelSingleton<BiomeManager>.LevelInstance;
		_effectsLastThink.Clear();
		_effectsThisThink.Clear();
		UpdateBiome();
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public EntityStats GetEntityStats()
	{
		return _entityStats;
	}

	public override float SlowUpdate(float delta)
	{
		UpdateBiome();
		return 0.1f;
	}

	/// <summary>
	/// Shared by every instance and cleared before each biome, so its results must be used before
	/// the next lookup.
	/// </summary>
	private static List<BiomeEntityEffect> _buffer = new List<BiomeEntityEffect>();

	private void UpdateBiome()
	{
		// Nothing runs until NetworkStart has fetched the manager.
		if (_biomeManager == null)
			return;
		_effectsThisThink.Clear();
		_biomeManager.FillGenerateBiomeData(GetPosition().xz(), _data);
		foreach (var item in _data.Result)
		{
			var biome = item.Key;
			var value = item.Value.Value;
			_buffer.Clear();
			var effects = biome.GetComponents(_buffer);
			if (effects == null)
				continue;
			for (int i = 0; i < effects.Count; i++)
			{
					var effect = effects[i];
					// Effects are applied again on every update with the current weight, not only
					// when the object first enters a biome.
					effect.Apply(GetEntityStats(), value);
					_effectsThisThink.Add(effect);
			}
		}
		foreach (var eff in _effectsLastThink)
		{
			if (eff == null) continue;
			if (_effectsThisThink.Contains(eff))
				continue;
			eff.Remove(_entityStats);
		}
		// The current set becomes the last set for the next comparison, and the old set is cleared
		// at the start of the next call.
		ArrayExtensions.Swap(ref _effectsThisThink, ref _effectsLastThink);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (_entityStats)
		{
			_entityStats.OnEventPublished -= EntityStatsOnOnEventPublished;
		}
		if (_onEntityDie != null)
		{
			_onEntityDie.RemoveAllListeners();
		}
	}
}
