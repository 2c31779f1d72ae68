/*
 * Tracks which construction attachment (identifier plus attachment index) a player targets, and
 * keeps a networked ghost in step with it. The setters mark the state dirty. Update then sends the
 * target once: clients refresh their proxy and ask the server, and the server rebuilds its ghost
 * in UpdateServer and forwards the target to other clients except the owner. The server spawns the
 * ghost owned by the player and sends its view ID to the owner, whose RPCSetProxyGhost binds
 * ProxyConstructionPrefab. In hammer mode the server only accepts the removal prefab or prefabs
 * shown in the browser.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Manages items that can build structures.
/// </summary>
[SDKScript]
public class PlayerConstructionManager : HurtMonoBehavior
{
    private Inventory _storage;
    private EquippedHandlerOwner _equippedHandlerOwner;
    /// <summary>
    /// Set by the setters and SetDirty, and cleared in Update, which sends one RPC per dirty frame.
    /// </summary>
    private bool _dirty;

    public UnityEngine.Color CurrentColor { get; private set; }

    public ConstructionPrefabServer ServerConstructionPrefab { get; private set; }
    public ConstructionPrefabProxy ProxyConstructionPrefab { get; private set; }

    public ImpulseSoundConfig OnSuccessPlacedSound;
    public ImpulseSoundConfig OnFailurePlacedSound;

    public bool ConstructionActive;

    public bool IsHammer;

    /// <summary>
    /// RPC handlers and Teardown write this field directly to skip the dirty flag, so values
    /// received over the network are not sent back.
    /// </summary>
    private ConstructionAttachmentIdentifier __targetIdentifier;

    public ConstructionAttachmentIdentifier TargetIdentifier
    {
        get
        {
            return __targetIdentifier;
        }
        set
        {
            // Assigning an equal identifier does not mark the state dirty, so nothing is resent.
            if (Equals(__targetIdentifier, value))
            {
                return;
            }
            __targetIdentifier = value;
            if (IsHammer)
            {
                LastHammerIdentifier = __targetIdentifier;
            }

            _dirty = true;
        }
    }

    private byte __targetIndex;

    public byte TargetIndex
    {
        get { return __targetIndex; }
        set
        {
            if (__targetIndex == value)
                return;

            __targetIndex = value;
            _dirty = true;
        }
    }

    /// <summary>
    /// Holds the last target chosen while IsHammer was true; Teardown does not reset it.
    /// </summary>
    public ConstructionAttachmentIdentifier LastHammerIdentifier;
    
    // Awake
    public void Awake() 
    {
        _storage = GetComponent<Inventory>();
        _equippedHandlerOwner = GetComponent<EquippedHandlerOwner>();
    }

    /// <summary>
    /// On the server this destroys the network ghost. It then resets the state through the backing
    /// fields, so no RPC follows, and _allowInNeutral goes back to true.
    /// </summary>
    public void Teardown()
    {
        if (ServerConstructionPrefab && uLink.Network.isServer)
        {
            HNetworkManager.Instance.NetDestroy(ServerConstructionPrefab.networkView);
        }

        IsHammer = false;
        ConstructionActive = false;
        ServerConstructionPrefab = null;
        ProxyConstructionPrefab = null;
        __targetIdentifier = new ConstructionAttachmentIdentifier();
        __targetIndex = 0;
        _dirty = false;
        _allowInNeutral = true;

        if (AlertPanelManager.HasInstance())
        {
            AlertPanelManager.Instance.RemoveAlert("Construction");
        }
    }

   

    #region mg server authority interface
    /// <summary>
    /// The server branch uses the setters, so the next Update sends an empty target. The client
    /// branch writes the fields directly, so nothing is sent.
    /// </summary>
    private void DestroyCurrentPrefab()
    {
        if (ServerConstructionPrefab && uLink.Network.isServer)
        {
            HNetworkManager.Instance.NetDestroy(ServerConstructionPrefab.networkView);
            
            ServerConstructionPrefab = null;
            TargetIdentifier = new ConstructionAttachmentIdentifier();
            TargetIndex = 0;
        }

        if (uLink.Network.isClient)
        {
            ProxyConstructionPrefab = null;
            __targetIdentifier = new ConstructionAttachmentIdentifier();
            __targetIndex = 0;
        }
    }

    /// <summary>
    /// Advances the mover to its next local attachment point and copies the new index into
    /// TargetIndex; if the index changed, the next Update sends it.
    /// </summary>
    public void RotateProxyGhost()
    {
        if (ProxyConstructionPrefab == null)
            return;

        ProxyConstructionPrefab.Mover.IncrementLocalAttachmentPoint();

        TargetIndex = ProxyConstructionPrefab.Mover.GetCurrentLocalAttachmentIndex();
    }

    #endregion

    #region proxy client logic

    public void UpdateProxy()
    {
        // Returns early when there is no target, no proxy yet or construction is inactive;
        // RPCSetProxyGhost calls this again once the proxy exists.
        if (TargetIdentifier.IsEmpty() || ProxyConstructionPrefab == null || !ConstructionActive)
            return;

        ProxyConstructionPrefab.SetAttachmentIdentifier(TargetIdentifier);
        ProxyConstructionPrefab.Mover.SetAttachmentIndex(TargetIndex);
        ProxyConstructionPrefab.AllowInNeutral = _allowInNeutral;

        UpdateToolTip();
    }

    public void UpdateToolTip()
    {
        ConstructionAttachmentIdentifier id = TargetIdentifier;
        if (id.IsEmpty() || ProxyConstructionPrefab == null || !ConstructionActive)
        {
            AlertPanelManager.Instance.RemoveAlert("Construction");
            return;
        }

        var limitConfig = ProxyConstructionPrefab.GetBuildLimitConfiguration();

        // In hammer mode the tip shows cost, limit type, how many placements the inventory can
        // afford, and the menu binding.
        if (IsHammer)
        {
            string capacityString = string.Empty;
            PlacementProperties placementProperties = ProxyConstructionPrefab.GetCurrentPlacementProperties();
            if(placementProperties == null)
            {
                AlertPanelManager.Instance.RemoveAlert("Construction");
                return;
            }

            if (placementProperties.UseResourceCost && placementProperties.ResourceCostItem != null)
            {
                int invCount = _storage.CountItem(placementProperties.ResourceCostItem);
                // Affordable placements are the item count divided by the cost per placement,
                // floored; for example, 25 items at a cost of 10 gives "2".
                capacityString = Mathf.FloorToInt(invCount/(float) placementProperties.ResourceCostCount).ToString();
            }
            else
            {
                capacityString = "Misc/Infinite".TryTranslation();
            }

            string tipFormat = "EquipmentHUD/Construction Menu Context".TryTranslation();

            string binding = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("ConstructionMenu").TryTranslation();
            AlertPanelManager.Instance.TipAlert("Construction", tipFormat.SafeFormat(limitConfig.Cost, limitConfig.Type.TryTranslation(), capacityString, binding), 999);
        }
        else
        {
            // Outside hammer mode the tip shows the equipped item's stack size instead, and is
            // removed if nothing is equipped.
            ItemObject equippedItem = _equippedHandlerOwner.GetEquippedItem();
            if (equippedItem != null)
            {
                string tipFormat = "EquipmentHUD/Construction Menu Item Context".TryTranslation();
                string stackDisplay = equippedItem.StackSize.ToString();
                AlertPanelManager.Instance.TipAlert("Construction", tipFormat.SafeFormat(limitConfig.Cost, limitConfig.Type.TryTranslation(), stackDisplay), 999);
            }
            else
            {
                AlertPanelManager.Instance.RemoveAlert("Construction");
            }
        }
    }
    #endregion

    #region owning server construction logic

    /// <summary>
    /// Clears the target when it is empty, construction is inactive or no prefab matches. A ghost
    /// whose prefab config matches the new identifier is kept and only gets the new identifier and
    /// index; otherwise the ghost is replaced.
    /// </summary>
    private void UpdateServer()
    {
        ConstructionAttachmentIdentifier id = TargetIdentifier;
        if (id.IsEmpty() || !ConstructionActive)
        {
            ClearPrefab();
            return;
        }

        NetworkInstantiateConfig targetPrefab = ConstructionAttachmentManager.Instance.GetAttachmentPrefab(TargetIdentifier);
        if(targetPrefab == null)
        {
            ClearPrefab();
            return;
        }

        
        // remove existing prefab if needs to be changed
        if (ServerConstructionPrefab != null && !ServerConstructionPrefab.CurrentIdentifier.Equals(TargetIdentifier))
        {
            // This stays null when the ghost's identifier is empty; since targetPrefab is non-null
            // here, that always counts as a different prefab and the ghost is destroyed.
            NetworkInstantiateConfig currentPrefab = null;
            if(!ServerConstructionPrefab.CurrentIdentifier.IsEmpty())
            {
                currentPrefab = ConstructionAttachmentManager.Instance.GetAttachmentPrefab(ServerConstructionPrefab.CurrentIdentifier);
            }

            if (targetPrefab != currentPrefab)
            {
                HNetworkManager.Instance.NetDestroy(ServerConstructionPrefab.networkView);
                ServerConstructionPrefab = null;
            }
        }

        if (ServerConstructionPrefab == null)
        {
            // create new ghost
            ServerConstructionPrefab = CreateNewConstructionPrefabServer(targetPrefab);
        }

        // Creation returns null when the prefab config is null.
        if (ServerConstructionPrefab == null)
        {
            Debug.LogWarning("Failed to create new ConstructionPrefabServer for targetPrefab " + targetPrefab);
            return;
        }


        // Identifier, index and neutral flag are pushed to the ghost on every call, including when
        // the existing ghost was kept.
        ServerConstructionPrefab.SetAttachmentIdentifier(TargetIdentifier);
        ServerConstructionPrefab.Mover.SetAttachmentIndex(TargetIndex);
        ServerConstructionPrefab.AllowInNeutral = _allowInNeutral;
    }

    private void ClearPrefab()
    {
        // This setter can mark the state dirty again during Update; the Equals guard stops it
        // repeating once the target is already empty.
        TargetIdentifier = new ConstructionAttachmentIdentifier();
        DestroyCurrentPrefab();
    }
    #endregion

    #region serialization
    public void SetDirty()
    {
        _dirty = true;
    }
    
    private void Update()
    {
        if (!_dirty)
            return;

        // Cleared before sending. The message is a bool "has target", followed by the serialised
        // identifier and an index byte only when true; both RPC handlers read it in this order.
        _dirty = false;

        var stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        stream.Stream.WriteBoolean(!TargetIdentifier.IsEmpty());
        if (!TargetIdentifier.IsEmpty())
        {
            TargetIdentifier.Serialise(stream.Stream);
            stream.Stream.WriteByte(TargetIndex);
        }

        if (uLink.Network.isClient)
        {
            UpdateProxy();
            // Clients ask the server for the new target.
            RPCS("RPCRequestPrefabServer", uLink.RPCMode.Server, true, stream);
        }
        else
        {
            UpdateServer();
            // The server forwards its target to every other client except the owner.
            RPCS("RPCSetPrefabClient", uLink.RPCMode.OthersExceptOwner, true, stream, null);
        }
    }

    /// <summary>
    /// Reads the format written by Update. Outside hammer mode, the received identifier is replaced
    /// with the server's current one, so only the index takes effect. The fields are written
    /// directly, so these assignments do not set _dirty.
    /// </summary>
    [uLink.RPC]
    public void RPCRequestPrefabServer(uLink.BitStream stream)
    {
        if (!stream.ReadBoolean())
        {
            DestroyCurrentPrefab();
            return;
        }

        ConstructionAttachmentIdentifier identifier = new ConstructionAttachmentIdentifier(stream);
        byte index = stream.ReadByte();

        if (identifier.IsEmpty())
        {
            __targetIdentifier = new ConstructionAttachmentIdentifier();
            DestroyCurrentPrefab();
            return;
        }


        if (!IsHammer)
        {
            identifier = __targetIdentifier;
        }
        else
        {
            NetworkInstantiateConfig targetPrefab = ConstructionAttachmentManager.Instance.GetAttachmentPrefab(identifier);

            if (targetPrefab != Singleton<RuntimeAssetManager>.Instance.RefList.RemovalConstructionItemPrefab)
            {
                // Takes the first prefab registered for the identifier; the request is dropped if
                // there is none.
                var target = ConstructionAttachmentManager.Instance.GetAttachmentPrefabsFromIdentifier(identifier).Values.FirstOrDefault();
                if (target == null)
                    return;

                if (!target.GetConstructionAttachmentProperties().ShowInBrowser)
                {
                    Debug.LogWarning("Client trying to equip prefab that isn't in browser for hammer b");
                    return;
                }
            }
        }



        // Any accepted request turns construction on.
        ConstructionActive = true;
        __targetIndex = index;
        __targetIdentifier = identifier;

        if (IsHammer)
        {
            LastHammerIdentifier = TargetIdentifier;
        }

        if (uLink.Network.isClient)
        {
            UpdateProxy();
        }
        else
        {
            UpdateServer();
        }
    }

    /// <summary>
    /// Mirrors the server handler on other clients, but leaves ConstructionActive unchanged, so
    /// UpdateProxy applies the target only if construction is already active.
    /// </summary>
    [uLink.RPC]
    public void RPCSetPrefabClient(uLink.BitStream stream)
    {
        if (!stream.ReadBoolean())
        {
            DestroyCurrentPrefab();
            return;
        }

        ConstructionAttachmentIdentifier id = new ConstructionAttachmentIdentifier(stream);
        byte index = stream.ReadByte();
        if (id.IsEmpty())
        {
            __targetIdentifier = new ConstructionAttachmentIdentifier();
            DestroyCurrentPrefab();
            return;
        }
        
        __targetIndex = index;
        __targetIdentifier = id;
        if (IsHammer)
        {
            LastHammerIdentifier = TargetIdentifier;
        }

        UpdateProxy();
    }
    #endregion




    #region Server construction functions

    private ConstructionPrefabServer CreateNewConstructionPrefabServer(NetworkInstantiateConfig networkInstantiateConfig)
    {

        if (networkInstantiateConfig == null)
        {
            Debug.LogWarning("Couldn't create new ConstructionPrefabServer as NetworkInstantiateConfig was null!");
            return null;
        }

        // The ghost is spawned at the origin, owned by the same player as this object.
        GameObject construction = HNetworkManager.Instance.NetInstantiate(networkView.owner, networkInstantiateConfig, Vector3.zero, Quaternion.identity, GameManager.GetSceneTime(), ushort.MaxValue, false);

        var serverConstruction = construction.GetComponent<ConstructionPrefabServer>();
        // Sends the ghost's view ID to the owning player so its proxy can bind to it.
        SetProxyConstructionPrefab(serverConstruction.networkView.viewID, networkView.owner, TargetIdentifier);

        return serverConstruction;
    }

    public void SetProxyConstructionPrefab(HNetworkViewID ghostViewId, uLink.NetworkPlayer player, ConstructionAttachmentIdentifier identifier)
    {
        var stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        stream.Stream.WriteHNetworkViewID(ghostViewId);
        RPCS("RPCSetProxyGhost", player, true, stream);
    }

    /// <summary>
    /// Looks up the view by the received ID, requires a ConstructionPrefabProxy on it, then applies
    /// the current target through UpdateProxy.
    /// </summary>
    [uLink.RPC]
    public void RPCSetProxyGhost(uLink.BitStream stream)
    {
        HNetworkViewID constructionID = stream.ReadHNetworkViewID();
        HNetworkView constructedView = HNetworkManager.Instance.FindView(constructionID);
        if (constructedView == null)
        {
            Debug.LogError("Couldnt find ghost network view as expected. ViewId: " + constructionID);
            return;
        }

        ProxyConstructionPrefab = constructedView.GetComponent<ConstructionPrefabProxy>();
        if (ProxyConstructionPrefab == null)
        {
            Debug.LogError("No ConstructionPrefabProxy component found on GhostProxy " + constructedView.name, constructedView);
            return;
        }

        UpdateProxy();
    }


    #endregion



    /// <summary>
    /// Client sets proxy color directly, not synced beteen server and proxy for simplicity
    /// </summary>
    /// <param name="color"></param>
    public void SetProxyColor(Color32 color)
    {
        this.RPC("RPCSetColor", uLink.RPCMode.Server, color);
        // Sets the color locally and sends it to the server; RPCSetColor only stores the received
        // value.
        CurrentColor = color;
    }

    [uLink.RPC]
    public void RPCSetColor(Color32 color)
    {
        CurrentColor = color;
    }


    /// <summary>
    /// False until SetAllowInNeutral or Teardown changes it. Setting it does not mark the state
    /// dirty, so the ghost picks it up on its next UpdateProxy or UpdateServer.
    /// </summary>
    private bool _allowInNeutral;

    public void SetAllowInNeutral(bool allowNeutralBuilding)
    {
        _allowInNeutral = allowNeutralBuilding;
    }
}
