
/*
 * Client-side counterpart that wires child hitboxes to this object's network view and stats and
 * plays the server-sent death locally, with no loot, death handling or destroy scheduling of its
 * own.
 */
using Oxide.Core;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using RPC = uLink.RPC;

public class AnimalStatManagerClient : HurtMonoBehavior
{
  public void Awake()
  {
  
    // Every child hitbox gets this object's network view and EntityStats.
    var eStat = this.GetComponent<EntityStats>();

    foreach (var hitbox in this.GetComponentsInChildren<HitboxIdentifier>())
    {
      hitbox.NetworkView = this.networkView;
      hitbox.Stats = eStat;
    }
  }
    
    /// <summary>
    /// Accepts only server-sent calls; zeroes health, stops metabolism and AI thinking, and on
    /// clients plays the movement death, ragdoll and waypoint stop before broadcasting OnDead.
    /// After spawning the ragdoll it leaves the camera unchanged.
    /// </summary>
    [RPC]
    public void NetDie(EHitboxItem hitbox, Vector3 impactVector, NetworkMessageInfo info)
    {

      if (info.sender != NetworkPlayer.server)
        return;

      var go = this.gameObject;
      var eventSource = Network.isServer ? EEventExecutionSource.StandardTickServer : (this.networkView.isOwner ? EEventExecutionSource.StandardTickClient : EEventExecutionSource.StandardTickProxy);

      if (eventSource != EEventExecutionSource.ReplayTickClient)
      {
        EntityStats stats = go.GetComponent<EntityStats>();
        if (stats != null)
        {
          IEntityFluidEffect fluidEffect = stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health);
          if (fluidEffect != null)
          {
            fluidEffect.SetValue(0f, null);
          }
          stats.StopMetabolism();
        }
        AIEntity aiEntity = go.GetComponent<AIEntity>();
        if (aiEntity != null)
        {
          aiEntity.IsThinking = false;
        }
        if (Network.isClient)
        {
          IMovementResultHandler movementHandler = go.GetComponentByInterface<IMovementResultHandler>();
          if (movementHandler != null)
          {
            movementHandler.Die();
          }
          RagdollManager ragdollManager = go.GetComponent<RagdollManager>();

          if (ragdollManager != null)
          {
            // The ragdoll gets the hit hitbox's transform only when a HitboxHistoryManager exists;
            // otherwise it receives null along with the impact vector.
            HitboxHistoryManager hitboxHistory = go.GetComponent<HitboxHistoryManager>();
            Transform activeHitbox = null;
            if (hitboxHistory != null)
            {
              activeHitbox = hitboxHistory.GetHitboxTransform(hitbox);
            }
            HNetworkView hnetworkView = go.HNetworkView();
            // Only the locally owned object on a non-server peer leaves first-person view before
            // ragdolling.
            if (hnetworkView.isMine && !Network.isServer)
            {
              RefTrackedBehavior<EntityReferenceCache>.GetByTransform(go.transform).RenderManager.AnimationInputs.SetFirstPerson(false);
            }
            ragdollManager.GoRagdoll(activeHitbox, impactVector);
          }
          NetMovementDeterministicWaypointClient waypointMovement = go.GetComponent<NetMovementDeterministicWaypointClient>();
          if (waypointMovement != null)
          {
            waypointMovement.Stop();
          }
        }
        go.SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
      }
    }
}
