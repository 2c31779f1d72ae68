/*
 * Runs a supply drop on the server. It picks a ground point near the event, flies a networked
 * plane across the level toward it, and spawns a loot crate above that point when the plane
 * arrives. OnNetInstantiate sets the drop point and start time, then SpawnPlane computes the
 * flight path and the delay before the drop. Update polls that delay, calls SpawnDrop once, and
 * later destroys the plane and the event itself. Clients receive only the plane's view ID and
 * rebuild its movement locally, while the crate gets the owner recorded by Deployed and loot for
 * the strongest biome at the drop point.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class AirDropEvent : HurtMonoBehavior, IConstructionDeployedCallback {
    public float DropRadius = 100.0f;
    public float PlaneHeighgt = 900.0f;
    public bool DropIgnoresVelocity;
    public GameObject PlaneObject;
    public float PlaneSpeed = 10.0f;
    public GameObject DropObject;
    public float MapOvershoot = 5000.0f;
    public LootTree Loot;
    public BiomeBoundLoot[] BiomeLoot;
    /// <summary>
    /// Server time at which the flight started; _timeToDrop is measured in seconds from it.
    /// </summary>
    private float _startTime;
    private float _timeToDrop;
    private bool _hasDropped;
    /// <summary>
    /// Crate spawn point: the ground hit plus PlaneHeighgt, so the crate starts at plane altitude
    /// rather than on the ground.
    /// </summary>
    private Vector3 _dropPoint;
    private float _maxSize;
    private GameObject _planeInstance;
    /// <summary>
    /// Horizontal unit heading of the plane, also used to orient and push the crate.
    /// </summary>
    private Vector3 _angleVector;
    private MapMarkerObject _mapMarker;
    private PlayerIdentity _owner;
    
    [System.Serializable]
    public class BiomeBoundLoot {
        public List<HurtBiome> Biomes;
        public LootTree Loot;
    }

    public void Awake() {
        this._mapMarker = base.GetComponent<MapMarkerObject>();
        if(this._mapMarker != null) {
            // Sizes the map marker to span twice DropRadius.
            this._mapMarker.Data.Scale = (Vector3.one * this.DropRadius) * 2f;
        }
    }

    public void OnNetInstantiate() {
        if(!uLink.Network.isServer) {
            return;
        }
        
        // -1 means no plane is scheduled; SpawnPlane replaces it only when a plane is actually
        // spawned.
        this._timeToDrop = -1.0f;
        this._hasDropped = false;
        // Random horizontal point within DropRadius of the event, retried up to 20 times until a
        // downward ray from 1000 m up finds terrain or a construction within 2000 m.
        Vector2 dropTarget = VectorExtensions.xz(base.transform.position) + (Random.insideUnitCircle * this.DropRadius);
        RaycastHit raycastHit = new RaycastHit();
        var wasHit = false;
        for(var i=0; i<20; i++) {
            if(Physics.Raycast(VectorExtensions.x0z(dropTarget, 1000f), Vector3.down, out raycastHit, 2000f, LayerMaskManager.TerrainAndConstructions)) {
                wasHit = true;
                break;
            }

            dropTarget = VectorExtensions.xz(base.transform.position) + (Random.insideUnitCircle * this.DropRadius);
        }

        if(!wasHit) {
            Debug.Log("Couldn't find target location");
        }

        this._dropPoint = (raycastHit.point + (this.PlaneHeighgt * Vector3.up));
        MapMarkerObject marker = base.GetComponent<MapMarkerObject>();
        if(marker != null) {
            marker.Data.Scale = Vector3.one * this.DropRadius;
            marker.InvalidateInfrequent();
        }

        this._startTime = Time.time;
        this.SpawnPlane();
    }

    private void SpawnPlane() {
        if(this.PlaneObject == null) {
            return;
        }

        NetworkInstantiateConfig planeConfig = this.PlaneObject.GetComponent<NetworkInstantiateConfig>();
        if(planeConfig == null) {
            return;
        }
        // Random horizontal direction; the LookRotation below makes it the plane's forward.
        this._angleVector = VectorExtensions.x0z(this.GetPointOnUnitCircleCircumference(), 0f);
        this._maxSize = Mathf.Max(new float[]
        {
            LevelSingleton<LevelRootRegister>.LevelInstance.Size.x,
            LevelSingleton<LevelRootRegister>.LevelInstance.Size.y,
            LevelSingleton<LevelRootRegister>.LevelInstance.Size.z
        });
        // Starts the plane behind the drop point by the largest level dimension plus MapOvershoot,
        // so it crosses the whole level; a size of 4000 and an overshoot of 5000 place it 9000 m
        // back.
        Vector3 position = this._dropPoint + (-this._angleVector * (this._maxSize + this.MapOvershoot));
        Quaternion rotation = Quaternion.LookRotation(this._angleVector);
        this._planeInstance = Singleton<HNetworkManager>.Instance.NetInstantiate(planeConfig, position, rotation, 0, 65535);
        ConstantMover mover = this._planeInstance.GetOrAddComponent<ConstantMover>();
        mover.Velocity = this._angleVector * this.PlaneSpeed;
        // Seconds until the plane is over the drop point, plus 0.4 s; 9000 m at PlaneSpeed 10
        // gives 900 s, so the drop comes at 900.4 s.
        this._timeToDrop = (this._maxSize + this.MapOvershoot) / this.PlaneSpeed;
        this._timeToDrop += 0.4f;
        // Clients get only the plane's view ID and attach their own ConstantMover.
        RPC("RPCSyncPlaneSpawn", uLink.RPCMode.Others, this._planeInstance.HNetworkView().viewID);
    }

    [uLink.RPC]
    public void RPCSyncPlaneSpawn(HNetworkViewID viewId) {
        if(uLink.Network.isServer) {
            return;
        }
        
        var planeView = Singleton<HNetworkManager>.Instance.FindView(viewId);
        if(planeView == null) {
            Debug.Log("Plane not found for AirDropEvent.RPCSyncPlaneSpawn");
            return;
        }

        ConstantMover mover = planeView.gameObject.GetOrAddComponent<ConstantMover>();
        // The plane was spawned facing its heading, so its forward times PlaneSpeed reproduces the
        // server velocity.
        mover.Velocity = planeView.transform.forward * PlaneSpeed;
    }
    
    public void Update() {
        if(!uLink.Network.isServer) {
            return;
        }

        var now = Time.time;
        // _hasDropped makes SpawnDrop fire once; when no plane was spawned _timeToDrop is still
        // -1, so the drop fires on the first Update.
        if(!this._hasDropped && this._startTime + this._timeToDrop < now) {
            this.SpawnDrop();
        }

        // && binds tighter than ||, so cleanup runs once the drop has happened and twice the drop
        // delay has passed (1800.8 s for 900.4 s), or as soon as the plane instance is gone.
        if(this._hasDropped && this._startTime + (this._timeToDrop * 2f) < now || this._planeInstance == null) {
            if(this._planeInstance != null) {
                Singleton<HNetworkManager>.Instance.NetDestroy(this._planeInstance.HNetworkView());
                this._planeInstance = null;
            }

            // Destroys the event itself; the crate is a separate network object and is left in
            // place.
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        }
    }

    private void SpawnDrop()
    {
        AirDropEvent currentPlugin = this;
        // Set before the early returns, so a missing drop prefab or config still counts as dropped
        // and SpawnDrop is not retried.
        this._hasDropped = true;
        if(this.DropObject == null) {
            return;
        }

        NetworkInstantiateConfig dropConfig = this.DropObject.GetComponent<NetworkInstantiateConfig>();
        if(dropConfig == null) {
            return;
        }

        Quaternion rotation = this.DropIgnoresVelocity ? Quaternion.LookRotation(PlaneObject.transform.forward) : Quaternion.FromToRotation(this._angleVector, Vector3.up);
        GameObject crate = Singleton<HNetworkManager>.Instance.NetInstantiate(dropConfig, this._dropPoint, rotation, 0, 65535);
        IOwnershipReceiver ownershipReceiver = crate.GetComponent<IOwnershipReceiver>();
        if(ownershipReceiver != null) {
            // Hands the player recorded in Deployed to the crate; _owner is null if Deployed never
            // ran.
            ownershipReceiver.SetOwner(this._owner);
        }
        if(!DropIgnoresVelocity) {
            Rigidbody crateBody = crate.GetComponent<Rigidbody>();
            // Gives the crate an eighth of the plane's velocity along the heading; PlaneSpeed 10
            // gives 1.25 m/s.
            crateBody.velocity = (this._angleVector * this.PlaneSpeed) / 8f;
        }
        Inventory crateInventory = crate.GetComponent<Inventory>();
        LootTree lootTreeForBiome = this.GetLootTreeForBiome();
        // Rolls items from the biome's loot tree at the drop point; this list is what the
        // OnAirdrop hook receives and what then fills the crate.
        List<ItemObject> items = new List<ItemObject>(LootCalculator.Instance.RollConfig(lootTreeForBiome, new SpawnEventSourceData(1, ERarity.Common, this._dropPoint), false));

        // With no items, the hook is skipped and the crate stays empty.
        if(items.Count < 1) {
            return;
        }

        Oxide.Core.Interface.CallHook("OnAirdrop", currentPlugin.gameObject, this, items);
        if(crateInventory == null) {
            Debug.LogError("Failed to get storage of drop object!");
            return;
        }
        // Capacity is raised before the items are given and trimmed to fit afterward.
        crateInventory.SetMaxCapacity();
        for(int i = 0; i < items.Count; i++) {
            Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(items[i], crateInventory);
        }
        crateInventory.TrimCapacity();
    }

    private LootTree GetLootTreeForBiome() {
        // _cellDataBuffer is static and shared by every instance; its result is read straight
        // after this fill.
        LevelSingleton<BiomeManager>.LevelInstance.FillGenerateBiomeData(VectorExtensions.xz(_dropPoint), _cellDataBuffer);
        HurtBiome strongestBiome = null;
        float strongestValue = 0f;
        foreach(KeyValuePair<HurtBiome, BiomeCellData.BiomeStrengthData> keyValuePair in _cellDataBuffer.Result) {
            // Overlay biomes are skipped, and only a strength above 0 can win, so strongestBiome
            // stays null when no biome qualifies.
            if(keyValuePair.Value.BlendMode != HurtBiomeGridMapping.EBiomeBlendMode.Overlay && keyValuePair.Value.Value > strongestValue) {
                strongestValue = keyValuePair.Value.Value;
                strongestBiome = keyValuePair.Key;
            }
        }

        // The first BiomeLoot entry whose list contains the biome wins.
        for(int i = 0; i < BiomeLoot.Length; i++) {
            if(BiomeLoot[i].Biomes.Contains(strongestBiome)) {
                return BiomeLoot[i].Loot;
            }
        }

        // Falls back to the default loot when no entry matches, including when every biome was an
        // overlay and strongestBiome is null.
        return this.Loot;
    }

    public Vector2 GetPointOnUnitCircleCircumference() {
        // Angle in radians from 0 to 2π; (sin, cos) is unit length, and angle 0 gives (0, 1).
        float angle = Random.Range(0f, 6.28318548f);
        return new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
    }
    
    protected static BiomeCellData _cellDataBuffer = new BiomeCellData();

    public void Deployed(GameObject newObject, EquipEventData eventData) {
        // Records the network owner of the deploying session as the identity later passed to the
        // crate.
        this._owner = Singleton<GameManager>.Instance.GetIdentity(eventData.Session.Handler.networkView.owner);
    }
}
