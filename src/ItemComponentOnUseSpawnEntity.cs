/*
 * Spawns a networked object at the aim camera and launches it along the aim direction when the
 * item is used on a server tick, optionally consuming one unit of the item stack first. Launch
 * speed is the unit aim direction scaled between MinThrowSpeed and MaxThrowSpeed by the session
 * blackboard's "ChargeAmount", and a spawned explosive is armed right away. On client ticks,
 * equipping shows a tip alert that holds the current primary and secondary fire bindings, and
 * unequipping removes that alert under the same name. The four BitStream overrides write and read
 * nothing, so none of these settings travel over the network.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Effects/OnUse SpawnEntity")]
public class ItemComponentOnUseSpawnEntity : ItemComponentBase, IItemComponentUseable
{
    /// <summary>
    /// Shared key for both TipAlert in InitEquip and RemoveAlert in TeardownEquip; the two must
    /// match or the tip stays on screen after unequip.
    /// </summary>
    private const string AlertName = "ItemComponentOnUseSpawnEntity";

    /// <summary>
    /// When true, Use spends one stack unit before spawning and invalidates the root item's storage
    /// after spawning.
    /// </summary>
    public bool ConsumeItemOnUse = true;
    public NetworkInstantiateConfig NetworkObject;
    /// <summary>
    /// Used only when the blackboard has a ChargeAmount variable; otherwise the throw keeps the
    /// unit-length direction, which is a velocity change of 1 per second.
    /// </summary>
    public float MaxThrowSpeed;
    public float MinThrowSpeed;
    /// <summary>
    /// Euler angles applied after the camera rotation, so they tilt the throw direction relative to
    /// where the camera aims.
    /// </summary>
    public Vector3 CameraRotationOffset;
    /// <summary>
    /// Offset in camera space, rotated by the camera before being added, so a z of 1 always spawns
    /// one unit in front of the aim point.
    /// </summary>
    public Vector3 InstantiatePositionCamOffset;

    public ItemComponentOnUseSpawnEntity()
    {
    }

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentOnUseSpawnEntity();
        item.ConsumeItemOnUse = ConsumeItemOnUse;
        // Clone shares the same NetworkObject reference, whereas CopyTo below passes it through
        // TryClone.
        item.NetworkObject = NetworkObject;
        item.MaxThrowSpeed = MaxThrowSpeed;
        item.MinThrowSpeed = MinThrowSpeed;
        item.CameraRotationOffset = CameraRotationOffset;
        item.InstantiatePositionCamOffset = InstantiatePositionCamOffset;
        return item;
    }

    public void CopyTo(ItemComponentOnUseSpawnEntity target)
    {
        var mathcingTarget = target as ItemComponentOnUseSpawnEntity;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentOnUseSpawnEntity");
            return;
        }
        mathcingTarget.ConsumeItemOnUse = ConsumeItemOnUse;
        mathcingTarget.NetworkObject = NetworkObject.TryClone();
        mathcingTarget.MaxThrowSpeed = MaxThrowSpeed;
        mathcingTarget.MinThrowSpeed = MinThrowSpeed;
        mathcingTarget.CameraRotationOffset = CameraRotationOffset;
        mathcingTarget.InstantiatePositionCamOffset = InstantiatePositionCamOffset;
    }

    public override void Reset()
    {
        ConsumeItemOnUse = false;
        NetworkObject = null;
        MaxThrowSpeed = 0f;
        MinThrowSpeed = 0f;
        CameraRotationOffset = new Vector3();
        InstantiatePositionCamOffset = new Vector3();
    }

    public override void WriteFrequent(BitStream stream) { }

    public override void ReadFrequent(BitStream stream) { }    

    public override void WriteFull(BitStream stream) { }

    public override void ReadFull(BitStream stream) { }

    public void Use(EquipEventData data)
    {
        // Spawning runs only on the server tick, so clients never create duplicate network
        // objects; a missing config silently does nothing.
        if (NetworkObject == null || data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            return;
        }

        // Spawning goes ahead only when ReduceStackSize reports exactly one unit removed, so an
        // empty stack aborts before anything is spawned.
        if (ConsumeItemOnUse && data.Session.RootItem.ReduceStackSize(1) != 1)
        {
            Debug.LogWarning("Can't consume empty item.");
            return;
        }

        CamData camData = data.Session.Handler.RefCache.PlayerCamera.UpdateCamDataForPerspective();
        Vector3 camPos = camData.AimCamPositionWorldSpace;
        Quaternion camRot = camData.AimCamRotationWorldSpace;
        // Direction is the camera rotation combined with the offset rotation, applied to forward,
        // which gives a unit vector.
        Vector3 throwForce = camRot * Quaternion.Euler(CameraRotationOffset) * Vector3.forward;
        Vector3 initialPosition = camPos + camRot * InstantiatePositionCamOffset;

        Variable<float> chargeAmount = data.Session.Blackboard.GetVariable<float>("ChargeAmount");
        if (chargeAmount != null)
        {
            // Mathf.Lerp clamps the charge to 0..1; with Min 5, Max 15 and charge 0.5 the speed is
            // 10, so the velocity change is 10 along the aim.
            throwForce *= Mathf.Lerp(MinThrowSpeed, MaxThrowSpeed, chargeAmount.GetValue());
        }

        GameObject newObj = Singleton<HNetworkManager>.Instance.NetInstantiate(NetworkObject, initialPosition, camRot, 0);
        Rigidbody rb = newObj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Velocities are zeroed first so the launch speed comes from throwForce alone,
            // whatever the spawned object starts with.
            rb.angularVelocity = Vector3.zero;
            rb.velocity = Vector3.zero;
            // VelocityChange ignores mass, so every spawned object leaves at the same speed
            // whatever its Rigidbody mass.
            rb.AddForce(throwForce, ForceMode.VelocityChange);
        }

        ExplosiveDynamicServer dynamic = newObj.GetComponent<ExplosiveDynamicServer>();
        if (dynamic != null)
        {
            dynamic.ArmServer();
        }

        // Storage is invalidated only after the spawn, once the stack has already been reduced
        // above.
        if (ConsumeItemOnUse)
        {
            data.Session.RootItem.InvalidateStorage();
        }
    }

    public override void InitEquip(EquipSession session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            // The localized text is a format string that receives the primary key binding as its
            // first argument and the secondary as its second.
            string context = LocalizationUtilities.TryTranslation("EquipmentHUD/Throwable Item Context");
            string primaryAttackKey = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("PrimaryFire");
            string secondaryAttackKey = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("SecondaryFire");
            Singleton<AlertPanelManager>.Instance.TipAlert(ItemComponentOnUseSpawnEntity.AlertName, context.SafeFormat(primaryAttackKey, secondaryAttackKey), 999);
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            Singleton<AlertPanelManager>.Instance.RemoveAlert(ItemComponentOnUseSpawnEntity.AlertName);
        }
    }
}
