/*
 * Holds a player's appearance choice (base mesh, hair and beard index, where −1 means none) and
 * applies it to the mesh attachments. The owner changes it with SetConfig, which also saves it to
 * PlayerPrefs. UpdateConfig, run on OnSpawn or ForceConfigUpdate, sends the choice to the server
 * and applies it locally. The server checks the indices, falls back to the default when they are
 * invalid, stores the result on the player identity, and rebroadcasts it as a buffered RPC. Other
 * peers apply it in RPCProxySyncCustomisation.
 */
using UnityEngine;

public class PlayerCustomisationManager : HurtMonoBehavior
{
    /// <summary>
    /// The default is base mesh 0 with no hair and no beard.
    /// </summary>
    private PlayerMeshSetup _config = new PlayerMeshSetup()
                                      {
                                          BaseMeshIndex = 0,
                                          HairIndex = -1,
                                          BeardIndex = -1
                                      };

    private bool _dirty = false;

    public PlayerMeshSetup Config
    {
        get { return _config; }
    }

    private EntityReferenceCache _refCache;
    private MeshAttachmentManager _meshManager = null;

    private void Awake()
    {
        _refCache = GetComponent<EntityReferenceCache>();
        // The server gets no mesh manager, so _meshManager stays null there.
        if (!uLink.Network.isServer)
        {
            _meshManager = _refCache.RenderManager.MeshManager;
        }
        
        // Marked dirty so the first OnSpawn pushes the config even if SetConfig was never called.
        _dirty = true;
    }

    public void OnSpawn()
    {
        if (_dirty)
        {
            UpdateConfig();
            _dirty = false;
        }
    }

    public void SetConfig(PlayerMeshSetup config)
    {
        if (!networkView.isOwner)
        {
            Debug.LogError("customisation config can only be set by player owner");
            return;
        }

        if (!config.Equals(_config))
        {
            _config.BaseMeshIndex = config.BaseMeshIndex;
            _config.BeardIndex = config.BeardIndex;
            _config.HairIndex = config.HairIndex;
            _dirty = true;
            // Saved right away but not sent; that waits for the next OnSpawn or ForceConfigUpdate.
            _config.WriteToPlayerPrefs();
        }
    }

    public void ForceConfigUpdate()
    {
        UpdateConfig();
    }

    private void UpdateConfig()
    {
        RPC("RPCSyncCustomisation", uLink.RPCMode.Server, _config);
        SetPlayerCustomisation(_meshManager, _config);
    }

    /// <summary>
    /// Base index must lie in [0, count − 1]; hair and beard in [−1, count − 1], where −1 means
    /// none.
    /// </summary>
    private static bool IsConfigValid(PlayerMeshSetup config)
    {
        var customisationOptions = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;

        if (config.BaseMeshIndex < 0 || config.BaseMeshIndex > customisationOptions.Configs.Length - 1)
        {
            // error
            return false;
        }

        PlayerCustomisationConfig customisation = customisationOptions.Configs[config.BaseMeshIndex];

        if (config.HairIndex < -1 || config.HairIndex > customisation.HairOptions.Length - 1)
        {
            // error
            return false;
        }

        if (config.BeardIndex < -1 || config.BeardIndex > customisation.FacialOptions.Length - 1)
        {
            // error
            return false;
        }

        return true;
    }

    [uLink.RPC]
    public void RPCSyncCustomisation(PlayerMeshSetup config)
    {
        if (!IsConfigValid(config))
        {
            Debug.LogWarningFormat("Invalid customisation config from {0}, setting to default", networkView.owner);
            config = new PlayerMeshSetup()
                            {
                                BaseMeshIndex = 0,
                                BeardIndex = -1,
                                HairIndex = -1
                            };
        }

        _config = config;
        PlayerIdentity id = Singleton<GameManager>.Instance.GetIdentity(networkView.owner);
        if (id != null)
        {
            id.Customisation = _config;
        }

        // Earlier buffered calls are removed first, so late joiners get only the latest
        // customisation.
        RemoveRPCsByName("RPCProxySyncCustomisation");
        RPC("RPCProxySyncCustomisation", uLink.RPCMode.OthersBuffered, _config);
    }

    [uLink.RPC]
    public void RPCProxySyncCustomisation(PlayerMeshSetup config)
    {
        _config = config;
        SetPlayerCustomisation(_meshManager, config);
    }

	public static void SetPlayerCustomisation(MeshAttachmentManager meshManager, PlayerMeshSetup config)
	{
        var customisationOptions = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;

        // Indices are not checked here; an out-of-range index throws IndexOutOfRangeException.
        PlayerCustomisationConfig customisation = customisationOptions.Configs[config.BaseMeshIndex];

        MeshAttachmentDefaults baseDefaults = customisation.BaseMesh;

        meshManager.Character = customisation.Character;
        
        // Defaults are reset before hair and beard are added, so −1 leaves only the base mesh
        // defaults.
        meshManager.SetDefaults(baseDefaults);

        if (config.HairIndex != -1)
        {
            meshManager.AddAsDefault(EDefaultMeshTypes.Hair, customisation.HairOptions[config.HairIndex]);
        }

        if (config.BeardIndex != -1)
        {
            meshManager.AddAsDefault(EDefaultMeshTypes.Beard, customisation.FacialOptions[config.BeardIndex]);
        }
	}
}
