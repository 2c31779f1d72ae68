/*
 * Server half of a trap trigger. At Awake it finds the ITrap on this object or one of its
 * ancestors. When a player's or a vehicle's collider touches the volume, it calls that trap's
 * TriggerTrap with the collider and returns true, so the base class latches.
 */
using UnityEngine;

public class TrapTriggerServer : TrapTriggerCommon
{
    private ITrap _trap;

    private void Awake()
    {
        _trap = transform.GetComponentByInterfaceInAncestors<ITrap>();
        if (_trap == null)
        {
            Debug.LogError("No ITrap found", this);
        }
    }

    protected override bool Trigger(Collider other)
    {
        var playerStatManager = other.GetComponentInParent<PlayerStatManager>();

        if (playerStatManager != null)
        {
            _trap.TriggerTrap(other);
            return true;
        }

        // Vehicles are checked only after the player check fails, and both lead to the same
        // TriggerTrap call.
        var vehicleStatManager = other.GetComponentInParent<VehicleStatManager>();
        if (vehicleStatManager != null)
        {
            _trap.TriggerTrap(other);
            return true;
        }

        return false;
    }
}
