/*
 * Supplies named layer masks as read-only properties. Each property returns an integer bit mask
 * that converts implicitly to LayerMask. The values are literal constants, so a change to the
 * project's layer order is not reflected here. Several masks repeat the same number, and only
 * CameraCollisions is built from other masks.
 */
using JetBrains.Annotations;

using UnityEngine;

using Object = UnityEngine.Object;

[SDKScript( Full = true )]
public static class LayerMaskManager
{
    /// <summary>
    /// Same value as TerrainConstructionsMachinesDefault and VehicleExit; each is a separate
    /// literal, so editing one leaves the others unchanged.
    /// </summary>
    public static LayerMask WheelCollider
    {
        get
        {
            return 6356993;
        }
    }

    public static LayerMask OwnershipStakeValidation
    {
        get
        {
            return 2097153;
        }
    }

    public static LayerMask VisualWheel
    {
        get
        {
            return 677601537;
        }
    }
    
    /// <summary>
    /// Same value as PlayerAerial, again as a separate literal.
    /// </summary>
    public static LayerMask AIExplore
    {
        get
        {
            return 6291472;
        }
    }

    public static LayerMask AILOS
    {
        get
        {
            return 543358976;
        }
    }

    public static LayerMask TerrainAndConstructions
    {
        get
        {
            return 6291456;
        }
    }

    public static LayerMask ConstructionPrefabMask
    {
        get
        {
            // A negative value is still a valid mask: LayerMask holds a plain 32-bit int, so the
            // sign bit is just one more layer bit.
            return -208897;
        }
    }

    public static LayerMask TerrainConstructionsMachines
    {
        get
        {
            return 6356992;
        }
    }

    public static LayerMask Machines
    {
        get
        {
            return 65536;
        }
    }

    public static LayerMask TerrainConstructionsMachinesDefault
    {
        get
        {
            return 6356993;
        }
    }

    public static LayerMask CameraCollisions
    {
        get
        {
            // LayerMask converts to int, so the cast lets the two masks be OR-ed. The result
            // covers every layer in either mask and converts back to LayerMask on return.
            return (int)TerrainConstructionsMachinesDefault | Water;
        }
    }

    public static LayerMask VehicleExit
    {
        get
        {
            return 6356993;
        }
    }

    public static LayerMask ConstructionDynamic
    {
        get
        {
            return 673288192;
        }
    }

    public static LayerMask ConstructionPassive
    {
        get
        {
            return 671191040;
        }
    }

    public static LayerMask ConstructionDecorativePassive
    {
        get
        {
            return 671191296;
        }
    }

    public static LayerMask Rigidbodies
    {
        get
        {
            return 536879104;
        }
    }

    public static LayerMask Explosions
    {
        get
        {
            return 677478401;
        }
    }

    public static LayerMask Interactions
    {
        get
        {
            return 141107200;
        }
    }

    public static LayerMask WeaponHit
    {
        get
        {
            return -537006081;
        }
    }

    public static LayerMask WeaponHitServer
    {
        get
        {
            return 543260673;
        }
    }

    public static LayerMask PlayerGhost
    {
        get
        {
            return 543227904;
        }
    }

    public static LayerMask Weather
    {
        get
        {
            return 140574737;
        }
    }

    public static LayerMask PlayerMoveFast
    {
        get
        {
            return -17035265;
        }
    }

    public static LayerMask PlayerMoveSlow
    {
        get
        {
            return -1225453585;
        }
    }

    public static LayerMask PlayerStandUp
    {
        get
        {
            return -45057;
        }
    }

    public static LayerMask PlayerAerial
    {
        get
        {
            return 6291472;
        }
    }

    public static LayerMask VehicleSpawn
    {
        get
        {
            return 543162368;
        }
    }

    public static LayerMask VehicleSleep
    {
        get
        {
            return 6365185;
        }
    }

    public static LayerMask PlayerLayers
    {
        get
        {
            return 180224;
        }
    }

    public static LayerMask CrashVehicleStandUp
    {
        get
        {
            return 543227905;
        }
    }

    /// <summary>
    /// Water is also folded into CameraCollisions, so changing it changes that mask too.
    /// </summary>
    public static LayerMask Water
    {
        get
        {
            return 16;
        }
    }
}
