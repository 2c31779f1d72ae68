/*
 * Registers the loaded level root with RuntimeAssetManager and runs level setup once loading
 * finishes. When no GameManager exists, Start only spawns a default camera with FlyCamera.
 * Otherwise it destroys any root already registered and records itself, so the newest root wins.
 * OnDestroy clears the registration only when it still points here, so destroying an older root
 * doesn't unregister the newer one.
 */
using UnityEngine;
using uLink;

[SDKScript(InheritOveride = "LevelSingleton<LevelRootRegister>", Full = true)]
public class LevelRootRegister : LevelSingleton<LevelRootRegister>
{
	[HideInInspector]
	public HurtworldLevelWorkshopConfiguration LevelWorkshopConfiguration;
	public Vector3 CenterOfMap;
	public Vector3 Size;
	public GameModeConfiguration GameModeConfiguration;
	public SkyboxParameters SkyboxParameters = new SkyboxParameters();

	private void Start()
	{
		if (!Singleton<GameManager>.HasInstance())
		{
			Instantiate(Resources.Load<GameObject>("DefaultCamera")).AddComponent<FlyCamera>();
		}
		else
		{
			RuntimeAssetManager instance = Singleton<RuntimeAssetManager>.Instance;
			if (instance.LevelRoot != null)
			{
				Destroy(instance.LevelRoot.gameObject);
				Debug.Log("Multiple level roots loaded");
			}
			instance.LevelRoot = this;
		}
	}

	private void OnDestroy()
	{
		if (Singleton<RuntimeAssetManager>.HasInstance())
		{
			if (Singleton<RuntimeAssetManager>.Instance.LevelRoot == this)
				Singleton<RuntimeAssetManager>.Instance.LevelRoot = null;
		}
	}

	/// <summary>
	/// Servers destroy every component whose type has StripComponentOnServerAttribute, strip the
	/// level, then unload unused assets and collect garbage. Clients instead give each Light a
	/// TrackedLight, strip client-marked types, and load the workshop sprites. Both then initialise
	/// any CitySurvivalManager.
	/// </summary>
	public void OnLevelLoadFinished()
	{
		Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesAnimationControllers();

		if (Network.isServer)
		{
			if (Singleton<GameManager>.Instance.StrippingEnabled)
			{
				// Stripping is skipped when GameManager.StrippingEnabled is false, but the asset
				// unload and collection below still run.
				var listOfTypes = TypeExtensions.GetAllTypesWithAttribute<StripComponentOnServerAttribute>();
				foreach (var type in listOfTypes)
					foreach (var o in FindObjectsOfType(type))
						Destroy(o);
				
				gameObject.StripLevelObjectForServer();
			}
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		else
		{
			foreach (var light in FindObjectsOfType<Light>())
				light.gameObject.GetOrAddComponent<TrackedLight>();

			if (Singleton<GameManager>.Instance.StrippingEnabled)
			{
				var listOfTypes = TypeExtensions.GetAllTypesWithAttribute<StripComponentOnClientAttribute>();
				foreach (var type in listOfTypes)
					foreach (var o in FindObjectsOfType(type))
						Destroy(o);

				gameObject.StripLevelObjectForClient();
			}

			var sprites = LevelWorkshopConfiguration.Sprites;
			SpriteResourceLoader.AddSprites(sprites, true);
		}
		var citySurvivalManager = FindObjectOfType<CitySurvivalManager>();
		if (citySurvivalManager != null)
			citySurvivalManager.TriggerInit();
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the map bounds in the editor, with Size as the full extent of the box around
		// CenterOfMap.
		Gizmos.DrawWireCube(CenterOfMap, Size);
	}

}
