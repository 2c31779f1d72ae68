/*
 * A parachuted crate that restores the owner's destroyed vehicle of VehicleTypeKey at its landing
 * spot, instead of spawning a landing object. SetOwner receives the player from the air drop
 * event, and each server landing closes the parachute like the base class does and then scans that
 * player's vehicle claims.
 */
using UnityEngine;

public class VehicleInsuranceAirDrop : AirDropMachine, IOwnershipReceiver {
    [LocalizationKey] public string VehicleTypeKey;
    private PlayerIdentity _owner;

    public override void OnCollisionEnter(Collision collision) {
        if(!uLink.Network.isServer) {
            return;
        }

        if(this.DestroyOnLanding) {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        } else if(this._parachuteOut) {
            if(this._drag != null) {
                this._drag.enabled = false;
            }
            this._parachuteOut = false;
            RPC("SetParachute", uLink.RPCMode.OthersBuffered, false);
        }

        var playerClaims = Singleton<VehicleOwnershipManager>.Instance.GetClaims(_owner);
        if(playerClaims != null) {
            for(var claimIndex=0; claimIndex<playerClaims.Count; claimIndex++) {
                var ownedVehicle = playerClaims[claimIndex];
                // Only the first claim of the matching type is considered: a dead one is respawned
                // here, and a living one ends the search.
                if(ownedVehicle.VehicleType == VehicleTypeKey) {
                    if(ownedVehicle.StatManager.Dead) {
                        ownedVehicle.StatManager.Respawn(transform.position, transform.rotation);
                        var fuelingDevice = ownedVehicle.GetComponent<IVehiclePowered>();
                        if(fuelingDevice != null) {
                            var fuel = fuelingDevice.GetFuelItem();
                            if(fuel != null) {
                                // The respawned vehicle gets 5 units of its fuel item in its
                                // storage.
                                var fuelItem = Singleton<GlobalItemManager>.Instance.CreateItem(fuel, 5);
                                var refVehicle = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(ownedVehicle.transform);
                                refVehicle.Storage.GiveItemServer(fuelItem, 0, int.MaxValue, false, false);
                            }
                        }

                        return;
                    }
                    break;
                }
            }
        }
    }

    public void SetOwner(PlayerIdentity owner) {
        _owner = owner;
    }
}
