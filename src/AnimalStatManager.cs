
/*
 * Server-side life and death of an AI creature: it targets lower-level players it perceives, and
 * turns its own death into loot, a network death broadcast and alerts to nearby creatures.
 * Perception events feed OnEnemyPerceived, which starts one coroutine per target that holds a gate
 * effect on the player and applies a large health loss if the creature still perceives them when
 * GateTime runs out. Stat events feed StatsOnEventPublished, which handles Die once on the server.
 * The NetDie RPC then runs on every peer, and its OnDead message schedules the server's network
 * destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Oxide.Core;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using RPCMode = uLink.RPCMode;
using RPC = uLink.RPC;

public class AnimalStatManager : HurtMonoBehavior
{
    private bool _dead;
    public float GateTime = 30f;
    public float AggravationTime = 30f;
    public AppliedEntityBinaryEffect GateEffect;
    public AppliedEntityBinaryEffect AggravatedEffect;
    public LootTree LootConfig;

    /// <summary>
    /// Targets with a gate coroutine running; membership blocks a second coroutine for the same
    /// target, and the entry is removed when the coroutine cancels or completes.
    /// </summary>
    private HashSet<IPerceivableObject> _currentAggressors = new HashSet<IPerceivableObject>();

    private EntityStats _stats;

    private AIPerception _perception;

    /// <summary>
    /// Hooks into this object's own EntityStats and AIPerception events, and gives every child
    /// hitbox this creature's network view and stats.
    /// </summary>
    public void Awake()
    {
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += StatsOnEventPublished;

        _perception = GetComponent<AIPerception>();
        _perception.OnEnemyPerceived += OnEnemyPerceived;

        foreach (var hitbox in this.GetComponentsInChildren<HitboxIdentifier>())
        {
            hitbox.NetworkView = this.networkView;
            hitbox.Stats = this._stats;
        }
    }

    /// <summary>
    /// Starts the gate only when the target has stats, is not already gated, carries a PlayerLevel
    /// effect, is below this creature's level and is currently perceivable; any failed check
    /// returns with no side effects.
    /// </summary>
    private void OnEnemyPerceived(IPerceivableObject perceivableObject)
    {
        EntityStats stats = perceivableObject.ReferenceCache.Stats;

        if (stats == null) return;

        if (_currentAggressors.Contains(perceivableObject)) return;

        IEntityFluidEffect playerLevelEffect = stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.PlayerLevel);

        if (playerLevelEffect == null) return;
        float playerLevel = playerLevelEffect.GetValue(true);
        float creatureLevel = _stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.CreatureLevel).GetValue(true);

        // The 0.01 margin makes near-equal levels count as equal: player 2.995 against creature 3
        // gives 3.005 >= 3 and returns, while player 2.98 gives 2.99 and continues.
        if ((playerLevel + 0.01f) >= creatureLevel) return;

        if (!this._perception.CanPerceiveEvent(perceivableObject.GetCachedPosition()))
            return;

        StartCoroutine(ApplyInstaDeath(perceivableObject));
    }

    /// <summary>
    /// Marks the target, puts GateEffect on them for GateTime seconds, then checks every frame
    /// until the deadline. With GateTime 30 and Time.time 100, the damage lands on the first frame
    /// at or after 130.
    /// </summary>
    private IEnumerator ApplyInstaDeath(IPerceivableObject perceivableObject)
    {
        float timeToApply = Time.time + GateTime;

        EntityStats stats = perceivableObject.ReferenceCache.Stats;

        _currentAggressors.Add(perceivableObject);

        stats.AddBinaryEffect(GateEffect, GateTime, GateTime);

        while (Time.time < timeToApply)
        {
            // Losing sight of the target or this creature dying undoes both the aggressor entry
            // and the effect, so the target can be gated again on a later perception.
            if (_dead || !_perception.CanPerceiveEvent(perceivableObject.GetCachedPosition()))
            {
                _currentAggressors.Remove(perceivableObject);
                stats.RemoveBinaryEffect(GateEffect);

                Debug.DrawLine(this.transform.position, perceivableObject.GetCachedPosition(), Color.blue, 5);

                yield break;
            }

            yield return null;
        }

        // A pure additive change of -1000 to Health, carrying its own source data rather than this
        // creature's.
        var damageEvent = new EntityEffectFluid
        {
            Amount = -1000f,
            EffectType = EntityFluidEffectKeyDatabase.Instance.Health,
            ModifierType = EEntityEffectFluidModifierType.AddValuePure,
            OveriddenSourceData = new EntityEffectSourceData {SourceDescriptionKey = "bein too ambitious"}
        };

        damageEvent.Apply(stats, EHitboxItem.None, 1);

        stats.RemoveBinaryEffect(GateEffect);

        _currentAggressors.Remove(perceivableObject);

        Debug.DrawLine(this.transform.position, perceivableObject.GetCachedPosition(), Color.red, 30);
    }


    /// <summary>
    /// CancelInvoke drops any SlowDestroy still pending from an earlier death, so it cannot destroy
    /// this instance after it is instantiated again.
    /// </summary>
    public void OnNetInstantiate()
    {
        CancelInvoke();
        this._dead = false;
        _currentAggressors.Clear();
    }

    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        var typeData = eventData as IEventTypeEventData;
        if (typeData == null || !Network.isServer)
            return;

        // _dead makes death handling run only once even if Die is published again, and also ends
        // any running gate coroutine at its next frame.
        if (!this._dead && typeData.EventType == EEntityEventType.Die)
        {
            this._dead = true;
            // Caps horizontal push at 20 per axis from above only and fixes lift at 3: velocity
            // (35, -2, -40) becomes (20, 3, -40).
            var impactVector = new Vector3(Mathf.Min(sourceData.Velocity.x, 20f), 3f, Mathf.Min(sourceData.Velocity.z, 20f));
            DropLoot(sourceData);
            this.RPC("NetDie", RPCMode.All, new object[] {
                sourceData.Hitbox,
                impactVector
            });

            Interface.CallHook("OnEntityDeath", this, sourceData);
            
            // Every tracked object within 60 units that has an AIPerception is forced to perceive
            // the source entity; nothing happens when the death had no source entity.
            if (sourceData.EntitySource != null)
            {
                List<KeyValuePair<float, ITrackedObject>> nearestNeighbours = EntityTracker.Instance.GetNearestNeighbours(this.transform.position, 60f);
                for (int i = 0; i < nearestNeighbours.Count; i++)
                {
                    AIPerception neighbourPerception = nearestNeighbours[i].Value.ReferenceCache.Perception;
                    if (neighbourPerception != null)
                    {
                        neighbourPerception.ForcePercieve(sourceData.EntitySource);
                    }
                }
            }

        }
        else
        {
            if (typeData.EventType == EEntityEventType.Damaged)
                ProcessDamageEvent(sourceData);
        }
    }

    private void ProcessDamageEvent(EntityEffectSourceData sourceData)
    {
    }

    /// <summary>
    /// Rolls the loot table, filters the result for a source carrying PovertyJuiceBinaryEffect, and
    /// spawns what remains here. Exceptions are logged and swallowed, so the NetDie broadcast after
    /// this call still goes out.
    /// </summary>
    private void DropLoot(EntityEffectSourceData sourceData)
    {
        if (LootConfig == null)
            return;
        try
        {
            // Copied into a new list, which is the same instance the hook receives and the code
            // below filters and spawns.
            var finalLootEntries = LootCalculator.Instance.RollConfig(LootConfig, gameObject).Select(e => e).ToList();

            Interface.CallHook("OnEntityDropLoot", sourceData.EntitySource, finalLootEntries);

            var isCourageous = false;

            if (sourceData.EntitySource != null)
            {
                var srcRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(sourceData.EntitySource.transform);
                if (srcRefCache != null)
                    isCourageous = srcRefCache.Stats.HasBinaryEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.PovertyJuiceBinaryEffect);
            }
            
            var amberItemGenerator = Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem;

            // Such a source keeps only amber-generator items; each kept item has a 50% chance of
            // its stack doubling, e.g. 4 becomes 8.
            if (isCourageous)
            {
                for (int i = 0; i < finalLootEntries.Count; i++)
                {
                    var itemObject = finalLootEntries[i];
                    if (itemObject.Generator != amberItemGenerator)
                    {
                        // i-- makes the loop re-check the element that shifted into this index
                        // after the removal.
                        finalLootEntries.RemoveAt(i--);
                        Singleton<GlobalItemManager>.Instance.DestroyItem(itemObject);
                    }
                    else if (UnityEngine.Random.value > 0.5)
                    {
                        itemObject.AddStackSize(itemObject.StackSize);
                    }
                }
            }

            for (int i = 0; i < finalLootEntries.Count; i++)
            {
                GlobalItemManager.SpawnWorldItemNice(finalLootEntries[i], this.transform.position);
            }
        }
        catch (Exception exp)
        {
            Debug.LogException(exp);
        }

    }

    /// <summary>
    /// Receiver of the OnDead message sent at the end of NetDie; only the server schedules
    /// SlowDestroy, one second later.
    /// </summary>
    private void OnDead()
    {
        if (Network.isServer)
            Invoke("SlowDestroy", 1f);
    }

    public void SlowDestroy()
    {
        if (Network.isServer)
            HNetworkManager.Instance.NetDestroy(networkView);
    }

    /// <summary>
    /// Accepts only calls sent by the server; zeroes health, stops metabolism and AI thinking, and
    /// on clients also plays the movement death, ragdoll and waypoint stop before broadcasting
    /// OnDead.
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
                HitboxHistoryManager hitboxHistory = go.GetComponent<HitboxHistoryManager>();
                Transform activeHitbox = null;
                if (hitboxHistory != null)
                {
                    activeHitbox = hitboxHistory.GetHitboxTransform(hitbox);
                }
                HNetworkView hnetworkView = go.HNetworkView();
                // Only the locally owned object on a non-server peer leaves first-person view
                // before ragdolling, then has the camera follow the ragdoll.
                if (hnetworkView.isMine && !Network.isServer)
                {
                    RefTrackedBehavior<EntityReferenceCache>.GetByTransform(go.transform).RenderManager.AnimationInputs.SetFirstPerson(false);
                }
                GameObject ragdoll = ragdollManager.GoRagdoll(activeHitbox, impactVector);
                if (hnetworkView.isMine && !Network.isServer)
                {
                    Singleton<CameraManager>.Instance.HandleJumpNicely();
                    Singleton<CameraManager>.Instance.FocusRagdoll(ragdoll);
                }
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
