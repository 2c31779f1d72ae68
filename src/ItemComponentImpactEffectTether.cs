/*
 * Links the hit object and the attacker with a networked physics tether when a weapon impact
 * lands. NotifyImpact picks what to tether: the vehicle a hit character is riding, a crash vehicle
 * spawned around a character on foot, or any tetherable object on the hit stats. AddTether keeps
 * one half-built tether in the item's ItemComponentImpactEffectTetherStorage until that tether has
 * two connections, so one impact starts a tether and the next completes it. TeardownEquip destroys
 * a tether left with a single connection. The storage component is added on construction if it is
 * missing, and it holds the tether between calls.
 */
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[Name("Weapons/Impact Effect/Impact Effect Tether"), System.Serializable, AOTRequireComponent(typeof(ItemComponentImpactEffectTetherStorage))]
public class ItemComponentImpactEffectTether : ItemComponentBase, IItemNotifyImpact
{
    /// <summary>
    /// Network spawn settings for the tether object created by the first impact of a pair.
    /// </summary>
    public NetworkInstantiateConfig TetherObject;

    /// <summary>
    /// Network spawn settings for the vehicle that carries a character who was hit while not in a
    /// vehicle.
    /// </summary>
    public NetworkInstantiateConfig CrashVehicle;
    public float MinCrashTime = 10f;

    public ItemComponentImpactEffectTether()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentImpactEffectTether clone = new ItemComponentImpactEffectTether();
        clone.TetherObject = this.TetherObject;
        clone.CrashVehicle = this.CrashVehicle;
        clone.MinCrashTime = this.MinCrashTime;
        return clone;
    }

    public void CopyTo(ItemComponentImpactEffectTether target)
    {
        var derived = target as ItemComponentImpactEffectTether;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentImpactEffectTether");
            return;
        }

        derived.TetherObject = this.TetherObject.TryClone();
        derived.CrashVehicle = this.CrashVehicle.TryClone();
        derived.MinCrashTime = this.MinCrashTime;
    }

    public override void ConstructRequiredComponents(ItemObject item)
    {
        var comp = item.GetComponent<ItemComponentImpactEffectTetherStorage>(false);
        if (comp != null)
            return;

        var toAdd = new ItemComponentImpactEffectTetherStorage();
        toAdd.Reset();
        item.AddUniqueComponent(toAdd);
    }

    public override void Reset()
    {
        TetherObject = null;
        CrashVehicle = null;
        MinCrashTime = 0f;
    }

    public override void WriteFrequent(BitStream stream)
    {
    }

    public override void ReadFrequent(BitStream stream)
    {
    }

    public override void WriteFull(BitStream stream)
    {
    }

    public override void ReadFull(BitStream stream)
    {
    }

    public void NotifyImpact(ImpactDataContext context)
    {
        // Impacts without a source item have no tether storage to work with, so they are ignored.
        if (context.SourceItem == null)
            return;

        // Hitbox hits on a character with a motor come first. Both of those paths return, so the
        // HitStats branch below is skipped.
        if (context.HitboxIdentifier != null)
        {
            EntityReferenceCache refCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(context.HitboxIdentifier.Stats.transform);
            if (refCache != null && refCache.Motor != null)
            {
                if (refCache.Motor.InsideVehicle != null)
                {
                    Transform vehicle = refCache.Motor.InsideVehicle.GetVehicleTransform();

                    IPhysicsTetherable tetherable = vehicle.gameObject.GetComponentByInterface<IPhysicsTetherable>();
                    AddTether(tetherable, context);
                    return;
                }
                else
                {
                    // The crash vehicle spawns a third of a unit above the character with the
                    // character's rotation. For example, a character at y = 10 gives a spawn
                    // height of about 10.33.
                    GameObject target = SpawnCrashVehicle(refCache.Transform.position + (Vector3.up / 3f), refCache.Transform.rotation);

                    // If the character cannot be seated, the spawned vehicle is left in place and
                    // no tether is added.
                    if (!target.GetComponent<VehiclePassenger>().SetPassenger(refCache.gameObject))
                    {
                        Debug.LogWarning("Tethered player unable to enter crash vehicle, ignoring.");
                        return;
                    }

                    // Copying the pre-move velocity carries the character's momentum into the
                    // crash vehicle.
                    target.GetComponent<Rigidbody>().velocity = refCache.Motor.State.PreMoveVelocity;
                    // Earlier buffered EnterVehicle calls are removed before the AllBuffered send,
                    // so clients joining later receive only this latest vehicle entry.
                    refCache.RemoveRPCsByName("EnterVehicle");
                    refCache.RPC("EnterVehicle", uLink.RPCMode.AllBuffered, new object[]
                    {
                        target.HNetworkView().viewID
                    });

                    IPhysicsTetherable vehicleTetherable = target.GetComponentByInterface<IPhysicsTetherable>();
                    AddTether(vehicleTetherable, context);
                    return;
                }
            }
        }

        if (context.HitStats != null)
        {
            // Reached for hits without a hitbox, or for hitboxes whose entity has no reference
            // cache or motor.
            IPhysicsTetherable hitTetherable = context.HitStats.GetComponentByInterface<IPhysicsTetherable>();
            if (hitTetherable != null)
            {
                AddTether(hitTetherable, context);
            }
        }
    }

    private void AddTether(IPhysicsTetherable tetherObject, ImpactDataContext context)
    {
        // The attacker's own tetherable is the other end of every connection added here.
        IPhysicsTetherable sourceTetherObject = context.SourceEntity.GetComponentByInterface<IPhysicsTetherable>();

        var storage = context.SourceItem.GetComponent<ItemComponentImpactEffectTetherStorage>(false);
        // Impacts while the storage flag says the item is not equipped add no tether.
        if (storage == null || !storage.IsEquipped)
            return;

        // The first impact of a pair spawns a new tether object at the origin with identity
        // rotation.
        if (storage.TetherObject == null)
        {
            storage.TetherObject = Singleton<HNetworkManager>.Instance.NetInstantiate(TetherObject, Vector3.zero, Quaternion.identity, 0, ushort.MaxValue)
                                                                     .GetComponent<PhysicsTether>();
        }

        storage.TetherObject.AddTether(tetherObject, sourceTetherObject);
        // Once the tether has two connections, the storage forgets it. The tether stays in the
        // world, and the next impact starts a fresh one. With one connection, the tether is kept
        // for the next hit.
        if(storage.TetherObject.ConnectionCount == 2)
        {
            storage.TetherObject = null;
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        var storage = session.RootItem.GetComponent<ItemComponentImpactEffectTetherStorage>(false);
        // A tether still holding one connection is destroyed over the network on unequip.
        // Completed tethers were already released from storage, so they survive.
        if (storage.TetherObject != null && storage.TetherObject.ConnectionCount == 1)
            Singleton<HNetworkManager>.Instance.NetDestroy(storage.TetherObject.networkView);
        // Cleared here as well, so a later equip starts with no pending tether.
        storage.TetherObject = null;
    }

    private GameObject SpawnCrashVehicle(Vector3 position, Quaternion rotation)
    {
        // Spawns the crash vehicle with the server as owner, stamped with the current scene time.
        return Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, CrashVehicle,
                                                                     position, rotation, GameManager.GetSceneTime(), ushort.MaxValue, false);
    }
}
