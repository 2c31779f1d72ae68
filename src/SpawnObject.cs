/*
 * Component on a networked spawned object that rebuilds its setup when instantiated. It unpacks
 * level and seed from the network initial data and picks either the serialized builder or a
 * database override. It then records the spawn source data and runs the builder with a HurtRandom
 * seeded from that seed. It also collects float render properties and writes them into material
 * property blocks passed to it.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[SDKScript(InheritOveride = "HurtMonoBehavior")]
public class SpawnObject : HurtMonoBehavior, IOnChildRenderReceiver
{
    public SpawnObjectBuilder Builder;


    [NonSerialized]
    public ushort SpawnedLevel;
    [NonSerialized]
    public ushort SpawnedSeed;
    [NonSerialized]
    public ERarity SpawnedRarity;

    private SpawnObjectBuilder _effectiveBuilder;


    public SpawnEventSourceData SpawnSourceData;

    private List<Tuple<string, float>> _renderStringProperties = new List<Tuple<string, float>>();

    private void OnNetInstantiate()
    {
        ushort overrideLevel;
        ushort seed;
        SpawnUtilities.UnpackInitialData(networkView.InitialData, out overrideLevel, out seed);
        // Every instance starts as Common; OverrideSpawnData can later replace level and rarity
        // while keeping the position.
        SpawnedRarity = ERarity.Common;

        ushort overrideSpawnAsset = networkView.InitialDataPlus;
        _effectiveBuilder = Builder;
        // ushort.MaxValue means no override; any other value indexes the runtime database's
        // SpawnObjectBuilder entries.
        if (overrideSpawnAsset != ushort.MaxValue)
        {
            _effectiveBuilder = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceFromIndex<SpawnObjectBuilder>(overrideSpawnAsset);
        }

        // Properties from an earlier instantiation are dropped before the builder can add new
        // ones.
        _renderStringProperties.Clear();

        // Source data is set even when no builder exists, so OverrideSpawnData always has a
        // position to keep. SpawnedLevel and SpawnedSeed stay unset in that case.
        SpawnSourceData = new SpawnEventSourceData(overrideLevel, SpawnedRarity, gameObject.transform.position);

        if (_effectiveBuilder == null)
        {
            return;
        }

        SpawnedLevel = overrideLevel;
        SpawnedSeed = seed;

        _effectiveBuilder.BuildPrefab(gameObject, SpawnSourceData, new HurtRandom(seed));
    }

    public void OverrideSpawnData(ushort level, ERarity rarity)
    {
        SpawnSourceData = new SpawnEventSourceData(level, rarity, SpawnSourceData.Position);
    }

    public void AddRenderFloatProperty(string property, float value)
    {
        _renderStringProperties.Add(new Tuple<string, float>(property, value));
    }

    /// <summary>
    /// Writes every collected property into the block in insertion order, so a name added twice
    /// ends with the later value.
    /// </summary>
    public void ProcessBlock(MaterialPropertyBlock block)
    {
        for(int i = 0; i < _renderStringProperties.Count; ++i)
        {
            var kvp = _renderStringProperties[i];
            block.SetFloat(kvp.First, kvp.Second);
        }
    }
}
