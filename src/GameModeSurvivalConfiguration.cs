/*
 * Unity asset holding the survival mode's settings, consumed by GameModeSurvival through
 * Configuration. GetLogicType ties the asset to that class, and Awake caches the sleeper's network
 * instantiate config, which stays null if no sleeper prefab is assigned.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Game Modes/Survival")]
public class GameModeSurvivalConfiguration : GameModeConfiguration, IUsesSpawnWindow
{
	public GameObject SpawnWindow;
	/// <summary>
	/// Straight line from value 1 at time 0 to 100 at time 1.
	/// </summary>
	public AnimationCurve ScrapCurve = AnimationCurve.Linear(0f, 1f, 1f, 100f);
	public SleeperServer SleeperPrefab;

	[Header("Respawning")]
	[UnityEngine.Serialization.FormerlySerializedAs("GameOverScreenTimer")]
	public float BaseRespawnTime = 8;
	public float MaxRespawnTime = 30;
	public float RespawnTimeCooldownIncrement = 10;
	public float RespawnTimeCooldownSpeed = 0.1f;

	public EServerPlayerLootMode LootMode = EServerPlayerLootMode.Everything;
	public RecipeList HandcraftRecipeList;
	private NetworkInstantiateConfig _sleeperInstantiateConfig;

	void Awake()
	{
		if (SleeperPrefab != null)
		{
			_sleeperInstantiateConfig = SleeperPrefab.GetComponent<NetworkInstantiateConfig>();
		}
	}

	public override System.Type GetLogicType()
	{
		return typeof(GameModeSurvival);
	}

	public SpawnWindowBase GetSpawnWindow()
	{
		if (SpawnWindow == null)
		{
			return null;
		}

		// Null when no window object is set or it lacks a SpawnWindowBase.
		return SpawnWindow.GetComponent<SpawnWindowBase>();
	}

	public NetworkInstantiateConfig GetSleeperInstantiateConfig()
	{
		return _sleeperInstantiateConfig;
	}
}
