/*
 * Applies a weapon's sight settings while it is equipped: it tells the character motor whether the
 * weapon can be sighted and how fast sighting happens. On client ticks it also activates the
 * optional crosshair profile and passes the first-person sight offsets to the level's
 * FirstPersonManager. Teardown zeroes the offsets and clears the motor's sighted flag, but leaves
 * the motor's SightedSpeed at its last value.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Weapons/Sight Configuration")]
public class ItemComponentSightConfiguration : ItemComponentBase
{
    public Vector3 FPSSightOffset;
    public Vector3 FPSSightRotationOffset;

    public CrosshairProfile CrosshairProfile;
    public bool IsSighted;
    /// <summary>
    /// Copied into the motor on equip; Reset sets it to zero.
    /// </summary>
    public float SightedSpeed = 0.5f;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentSightConfiguration();
        item.FPSSightOffset = this.FPSSightOffset;
        item.FPSSightRotationOffset = FPSSightRotationOffset;
        item.CrosshairProfile = this.CrosshairProfile;
        item.IsSighted = this.IsSighted;
        item.SightedSpeed = this.SightedSpeed;
        return item;
    }

    public void CopyTo(ItemComponentSightConfiguration target)
    {
        var mathcingTarget = target as ItemComponentSightConfiguration;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentSightConfiguration");
            return;
        }
        mathcingTarget.FPSSightOffset = FPSSightOffset;
        mathcingTarget.FPSSightRotationOffset = FPSSightRotationOffset;
        mathcingTarget.CrosshairProfile = this.CrosshairProfile.TryClone();
        mathcingTarget.IsSighted = IsSighted;
        mathcingTarget.SightedSpeed = SightedSpeed;
    }

    public override void Reset()
    {
        FPSSightOffset = new Vector3();
        FPSSightRotationOffset = new Vector3();
        this.CrosshairProfile = null;
        IsSighted = false;
        SightedSpeed = 0f;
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

    public override void InitEquip(EquipSession session)
    {
        // The crosshair is optional here; a null profile simply shows none.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient && this.CrosshairProfile != null)
        {
            CrosshairProfile.Activate();
        }

        // Runs on every execution source, since the motor's sighting behaviour is needed wherever
        // the character is simulated.
        session.Handler.RefCache.Motor.HasSightedWeapon = IsSighted;
        session.Handler.RefCache.Motor.SightedSpeed = SightedSpeed;
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            // The offsets are visual first-person placement, so only the local client writes them
            // into the level-wide manager.
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedOffset = FPSSightOffset;
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedRotationOffset = FPSSightRotationOffset;
        }
    }
    public override void TeardownEquip(EquipSession session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            // Zeroed so the next weapon, or no weapon, does not inherit this sight's offsets.
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedOffset = Vector3.zero;
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedRotationOffset = Vector3.zero;
        }
        session.Handler.RefCache.Motor.HasSightedWeapon = false;

        // Deactivation mirrors the activation check in InitEquip, so only a profile that was
        // activated gets deactivated.
        if (this.CrosshairProfile != null && session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            this.CrosshairProfile.DeActivate();
        }
    }
}
