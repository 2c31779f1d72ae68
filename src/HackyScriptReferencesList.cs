/*
 * Asset that gathers in one place references to shared prefabs, spawn configurations and default
 * settings, such as player, world item, loot cache and clan entries, plus crosshair, storage,
 * rarity and sound defaults. It holds no logic; its fields are only read.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds an Assets/RefList entry to the editor's Create menu for making instances.
/// </summary>
[HurtDBPublish]
[CreateAssetMenu(menuName = "Assets/RefList")]
[SDKScript(Full = true)]
public class HackyScriptReferencesList : HurtDataBaseScriptableObject
{
    public GameObject AttachmentPointVisualisation;
    public NetworkInstantiateConfig PlayerEntity;
    public GameObject FPSPrefab;
    public CrosshairProfile DefaultCrosshairProfile;
    public NetworkInstantiateConfig WorldItemPrefab;
    public PlayerCustomisationOptions PlayerCustomisationConfig;
    public StorageConfig DefaultStorageConfig;
    public RarityMapping DefaultRarityMapping;
    public ItemGeneratorStaticAsset BlueprintGenerator;
    public HurtUIBuilder UIBuilder;
    public NetworkInstantiateConfig RemovalConstructionItemPrefab;
    public GameModeConfiguration DefaultConfiguration;
    public NetworkInstantiateConfig LootCachePrefab;
    public NetworkInstantiateConfig PlayerLootCache;
    public EntityFluidEffectKeyDatabase EntityEffectDatabase;
    public NoBuildZoneSphere NoBuildZonePrefab;
    public KeyObject VehicleChassisSlotKey;
    public ItemGeneratorAsset AmberItem;
    public SoundFalloffProfile DefaultSoundFalloffCurve;
    public NetworkInstantiateConfig GhostSleeperPrefab;
    public ItemGeneratorAsset RecycledFragmentItem;
    public GameObject NetworkedMapMarker;
    public NetworkInstantiateConfig ClanPrefab;
    public ItemDisplayDataSubRenderer DataSubRendererPrefab;
    public NetworkInstantiateConfig Airdrop;
}
