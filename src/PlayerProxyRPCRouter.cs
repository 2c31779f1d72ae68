/*
 * Applies server-ordered death and respawn to a player object on each client. NetDie ragdolls the
 * body, takes it out of any vehicle, and turns off movement, collisions and equipping. NetRespawn
 * moves it to the spawn point and turns those back on. Both return at once unless the server sent
 * them.
 */
using UnityEngine;
using uLink;

public class PlayerProxyRPCRouter : HurtMonoBehavior
{
    public EntityReferenceCache _refCache;
    public void Awake()
    {
        _refCache = GetComponent<EntityReferenceCache>();
    }

    [uLink.RPC]
    public void NetDie(EHitboxItem hitbox, Vector3 impactVector, uLink.NetworkMessageInfo info)
    {
        if (info.sender != uLink.NetworkPlayer.server) return;

        GameObject itemHolder = gameObject;

        IMovementResultHandler movementHandler = itemHolder.GetComponentByInterface<IMovementResultHandler>();
        if (movementHandler != null)
            movementHandler.Die();

        // Ragdoll

        RagdollManager ragdoll = itemHolder.GetComponent<RagdollManager>();
        if (ragdoll != null)
        {
            HitboxHistoryManager hBoxManager = itemHolder.GetComponent<HitboxHistoryManager>();

            Transform hitPiece = null;
            if (hBoxManager != null)
            {
                // hitPiece stays null when there is no HitboxHistoryManager.
                hitPiece = hBoxManager.GetHitboxTransform(hitbox);
            }

            HNetworkView view = itemHolder.HNetworkView();
            // Only the owning client, not the server, leaves first person and points the camera at
            // the ragdolled piece.
            if (view.isMine && !uLink.Network.isServer)
            {
                RefTrackedBehavior<EntityReferenceCache>.GetByTransform(itemHolder.transform).RenderManager.AnimationInputs.SetFirstPerson(false);
            }
            var ragdolledPiece = ragdoll.GoRagdoll(hitPiece, impactVector);
            if (view.isMine && !uLink.Network.isServer)
            {
                Singleton<CameraManager>.Instance.HandleJumpNicely();
                Singleton<CameraManager>.Instance.FocusRagdoll(ragdolledPiece);
            }
        }

        // Disable Movement

        CharacterMotorSimple motor = itemHolder.GetComponentByInterface<CharacterMotorSimple>();
        if (motor != null)
        {
            if (motor.InsideVehicle != null)
            {
                // Leaves the vehicle before movement is disabled, passing a strong downward
                // vector.
                motor.InsideVehicle.ExitVehicle(motor, Vector3.zero, Vector3.down*1000);
            }
            motor.DisableMovement();
        }
        CharacterController controller = itemHolder.GetComponentByInterface<CharacterController>();
        if (controller != null)
        {
            // NetRespawn turns collision detection back on.
            controller.detectCollisions = false;
        }

        // Disable Equipping
        EquippedHandlerBase equip = itemHolder.GetComponent<EquippedHandlerBase>();
        if (equip != null)
        {
            // true blocks equipping until NetRespawn passes false.
            equip.SetEquipOverride(true);
        }
	}

    [uLink.RPC]
    public void NetRespawn(Vector3 targetPosition, Quaternion targetDirection, uLink.NetworkMessageInfo info)
    {
        if (info.sender != uLink.NetworkPlayer.server) return;

        GameObject itemHolder = gameObject;

        // The motor is used below with no null check, so the object needs a CharacterMotorSimple.
        CharacterMotorSimple motor = itemHolder.GetComponent<CharacterMotorSimple>();
        EntityReferenceCache cache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(itemHolder.transform);

        // Fix Transform
        itemHolder.transform.position = targetPosition;
        itemHolder.transform.rotation = Quaternion.identity;
        motor.State.IsCrouching = false;

        // Restore Ragdoll

        RagdollManager ragdoll = itemHolder.GetComponent<RagdollManager>();
        if (ragdoll != null)
        {
            ragdoll.GoNormal();
        }

        // Enable stats

        if (cache != null && cache.Stats != null)
        {
            cache.Stats.StartMetabolism();
            if (cache.RenderManager != null)
            {
                cache.RenderManager.AnimationInputs.Respawn();
            }

            if (cache.Motor != null)
            {
                cache.Motor.State.Perspective = EPerspective.FirstPerson;
            }

            cache.EquipHandlerSim.SetEquipOverride(false);
        }

        // Enable Movement

        CharacterController controller = itemHolder.GetComponentByInterface<CharacterController>();
        if (controller != null)
        {
            controller.detectCollisions = true;
        }

        // Reset emote

        EmoteManagerServer emote = itemHolder.GetComponent<EmoteManagerServer>();
        if (emote)
        {
            emote.EndEmoteServer(true);
        }

        // Reset Binary Effect

        IBinaryEffectManager manager = itemHolder.GetComponentByInterface<IBinaryEffectManager>();
        // Equals(null) also catches a destroyed Unity object reached through an interface, which
        // passes the != null test.
        if (manager != null && !manager.Equals(null))
        {
            manager.ResetInternal();
        }
        // Velocity is zeroed before movement is re-enabled, so no speed from before death carries
        // over.
        motor.CurrentVelocity = Vector3.zero;
        motor.EnableMovement();
    }
}
