/*
 * Gives the player set through SetOwner a claim on the vehicle this air drop spawns. OnSpawn skips
 * the claim in three cases: no owner is set, the owner already holds a claim of the same
 * VehicleType, or the spawned object has no VehicleOwnership. Otherwise it claims the vehicle
 * through VehicleOwnershipManager.
 */
using UnityEngine;

public class VehicleSpawnAirDrop : AirDropMachine, IOwnershipReceiver {
    [LocalizationKey]
    public string VehicleType;
    private PlayerIdentity _owner;

    protected override void OnSpawn(GameObject spawnedGameObject) {
        if (_owner == null) {
            Debug.LogWarning("VehicleSpawnAirDrop.OnSpawn called without owner being set, this shouldn't happen!");
            return;
        }
        var claims = Singleton<VehicleOwnershipManager>.Instance.GetClaims(_owner);
        if (claims != null) {
            for (int i = 0; i < claims.Count; i++) {
                if (VehicleType == claims[i].VehicleType) {
                    return;
                }
            }
        }
        VehicleOwnership vehicleOwnership = spawnedGameObject.GetComponent<VehicleOwnership>();
        if (vehicleOwnership == null) {
            Debug.LogWarningFormat(spawnedGameObject, "VehicleSpawnAirDrop couldn't find VehicleOwnership on {0}", spawnedGameObject.name);
            return;
        }
        Singleton<VehicleOwnershipManager>.Instance.Claim(_owner, vehicleOwnership, true);
    }

    public void SetOwner(PlayerIdentity owner) {
        _owner = owner;
    }
}
