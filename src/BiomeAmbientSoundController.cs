/*
 * Drives biome ambience for the focused player. Every UpdateTime seconds it samples biome
 * strengths at the player's horizontal position. The first time a biome appears, it takes an
 * IAmbientSource from that biome's components and registers it with Non3DSoundManager. Each
 * sampled source gets its biome's strength as weight, and known sources missing from the sample
 * get 0. All sources are zeroed when there is no player, no BiomeManager or no biome data. The
 * player is captured when the state changes to ClientPlaying, and any other state silences
 * everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class BiomeAmbientSoundController : Singleton<BiomeAmbientSoundController>
{
    public AudioMixerGroup MixerGroup;
    private Dictionary<HurtBiome, IAmbientSource> _biomeSourceMapping;
    private HashSet<IAmbientSource> _clearCache;
    private List<IAmbientSource> _allSources;

    private BiomeCellData _data;
    private IBiomeAffectedObject _focusedPlayer;
    private BinaryEffectManagerPlayerOwner _binaryEffectManager;

    private float _lastUpdateTime;

    public float UpdateTime = 0.5f;

    public override void Awake()
    {
        // Without a GameManager the collections stay null, which StopAll's null check covers.
        if (!GameManager.HasInstance())
        {
            return;
        }
        base.Awake();

        GameManager.Instance.OnGameStateChange += OnGameStateChange;
        _allSources = new List<IAmbientSource>();
        _biomeSourceMapping = new Dictionary<HurtBiome, IAmbientSource>();
        _clearCache = new HashSet<IAmbientSource>();
        _data = new BiomeCellData();
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPlaying)
        {
            GameObject player = GameManager.Instance.FocusedPlayer;
            if (player == null)
            {
                Debug.LogError("Failed to get focused player!");
                return;
            }

            _focusedPlayer = player.GetComponentByInterface<IBiomeAffectedObject>();
            if (_focusedPlayer == null)
            {
                Debug.LogError("Failed to get BiomeObject on focused player!");
                return;
            }

            _binaryEffectManager = player.GetComponent<BinaryEffectManagerPlayerOwner>();
            if (_binaryEffectManager == null)
            {
                Debug.LogError("Failed to get EffectManagerPlayerOwner on focused player!");
                return;
            }
        }
        else
        {
            StopAll();
        }
    }

    private void Update()
    {
        // Equals(null) also catches a destroyed Unity object held through the interface, which the
        // plain null test misses.
        if (_focusedPlayer == null || _focusedPlayer.Equals(null) || LevelSingleton<BiomeManager>.LevelInstance == null)
        {
            StopAll();
            return;
        }

        float time = Time.time;
        // With UpdateTime 0.5, a full refresh happens at most twice a second.
        if (time < _lastUpdateTime + UpdateTime)
        {
            return;
        }
        _lastUpdateTime = time;

        Vector2 playerPos = _focusedPlayer.GetPosition().xz();
        LevelSingleton<BiomeManager>.LevelInstance.FillGenerateBiomeData(playerPos, _data);
        if (_data.Result.Count == 0)
        {
            StopAll();
            return;
        }

        // _clearCache collects the sources weighted in this pass. The loop below zeroes every
        // other known source, for example a forest source once the player has walked fully into
        // desert.
        _clearCache.Clear();
        foreach (KeyValuePair<HurtBiome, BiomeCellData.BiomeStrengthData> keyValuePair in _data.Result)
        {
            HurtBiome biome = keyValuePair.Key;
            float value = keyValuePair.Value.Value;
            IAmbientSource source;
            if (!_biomeSourceMapping.TryGetValue(biome, out source) || source == null)
            {
                IAmbientSource newSource = biome.GetComponentByInterface<IAmbientSource>();
                if (newSource == null)
                {
                    continue;
                }
                newSource.Label = biome.name;
                _biomeSourceMapping.Add(biome, newSource);
                _allSources.Add(newSource);
                Non3DSoundManager.Instance.AddAmbientSource(newSource);
                source = newSource;
            }
            source.SetWeight(value);
            _clearCache.Add(source);
        }

        for (int i = _allSources.Count - 1; i >= 0; i--)
        {
            IAmbientSource source = _allSources[i];
            if (!_clearCache.Contains(source))
            {
                source.SetWeight(0);
            }
        }
    }

    private void StopAll()
    {
        if (_allSources == null)
        {
            return;
        }

        for (int i = 0; i < _allSources.Count; i++)
        {
            _allSources[i].SetWeight(0);
        }
    }
}
