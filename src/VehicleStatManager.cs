/*
 * Keeps a vehicle's driving parameters in step with its entity stats and runs the vehicle's
 * server-side life cycle: damage, death, disassembly, abandonment and respawn. Awake caches
 * sibling components and one fluid effect per stat key. On the server, stats events then drive
 * health RPCs, slot wear, KillVehicle and DisassembleVehicle. SlowUpdate pushes mass, torque, fuel
 * rate, steering, top speed, traction and storage capacity into the vehicle interfaces, and it
 * counts unattended time. Dead is the shared flag: once it is set, event handling stops,
 * SlowUpdate only returns a short tick, and DoDelayedDestroy network-destroys the object one frame
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Oxide.Core;
using UnityEngine;


[SDKScript]
public class VehicleStatManager : SlowUpdaterRefTracked<VehicleStatManager>, IComponentSerializable
{
    /// <summary>
    /// Limit for the sum of SlowUpdate tick sizes that an unowned vehicle with no passengers may
    /// build up in DestroyTimer before it is destroyed. Being static, it applies to every vehicle
    /// at once.
    /// </summary>
    public static float UnclaimedDestroyTime = 1200;
    
    public NetworkInstantiateConfig CorpsePrefab;
    /// <summary>
    /// Amber given to an owner on death or disassembly is this value times (1 -
    /// AmberProtectionBurnPercent), floored; for example, 100 with a burn of 0.25 gives 75.
    /// </summary>
    public int AmberInsuranceCost;

    /// <summary>
    /// Last health state sent to clients. The Healthy or Unhealthy RPC is resent only when the
    /// quarter-health test flips.
    /// </summary>
    private bool _healthy = true;
    public LootTree LootConfig;
    [NonSerialized]
    public bool Owned;
    [NonSerialized]
    public bool Dead;
    [NonSerialized]
    public float DestroyTimer;
    
    
    private IVehicle _vehicle;
    private IVehiclePowered _vehiclePowered;
    private IVehicleGrounded _vehicleGrounded;
    private IWheeledVehicle _vehicleWheeled;

    private EntityStats _stats;
    private Inventory _storage;

    private IEntityFluidEffect _healthEffect;
    private IEntityFluidEffect _powerEffect;
    private IEntityFluidEffect _tractionEffect;
    private IEntityFluidEffect _topSpeedEffect;
    private IEntityFluidEffect _turnSpeedEffect;
    private Rigidbody _rigidbody;
    private IEntityFluidEffect _weightEffect;
    private IEntityFluidEffect _fuelConsumptionEffect;
    /// <summary>
    /// Built in Awake with an ImpactMultiplier of -0.8 on the VehicleDissasembly key. SlowUpdate
    /// applies it while the vehicle is owned or occupied and removes it otherwise.
    /// </summary>
    private IEntityEffect _dissasemblyNullifier;

    /// <summary>
    /// Scale factors applied on top of the stat values in SlowUpdate; 1 leaves a stat as it is.
    /// </summary>
    public float ThrottleTorqueMultiplier = 1;
    public float TurnSpeedMultiplier = 1;
    public float TopSpeedMultiplier = 1;
    public float TractionMultiplier = 1;

    private IUsable _usable;
    private List<VehiclePassenger> _passengers;

    public EntityFluidEffectKey EnginePower;
    public EntityFluidEffectKey Traction;
    public EntityFluidEffectKey TopSpeed;
    public EntityFluidEffectKey TurnSpeed;
    public EntityFluidEffectKey Weight;
    public EntityFluidEffectKey FuelConsumption;
    public EntityFluidEffectKey VehicleDissasembly;

    /// <summary>
    /// Caches sibling components once. The powered, grounded and wheeled interfaces may be absent,
    /// and SlowUpdate checks each of them before use.
    /// </summary>
    public void Awake()
    {
        this._vehicle = this.GetComponent<IVehicle>();
        this._vehiclePowered = this.GetComponent<IVehiclePowered>();
        this._vehicleGrounded = this.GetComponent<IVehicleGrounded>();
        this._vehicleWheeled = this.GetComponent<IWheeledVehicle>();
        this._stats = this.GetComponent<EntityStats>();
        this._storage = this.gameObject.GetComponent<Inventory>();
        this._rigidbody = this.GetComponent<Rigidbody>();
        this._usable = this.gameObject.GetComponentByInterface<IUsable>();
        this.DestroyTimer = 0.0f;
        // Seats are gathered only here, so HasPassengers sees just the seats that exist when Awake
        // runs.
        this._passengers = new List<VehiclePassenger>(this.gameObject.GetComponentsInChildren<VehiclePassenger>());
        this._dissasemblyNullifier = new EntityEffectFluid(this.VehicleDissasembly, EEntityEffectFluidModifierType.ImpactMultiplier, -.8f);

        // Passing true includes inactive hitboxes, so hits on any of them report to this vehicle's
        // network view and stats.
        foreach (var hitbox in this.GetComponentsInChildren<HitboxIdentifier>(true))
        {
            hitbox.NetworkView = this.networkView;
            hitbox.Stats = this._stats;
        }

        // Without EntityStats, no event handler is attached and every effect field stays null.
        if (this._stats != null)
        {
            this._stats.OnEventPublished += this.StatsOnEventPublished;
            this._powerEffect = this._stats.GetFluidEffect(this.EnginePower);
            this._tractionEffect = this._stats.GetFluidEffect(this.Traction);
            this._topSpeedEffect = this._stats.GetFluidEffect(this.TopSpeed);
            this._turnSpeedEffect = this._stats.GetFluidEffect(this.TurnSpeed);
            this._weightEffect = this._stats.GetFluidEffect(this.Weight);
            this._fuelConsumptionEffect = this._stats.GetFluidEffect(this.FuelConsumption);
            this._healthEffect = this._stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health);
        }
    }

    /// <summary>
    /// Resets the life-cycle flags and resends health. Each RPC is preceded by removing earlier
    /// RPCs of the same name, so only the latest state stays recorded. Health goes out as a byte:
    /// half health gives (byte)127.5, which is 127.
    /// </summary>
    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        this.DestroyTimer = 0.0f;
        this.Dead = false;
        this.Owned = false;
        this._healthy = true;
        float healthPercent = this._healthEffect.GetPercentFull();
        this.RemoveRPCsByName("RPCSetNormalizedHealth");
        this.RPC("RPCSetNormalizedHealth", uLink.RPCMode.Others, (byte) (healthPercent * (float) byte.MaxValue));
        this.RemoveRPCsByName("Unhealthy");
        this.RemoveRPCsByName("Healthy");
    }

    /// <summary>
    /// Clears ownership. A vehicle that is already dead is also destroyed one frame later.
    /// </summary>
    public void OnUnclaim()
    {
        this.Owned = false;
        if (this.Dead)
        {
            this.DoDelayedDestroy();
        }
    }

    /// <summary>
    /// Only events implementing IEventTypeEventData are handled, and every branch needs the server
    /// and a vehicle that is not Dead. Because Die and Disassembled set Dead, the later branches in
    /// the same call are skipped once either has fired.
    /// </summary>
    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        var effectTypeEvent = eventData as IEventTypeEventData;
        if (effectTypeEvent == null)
        {
            return;
        }

        if (!this.Dead && uLink.Network.isServer)
        {
            if (effectTypeEvent.EventType == EEntityEventType.Die)
            {
                this.KillVehicle();
            }
        }
        if (!this.Dead && uLink.Network.isServer && effectTypeEvent.EventType == EEntityEventType.Disassembled)
        {
            this.DisassembleVehicle();
        }

        if (!this.Dead && uLink.Network.isServer)
        {
            if (effectTypeEvent.EventType == EEntityEventType.Damaged || effectTypeEvent.EventType == EEntityEventType.Repaired)
            {
                float healthPercent = this._healthEffect.GetPercentFull();
                this.RemoveRPCsByName("RPCSetNormalizedHealth");
                this.RPC("RPCSetNormalizedHealth", uLink.RPCMode.Others, (byte)(healthPercent * byte.MaxValue));

                // Healthy means current health is strictly above a quarter of max: with a max of
                // 400, a value of 100 is unhealthy and 101 is healthy.
                bool isHealthy = this._stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).GetValue() > (this._stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).GetMaxValue() / 4);
                if (isHealthy != this._healthy)
                {
                    this.RemoveRPCsByName("Unhealthy");
                    this.RemoveRPCsByName("Healthy");
                    if (isHealthy)
                    {
                        this.RPC("Healthy", uLink.RPCMode.Others);
                    }
                    else
                    {
                        this.RPC("Unhealthy", uLink.RPCMode.Others);
                    }
                    this._healthy = isHealthy;
                }
            }
        }

        // A mitigated hit wears every storage slot whose config binds the struck hitbox, at three
        // times the mitigated value; for example, 10 mitigated passes 30 to TriggerSlotDamage.
        if (!this.Dead && uLink.Network.isServer && effectTypeEvent.EventType == EEntityEventType.Mitigated)
        {
            var hitbox = sourceData.Hitbox;
            StorageConfig storageConfig = this._storage.StorageConfig;

            float multiplier = 3;

            if (storageConfig != null)
            {
                for (int i = 0; i < storageConfig.Slots.Length; i++)
                {
                    StorageSlotConfig slotConfig = storageConfig.GetSlot(storageConfig.Slots[i].SlotNumber);
                    if(slotConfig != null && slotConfig.HitboxBindings.Contains(hitbox))
                    {
                        this.TriggerSlotDamage(storageConfig.Slots[i].SlotNumber, sourceData.Value * multiplier);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ejects occupants, marks the vehicle Dead and rolls loot. The list is handed to the
    /// OnDisassembleVehicle hook before anything is placed, so whatever the list holds afterwards
    /// is what gets given. Cargo is dropped first. An owner's insurance amber goes into that drop,
    /// and its timed destruction is switched off. Loot is then added with spill, and the object is
    /// destroyed a frame later.
    /// </summary>
    private void DisassembleVehicle()
    {
        this._vehicle.EnsureEmpty(false);
        this.Dead = true;

        List<ItemObject> lootItems = LootCalculator.Instance.RollConfig(this.LootConfig, this.gameObject).ToList();
        Interface.CallHook("OnDisassembleVehicle", this.gameObject, this, lootItems);

        // drop can be null; each later step creates a drop cache at the vehicle's position only
        // when it needs one.
        Inventory drop = this._storage.DropAll();
        if (this.Owned)
        {
            if (drop == null)
            {
                drop = InventoryUtilities.CreateDropCache(this.transform.position, this.transform.rotation);
            }
            ItemObject insuranceItem = Singleton<GlobalItemManager>.Instance.CreateItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, Mathf.FloorToInt(this.AmberInsuranceCost * (1f - Singleton<GameManager>.Instance.ServerConfig.AmberProtectionBurnPercent)));
            // Capacity is widened before the amber is added and trimmed back afterwards, so the
            // item has room to land.
            drop.SetCapacity(70);
            drop.GiveItemServer(insuranceItem, 0, int.MaxValue, false, true);
            drop.TrimCapacity();              
            DestroyInTime destroyComponent = drop.GetComponent<DestroyInTime>();
            if (destroyComponent != null)
            {
                destroyComponent.SetActive(false);
            }
        }

        if (lootItems.Count > 0)
        {
            if (drop == null)
            {
                drop = InventoryUtilities.CreateDropCache(this.transform.position, this.transform.rotation);
            }
            drop.SetMaxCapacity();
            for (int i = 0; i < lootItems.Count; i++)
            {
                Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(lootItems[i], drop);
            }
            drop.TrimCapacity();
        }
        
        this.DoDelayedDestroy();
    }

    /// <summary>
    /// Burns all fuel, moves cargo into a corpse or a dropped cache, and ejects occupants into the
    /// same container. It then adds insurance amber for owned vehicles, explodes with strength
    /// scaled by the burned fuel, and schedules destruction.
    /// </summary>
    public void KillVehicle()
    {
        this.Dead = true;
        int fuelCount = 0;
        if (this._vehiclePowered != null)
        {
            // The fuel is counted before it is consumed, so the explosion below still knows how
            // much there was.
            fuelCount = this._storage.CountItem(this._vehiclePowered.GetFuelItem());
            this._storage.ConsumeItem(this._vehiclePowered.GetFuelItem(), fuelCount);
        }
        Inventory corpseInventory = null;
        if (this.CorpsePrefab != null)
        {
            GameObject corpse = Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, this.CorpsePrefab, this.transform.position, this.transform.rotation, GameManager.GetSceneTime());
            corpse.GetComponent<Rigidbody>().velocity = this._vehicle.GetVelocity();
            corpseInventory = corpse.GetComponent<Inventory>();
            corpseInventory.ColumnCount = this._storage.ColumnCount;
            corpseInventory.SetMaxCapacity();
        }
        // Without a corpse, the inventory returned by DropAll becomes the container. With a
        // corpse, cargo goes straight into the corpse's inventory.
        if (corpseInventory == null)
        {
            corpseInventory = this._storage.DropAll(null, true, 0.3f);
        }
        else
        {
            this._storage.DropAll(corpseInventory, true, 0.3f);
        }
        if (corpseInventory != null)
        {
            corpseInventory.SetMaxCapacity();
        }
        // Occupants are ejected only after the cargo has moved, and the same container is passed
        // along to them.
        this._vehicle.EnsureEmpty(true, corpseInventory);
        ((VehicleInventory)this._storage).OnFinalVehicleDestroy();
              

        if (this.Owned)
        {
            if (corpseInventory == null)
            {
                corpseInventory = InventoryUtilities.CreateDropCache(this.transform.position, this.transform.rotation);
            }
            corpseInventory.SetMaxCapacity();
            ItemObject insuranceItem = Singleton<GlobalItemManager>.Instance.CreateItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, Mathf.FloorToInt(this.AmberInsuranceCost * (1f - Singleton<GameManager>.Instance.ServerConfig.AmberProtectionBurnPercent)));
            corpseInventory.GiveItemServer(insuranceItem, 0, int.MaxValue, false, false);
            corpseInventory.TrimCapacity();              
        }
        ExplosiveDynamicServer explosive = this.GetComponent<ExplosiveDynamicServer>();

        if (explosive != null)
        {
            // Fuel adds to the explosion linearly over 0 to 255 units. 255 adds 500 force, 100
            // damage and 7.5 radius; 51 adds a fifth of each (100, 20, 1.5). Mathf.Lerp clamps, so
            // more than 255 adds no more.
            explosive.Configuration.ExplosionRigidBodyForce += Mathf.Lerp(0, 500, fuelCount / 255f);
            explosive.Configuration.EntityDamage += Mathf.Lerp(0, 100, fuelCount / 255f);
            explosive.Configuration.ExplosionRadius += Mathf.Lerp(0, 7.5f, fuelCount / 255f);
            explosive.ExplodeNoDestroy();
        }
        if (corpseInventory != null)
        {
            corpseInventory.TrimCapacity();
        }
        this.DoDelayedDestroy();
    }

    /// <summary>
    /// Only an item that has a durability-storage component takes wear; empty slots and other items
    /// are ignored.
    /// </summary>
    private void TriggerSlotDamage(int slot, float multiplier = 1)
    {
        ItemObject item = this._storage.GetSlot(slot);

        if (item != null)
        {
            var durabilityStorageComponent = item.GetComponent<ItemComponentDurabilityStorage>(false);

            if (durabilityStorageComponent != null)
            {
                durabilityStorageComponent.TriggerWear(item, multiplier);
            }
        }
    }

    public void DoDelayedDestroy()
    {
        this.StartCoroutine(this.FrameDestroy());
    }

    private IEnumerator FrameDestroy()
    {
        //Used as a delay to allow the various states activated by the previous RPC call to finish processing
        yield return null;
        Singleton<HNetworkManager>.Instance.NetDestroy(this.networkView);
    }

    /// <summary>
    /// Returns 0.01 while dead, 0.1 on a normal tick, and 5.1 on the tick that triggers abandonment
    /// destruction.
    /// </summary>
    public override float SlowUpdate(float tickSizes)
    {
        if (this.Dead)
        {
            return 0.01f;
        }

        float timeToTick = 0.1f;

        float massValue = this._rigidbody.mass;
        float targetMassValue = this._weightEffect.GetValue();

        // Mass is set only when it differs by more than Mathf.Approximately allows.
        if (!Mathf.Approximately(massValue, targetMassValue))
        {
            this._vehicle.SetMass(targetMassValue);
        }

        if (this._vehiclePowered != null)
        {
            this._vehiclePowered.SetThrottleTorque(this._powerEffect.GetValue() * this.ThrottleTorqueMultiplier);
            // Seconds per fuel works out to 10000 / consumption: a consumption of 50 gives 1 / 0.5
            // * 100 = 200. Max with float.Epsilon keeps a zero or negative value from dividing by
            // zero.
            this._vehiclePowered.SetSecondsPerFuel(1f / Mathf.Max(float.Epsilon, (this._fuelConsumptionEffect.GetValue() / 100f)) * 100f);
        }

        if (this._vehicleGrounded != null)
        {
            this._vehicleGrounded.SetSteerTorque(this._turnSpeedEffect.GetValue() * this.TurnSpeedMultiplier);
            this._vehicleGrounded.SetTopSpeed(this._topSpeedEffect.GetValue() * this.TopSpeedMultiplier);
        }

        if (this._vehicleWheeled != null)
        {
            // The traction stat is divided by 120: a stat of 120 with a multiplier of 1 gives a
            // scale of 1.
            this._vehicleWheeled.SetTractionScale((this._tractionEffect.GetValue() / 120f) * this.TractionMultiplier);
        }
        
        this.TryUpdateStorage();

        // An unowned, empty vehicle loses the nullifier and builds up time. Ownership or any
        // passenger reapplies the nullifier and clears the timer.
        if (!this.Owned && !this.HasPassengers())
        {
            this._dissasemblyNullifier.Remove(this._stats);
            this.DestroyTimer += tickSizes;
            // Dead is set before destruction, so later ticks and stats events do nothing.
            if (this.DestroyTimer > UnclaimedDestroyTime)
            {
                this.Dead = true;
                this.DoDelayedDestroy();
                timeToTick += 5.0f;
            }
        }
        else
        {
            this._dissasemblyNullifier.Apply(this._stats);
            this.DestroyTimer = 0.0f;
        }

        return timeToTick;
    }

    /// <summary>
    /// Capacity follows the StorageCapacity stat, rounded to the nearest whole slot count; 7.6
    /// gives 8.
    /// </summary>
    public void TryUpdateStorage()
    {
        var storageEffect = this._stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.StorageCapacity);
        if (storageEffect != null)
        {
            this._storage.SetCapacity(Mathf.RoundToInt(storageEffect.GetValue()));
        }
    }

    private bool HasPassengers()
    {
        for (int i = 0; i < this._passengers.Count; i++)
        {
            if (this._passengers[i].HasPassenger())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only Dead is saved. On load, a dead vehicle's rigidbody is made kinematic, and Respawn turns
    /// that off again.
    /// </summary>
    public void SerializeForSave(uLink.BitStream stream)
    {
        stream.WriteBoolean(this.Dead);
    }

    public void DeSerializeForSave(uLink.BitStream stream)
    {
        this.Dead = stream.ReadBoolean();
        if (this.Dead)
        {
            this._rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// A dead player never has authority. The network owner always does; anyone else needs
    /// permission from the usable component through their interact server.
    /// </summary>
    public bool HasAuthority(uLink.NetworkPlayer player)
    {
        GameObject playerObject = GameManagerUtilities.GetPlayerEntity(player);
        PlayerStatManager playerStatManager = playerObject.GetComponent<PlayerStatManager>();

        if (playerStatManager.Dead)
        {
            return false;
        }

        if (this.networkView.owner == player)
            return true;
        return this._usable.IsAllowed(playerStatManager.RefCache.InteractServer);
    }

    public GameObject GetDriver()
    {
        if(this._vehicle == null){
            return null;
        }

        return this._vehicle.GetDriver();
    }

    /// <summary>
    /// Works only on a dead vehicle. It moves the vehicle and re-enables physics, then clears Dead
    /// for clients and sets the ownership component's ClaimedDestroyTime to -1. Health is refilled
    /// to max, and the cached normalized health on a VehicleBase is invalidated.
    /// </summary>
    public void Respawn(Vector3 position, Quaternion rotation)
    {
        if (!this.Dead)
        {
            Debug.LogErrorFormat(this, "Respawn called on {0} when not dead. Skipping respawn", this.name);
            return;
        }

        this.transform.SetPositionAndRotation(position, rotation);
        this._rigidbody.isKinematic = false;
        this._rigidbody.WakeUp();

        //Replace Dead state on client so they will know respawn was successful
        this.Dead = false;
        this.RemoveRPCsByName("RPCSetDead");
        this.RPC("RPCSetDead", uLink.RPCMode.Others, false);
        this.GetComponent<VehicleOwnership>().ClaimedDestroyTime = -1.0f;

        //Replace health
        IEntityFluidEffect healthEffect = this._stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health);

        if (healthEffect != null)
        {
            float maxHealth = healthEffect.GetMaxValue();
            healthEffect.SetValue(maxHealth);
        }
        //Replace healthy state on client
        this.RemoveRPCsByName("Unhealthy");
        this.RemoveRPCsByName("Healthy");
        this.RPC("Healthy", uLink.RPCMode.Others);
        this._healthy = true;

        VehicleBase vehicleBase = (this._vehicle as VehicleBase);
        if (vehicleBase != null)
        {
            vehicleBase.InvalidateNormalizedHealth();
        }
    }

    /// <summary>
    /// Delegates to the vehicle interface, which must be present.
    /// </summary>
    public bool IsKittedOut()
    {
        return this._vehicle.IsKittedOut();
    }
}
