/*
 * Runs a ground creature's server-side AI: each Update counts down a readiness wait, retreats
 * after an attack, drops a dead target, runs the attack countdown, backs off when crowded, and
 * otherwise chases the focused object until its predicted position is in reach and in line of
 * sight. Every move goes through a NavMesh path query. The resulting corners start at the
 * creature's position 0.3 s ahead; they are handed to the waypoint mover and sent to other peers
 * by RPC. Melee attacks leap to a stop point beside the target, and ranged ones follow a path
 * there. In both cases _timeTillAttack then counts down to AttemptDamage. While _timeTillReady is
 * positive Update does nothing else, and while _timeTillAttack is positive MoveTowards refuses new
 * paths.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Security;
using UnityEngine;
using UnityEngine.AI;


public class AIControlAdapterGroundMovementAdvanced : HurtMonoBehavior, IAIControlAdapter
{
    /// <summary>
    /// Cap, in world units, on the lead offset GetMeetingPosition adds to the target's position;
    /// also passed to the intercept calculation.
    /// </summary>
    public float LeadMax = 0.5f;

    /// <summary>
    /// An attack starts once the predicted meeting point is closer than this; a crowded creature
    /// also backs off to 1.1 times this radius around the target.
    /// </summary>
    public float AttackDistance = 2f;

    /// <summary>
    /// Distance short of the target at which the leap or ranged path ends, on the creature's side.
    /// Example: direction to target (1,0,0), target at the origin and a value of 1 give a stop
    /// point of (-1,0,0).
    /// </summary>
    public float AttackDistanceTarget = 1f;

    /// <summary>
    /// Floor for the attack countdown, so even an instant arrival waits this long before damage is
    /// applied.
    /// </summary>
    public float MinimumAttackDelay = 0.7f;

    /// <summary>
    /// Flee aims FleeDistance/1.5 away from the threat plus a random spread of up to
    /// FleeDistance/4. With 50, that is about 33.3 units out with up to 12.5 units of spread.
    /// </summary>
    public float FleeDistance = 50f;

    /// <summary>
    /// Radius of the random wander point picked after the focused target dies.
    /// </summary>
    public float AttackMoveRadius = 5f;

    public float PostAttackDelay = 1f;

    /// <summary>
    /// Seconds Update stays idle after OnNetInstantiate.
    /// </summary>
    public float SpawnReadyDelay = 10f;

    /// <summary>
    /// A target closer than this that is not moving away makes the creature back off instead of
    /// attacking.
    /// </summary>
    public float MinimumHappyDistance = 1f;

    /// <summary>
    /// When set, each completed path locks the mover onto the focused object, so AttemptDamage aims
    /// at that object's live position and velocity.
    /// </summary>
    public bool LockOnArrival;

    /// <summary>
    /// Extra seconds after the arrival time before damage; added before MinimumAttackDelay is
    /// applied as a floor.
    /// </summary>
    public float AttackArrivalDelay;

    /// <summary>
    /// When set, the approach side is rotated by a random whole-degree yaw from -90 up to 89 around
    /// the target.
    /// </summary>
    public bool RandomAttackPositionArc;

    /// <summary>
    /// Selects the NavMesh path approach in InitiateAttack instead of a leap.
    /// </summary>
    public bool RangedAttacker;

    private GameObject _focusedObject;

    /// <summary>
    /// Set while a path request is being handled; blocks MoveTowards and Flee.
    /// </summary>
    private bool _waitingForNewPath;

    /// <summary>
    /// Reused list that carries path corners into SetNewPath.
    /// </summary>
    private readonly List<Vector3> _pathBuffer = new List<Vector3>();

    /// <summary>
    /// List handed to the attack behavior as its entity effects; it holds _damageEffect, so changes
    /// to that effect's Amount reach the attacks.
    /// </summary>
    private readonly List<IEntityEffect> _effectBuffer = new List<IEntityEffect>();

    private Transform _transform;

    private NetMovementDeterministicWaypointCommon _pathMovement;

    /// <summary>
    /// Urgency of the latest accepted MoveTowards call; OnFoundPath uses it both for the local path
    /// and for the SP RPC.
    /// </summary>
    private EAIIntentionUrgency _movementUrgency;

    /// <summary>
    /// Seconds left before Update acts again.
    /// </summary>
    private float _timeTillReady;

    /// <summary>
    /// Countdown to AttemptDamage; while positive, MoveTowards and AttackTarget are refused.
    /// </summary>
    private float _timeTillAttack;

    /// <summary>
    /// Time.time after which the chase may request a new path.
    /// </summary>
    private float _nextRepath;

    private ICreatureAttackBehavior _creatureAttackBehavior;

    /// <summary>
    /// Set by AttemptDamage; the next Update moves on along _lastAttackVector and then waits 2 s.
    /// </summary>
    private bool _hitSuccess;

    /// <summary>
    /// Stat key whose fluid value becomes the damage amount.
    /// </summary>
    public EntityFluidEffectKey DamageStatAccumulator;

    /// <summary>
    /// Reused NavMeshPath for every path query.
    /// </summary>
    private NavMeshPath _pathState;

    private EntityEffectFluidAddValue _damageEffect;

    private EntityStats _stats;

    public string DebugLog;

    /// <summary>
    /// When set, PathCompleted zeros _timeTillReady, so the creature acts on arrival instead of
    /// waiting out the full delay.
    /// </summary>
    private bool _readyOnPathCompleted;

    /// <summary>
    /// Horizontal unit direction from the creature toward the target at the last attack.
    /// </summary>
    private Vector3 _lastAttackVector;

    public TargetKilledEvent TargetKilled { get; set; }

    public EGroundMovementState State { get; set; }

    /// <summary>
    /// Caches components and subscribes PathCompleted to the mover.
    /// </summary>
    public void Awake()
    {
        _transform = transform;
        _pathMovement = GetComponent<NetMovementDeterministicWaypointCommon>();
        _creatureAttackBehavior = GetComponent<ICreatureAttackBehavior>();
        _pathMovement.PathCompleted += PathCompleted;
        _pathState = new NavMeshPath();
        _stats = GetComponent<EntityStats>();
        // The damage effect exists only when both a stat key and an attack behavior are present.
        // It is shared by reference through _effectBuffer, so InvalidateDamageEffect only has to
        // update its Amount.
        if (DamageStatAccumulator != null && _creatureAttackBehavior != null)
        {
            _damageEffect = new EntityEffectFluidAddValue
            {
                Amount = 0f,
                Effect = DamageStatAccumulator.AttackTypeKey
            };
            _effectBuffer.Add(_damageEffect);
            _creatureAttackBehavior.EntityEffects = _effectBuffer;
        }
    }

    /// <summary>
    /// A 100-second readiness wait keeps Update from acting after death.
    /// </summary>
    public void OnDead()
    {
        _timeTillReady = 100f;
    }

    /// <summary>
    /// Resets all AI state for a newly instantiated creature, returning to Idle with a
    /// SpawnReadyDelay wait before Update acts.
    /// </summary>
    public virtual void OnNetInstantiate()
    {
        _movementUrgency = EAIIntentionUrgency.Normal;
        _waitingForNewPath = false;
        _focusedObject = null;
        _timeTillReady = SpawnReadyDelay;
        _timeTillAttack = 0f;
        _nextRepath = 0f;
        _hitSuccess = false;
        _focusedObject = null;
        _pathMovement.PathCompleted += PathCompleted;
        _readyOnPathCompleted = false;
        State = EGroundMovementState.Idle;
        DebugLog = string.Empty;
    }

    /// <summary>
    /// Copies the current value of the DamageStatAccumulator fluid stat into _damageEffect.Amount.
    /// If the stats component, the stat or its attack key is missing, it logs and leaves the amount
    /// unchanged. InitiateAttack and AttemptDamage call it so damage reflects the stat at that
    /// moment.
    /// </summary>
    private void InvalidateDamageEffect()
    {
        if (_stats == null)
        {
            Debug.LogError("No stats on AIControlAdapterGroundMovement!", gameObject);
            return;
        }
        IEntityFluidEffect fluidEffect = _stats.GetFluidEffect(DamageStatAccumulator);
        if (fluidEffect == null)
        {
            Debug.LogError("Creature didn't have CreatureToPlayerDamage stat!", gameObject);
            return;
        }
        if (DamageStatAccumulator.AttackTypeKey == null)
        {
            Debug.Log("No attack type key assigned for stat key " + DamageStatAccumulator.name);
            return;
        }
        if (_damageEffect != null)
        {
            _damageEffect.Amount = fluidEffect.GetValue();
        }
    }

    /// <summary>
    /// The order of the checks matters: readiness wait, post-hit retreat, dead-target check, attack
    /// countdown, crowding check, then chase.
    /// </summary>
    public void Update()
    {
        var myPos = _transform.position;
        if (_timeTillReady > 0f)
        {
            _timeTillReady -= Time.deltaTime;
            return;
        }
        // After an attack, moves on 3 to 10 units (3 + 7 × Random.value) along the last attack
        // direction at Urgent urgency, then waits 2 s.
        if (_hitSuccess)
        {
            var destDist = 3f + UnityEngine.Random.value * 7f;
            MoveTowards(myPos + _lastAttackVector * destDist, EAIIntentionUrgency.Urgent);
            _timeTillReady = 2f;
            _hitSuccess = false;
            return;
        }
        // The dead-target check does not return, so the rest of Update still runs in the same
        // frame.
        if (_focusedObject != null)
        {
			var playerStats = _focusedObject.GetComponent<PlayerStatManager>();
			if ((bool)playerStats && playerStats.Dead)
			{
				if (TargetKilled != null)
				{
					TargetKilled();
				}
				_focusedObject = null;
				State = EGroundMovementState.Wandering;
				MoveTowards(myPos + UnityEngine.Random.insideUnitCircle.x0z() * AttackMoveRadius, EAIIntentionUrgency.Normal);
			}
        }
        // While an attack is pending, Update returns here so no chase or repath interferes.
        // PreAttack fires once, in the frame the countdown crosses 0.3 s. Example: 0.35 s left and
        // a delta of 0.1 give 0.25, which is below 0.3 while 0.35 was above it.
        if (_timeTillAttack > 0f)
        {
            _timeTillAttack -= Time.deltaTime;
            if (_timeTillAttack <= 0f)
            {
                AttemptDamage();
                State = EGroundMovementState.AttackChase;
            }
            else if (_timeTillAttack < 0.3f && _timeTillAttack + Time.deltaTime > 0.3f)
            {
                Transform targetLock = _pathMovement.TargetLock;
                if (targetLock != null)
                {
                    _creatureAttackBehavior.PreAttack(targetLock.position, targetLock.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity());
                }
            }
            return;
        }
        // Crowding check. awaySpeed is the target's velocity along the creature-to-target offset,
        // so a positive value means the target is moving away. Speeds with squared magnitude up to
        // 0.1 count as standing still. Below 0.3 the creature backs off to a random point 1.1 ×
        // AttackDistance from the target. It then waits up to 10 s, a wait that ends when the path
        // completes.
        if (_focusedObject != null)
        {
            var targetPos = _focusedObject.transform.position;
            var offset = targetPos - myPos;
            float distanceSqr = offset.sqrMagnitude;
            if (distanceSqr < MinimumHappyDistance * MinimumHappyDistance)
            {
                var velocity = _focusedObject.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity();
                float awaySpeed = 0f;
                if (velocity.sqrMagnitude > 0.1f)
                {
                    awaySpeed = Vector3.Dot(offset.normalized, velocity);
                }
                if (awaySpeed < 0.3f)
                {
                    MoveTowards(targetPos + UnityEngine.Random.insideUnitCircle.normalized.x0z() * AttackDistance * 1.1f, EAIIntentionUrgency.Urgent);
                    _timeTillReady = 10f;
                    _readyOnPathCompleted = true;
                    return;
                }
            }
        }
        if (State == EGroundMovementState.AttackChase)
        {
            if (_focusedObject == null)
            {
                State = EGroundMovementState.Idle;
                _focusedObject = null;
                return;
            }
            // Leap speed is used for the attack check because the attack itself is a leap, while
            // repaths use the default Urgent speed.
            var meetPos = GetMeetingPosition(_focusedObject, speed: EAIIntentionUrgency.Leap);
            var diff = meetPos - myPos;
            if (diff.sqrMagnitude < AttackDistance * AttackDistance)
            {
                diff.Normalize();
                if (LOSCheck(meetPos, _focusedObject))
                {
                    InitiateAttack(diff, meetPos);
                    return;
                }
            }
            // Repaths every 0.5 to 1 s toward a randomized meeting point, skipping moves of 1 unit
            // or less.
            if (_nextRepath < Time.time)
            {
                var Target = GetMeetingPosition(_focusedObject, randomize:true);
                if (Vector3.Distance(Target, myPos) > 1f)
                {
                    MoveTowards(Target, EAIIntentionUrgency.Urgent);
                }
                _nextRepath = Time.time + UnityEngine.Random.Range(0.5f, 1f);
            }
        }
    }

    /// <summary>
    /// Casts from one unit above the creature's feet along the offset to targetPosition, up to 500
    /// units. Returns true when nothing is hit, when the hit is the target, or when the first
    /// collider hit lies beyond targetPosition.
    /// </summary>
    public bool LOSCheck(Vector3 targetPosition, GameObject target)
    {
        var myPos = _transform.position;
        RaycastHit raycastHit;
        var diff = targetPosition - myPos;
        if (Physics.Raycast(myPos + Vector3.up, diff, out raycastHit, 500f, (int)LayerMaskManager.AILOS))
        {
            var isTarget = raycastHit.collider.gameObject == target;
            if (!isTarget && raycastHit.distance < diff.magnitude)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Records the attack direction and computes the stop point AttackDistanceTarget short of the
    /// target. Melee creatures leap there and schedule damage. Ranged creatures enter
    /// RangeAttackSetup and path there through OnRangeFoundPath.
    /// </summary>
    public void InitiateAttack(Vector3 directionToPlayer, Vector3 targetPosition)
    {
        if (_creatureAttackBehavior == null)
        {
            Debug.LogWarning("Attempting to attack but creature has no attack behaviour");
            return;
        }
        InvalidateDamageEffect();
        directionToPlayer.y = 0f;
        _lastAttackVector = directionToPlayer.normalized;
        var targetDirection = RandomAttackPositionArc ? (Quaternion.Euler(0f, UnityEngine.Random.Range(-90, 90), 0f) * -directionToPlayer) : -directionToPlayer;
        var destinationPoint = targetDirection * AttackDistanceTarget + targetPosition;
        if (!RangedAttacker)
        {
            // Damage time is max(arrival + AttackArrivalDelay, MinimumAttackDelay). Example:
            // arrival 0.4, delay 0.2, minimum 0.7 gives 0.7.
            var timeTillArrival = _pathMovement.LeapTowards(destinationPoint, EAIIntentionUrgency.Leap);
            _creatureAttackBehavior.BeginConstantAttack();
            _pathMovement.DirectionLock = new Quaternion?(Quaternion.LookRotation(directionToPlayer.normalized));
            _timeTillAttack = UnityEngine.Mathf.Max(timeTillArrival + AttackArrivalDelay, MinimumAttackDelay);
            // Clients receive the target view, stop point, facing and the server time of the hit,
            // so AIGroundMovementClient.AT can replay the same leap and attack.
            RPC("AT", uLink.RPCMode.Others, new object[]
            {
				_focusedObject.HNetworkView().viewID,
				destinationPoint,
				directionToPlayer,
				(float)(uLink.NetworkTime.serverTime + _timeTillAttack)
            });
        }
        else
        {
            _waitingForNewPath = true;
            State = EGroundMovementState.RangeAttackSetup;
            // The query runs synchronously, and OnRangeFoundPath is given the path whatever
            // CalculatePath returns; it does its own validity checks.
            if (NavMesh.CalculatePath(_transform.position, destinationPoint, -1, _pathState))
            {
                OnRangeFoundPath(_pathState);
            }
            else
            {
                OnRangeFoundPath(_pathState);
            }
        }
    }

    /// <summary>
    /// Rejects invalid paths, paths with fewer than two corners, and paths whose first two corners
    /// lie within 0.1. When it rejects, State stays RangeAttackSetup and no attack is scheduled.
    /// </summary>
    private void OnRangeFoundPath(NavMeshPath path)
    {
        _waitingForNewPath = false;
        if (_focusedObject == null)
        {
            return;
        }
        if (gameObject == null)
        {
            return;
        }
        var corners = path.corners;
        if (path.status == NavMeshPathStatus.PathInvalid || corners.Length < 2 || Mathfx.Approx(corners[0], corners[1], 0.1f))
        {
            return;
        }
        // Backing up, advancing 0.3 s and restoring the mover predicts where it will be when the
        // new path starts. The first corner is replaced with that point so the path starts without
        // a jump.
        _pathMovement.BackupState();
        _pathMovement.UpdateToTime(Time.time + 0.3f);
        var position = _pathMovement.GetState().Position;
        _pathMovement.LoadState();
        corners[0] = position;
        State = EGroundMovementState.AttackChase;
        _pathBuffer.Clear();
        _pathBuffer.AddRange(corners);
        var timeTillArrival = _pathMovement.SetNewPath(_pathBuffer, EAIIntentionUrgency.Leap, Time.time + 0.3f);
        _timeTillAttack = Mathf.Max(timeTillArrival + AttackArrivalDelay, MinimumAttackDelay);
        // Sends the corners with the server times of path start and of the hit, which
        // AIGroundMovementClient.ATR converts to local delays.
        RPC("ATR", uLink.RPCMode.Others, new object[]
        {
			_focusedObject.HNetworkView().viewID,
			corners,
			(float)(uLink.NetworkTime.serverTime + 0.3f),
			(float)(uLink.NetworkTime.serverTime + _timeTillAttack)
        });
    }

    /// <summary>
    /// Aims at the locked target's position and velocity when a lock exists, otherwise at the
    /// creature's own position. The EndConstantAttack result is OR'd into the outcome. In either
    /// outcome _hitSuccess is set and readiness is zeroed, so the next Update starts the retreat.
    /// Locks are cleared afterwards.
    /// </summary>
    private void AttemptDamage()
    {
        InvalidateDamageEffect();
        Transform targetLock = _pathMovement.TargetLock;
        var success = false;
        if (targetLock != null)
        {
            success = _creatureAttackBehavior.AttackServer(targetLock.position, targetLock.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity());
        }
        else
        {
            success = _creatureAttackBehavior.AttackServer(_transform.position);
        }
        success |= _creatureAttackBehavior.EndConstantAttack();
        if (success)
        {
            _hitSuccess = true;
            _timeTillReady = 0f;
        }
        else
        {
            _hitSuccess = true;
            _timeTillReady = 0f;
        }
        _pathMovement.TargetLock = null;
        _pathMovement.DirectionLock = null;
    }

    /// <summary>
    /// Handles a finished path: ends a readiness wait flagged by _readyOnPathCompleted, locks onto
    /// the focused object when LockOnArrival is set, and drops the threat once a flee path ends.
    /// </summary>
    private void PathCompleted(bool success)
    {
        if (gameObject == null)
        {
            return;
        }
        if (_readyOnPathCompleted)
        {
            _readyOnPathCompleted = false;
            _timeTillReady = 0f;
        }
        if (LockOnArrival && (bool)_focusedObject)
        {
            _pathMovement.TargetLock = _focusedObject.transform;
        }
        if (State == EGroundMovementState.Fleeing)
        {
            _focusedObject = null;
        }
    }

    /// <summary>
    /// Refuses while an attack is pending or a path request is open. It also refuses urgencies with
    /// a numeric value below 2 while the mover is on a path (CurrentPathNode &gt;= 0), so only
    /// higher urgencies interrupt movement. Returns true when NavMesh finds a path, although
    /// OnFoundPath may still reject it.
    /// </summary>
    public bool MoveTowards(Vector3 targetPosition, EAIIntentionUrgency urgency)
    {
        if (_timeTillAttack > 0f)
        {
            return false;
        }
        if (_waitingForNewPath || ((int)urgency < 2 && _pathMovement.CurrentPathNode >= 0))
        {
            return false;
        }
        var position = _transform.position;
        _waitingForNewPath = true;
        _movementUrgency = urgency;
        float terrainHeight;
        // The destination's height is snapped to the terrain when terrain height is available,
        // otherwise it keeps its own y.
        if (!TerrainSettingsManager.GetTerrainHeightAtPoint(targetPosition, out terrainHeight))
        {
            terrainHeight = targetPosition.y;
        }
        if (NavMesh.CalculatePath(position, targetPosition.xz().x0z(terrainHeight), -1, _pathState))
        {
            OnFoundPath(_pathState);
        }
        else
        {
            OnFoundPath(_pathState);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ignored while an attack or readiness wait is pending; otherwise Update carries out the
    /// chase.
    /// </summary>
    public void AttackTarget(GameObject target)
    {
        if (_timeTillAttack > 0f || _timeTillReady > 0f)
        {
            return;
        }
        _focusedObject = target;
        State = EGroundMovementState.AttackChase;
    }

    /// <summary>
    /// Predicts an intercept point: target position plus a lead clamped to LeadMax, with zero
    /// velocity when the provider is missing or compares equal to null. Example: LeadMax 0.5 and
    /// lead (0.6,0,0.8) give (0.3,0,0.4). With randomize set, adds a random flat offset whose
    /// radius is half the length of (myPos - targetPos + lead), capped at 5.
    /// </summary>
    private Vector3 GetMeetingPosition(GameObject target, bool randomize=false, EAIIntentionUrgency speed = EAIIntentionUrgency.Urgent)
    {
        var componentByInterface = target.GetComponentByInterface<IVelocityProvider>();
        Vector3 targetVelocity = Vector3.zero;
        if (componentByInterface != null && !componentByInterface.Equals(null))
        {
            targetVelocity = componentByInterface.GetVelocity();
        }
        Vector3 targetPos = target.transform.position;
        Vector3 myPos = _transform.position;
        var lead = Mathfx.CalculateInterceptCourse(targetPos, targetVelocity, myPos, _pathMovement.CalculateSpeed(speed), LeadMax);
        float magnitude = lead.magnitude;
        if (magnitude > LeadMax)
        {
            lead = lead / magnitude * LeadMax;
            magnitude = LeadMax;
        }
        return targetPos + lead + (!randomize ? Vector3.zero : UnityEngine.Random.insideUnitCircle.x0z() * UnityEngine.Mathf.Min(5f, (myPos - targetPos + lead).magnitude / 2f));
    }

    /// <summary>
    /// Ignored while a path request is open, when already fleeing the same object, or when
    /// fromObject is null. On a failed move it waits 2 s and goes Idle instead of Fleeing.
    /// </summary>
    public void Flee(GameObject fromObject)
    {
        if (_waitingForNewPath)
        {
            return;
        }
        if (_focusedObject == fromObject && State == EGroundMovementState.Fleeing)
        {
            return;
        }
        if (fromObject == null)
        {
            return;
        }
        _timeTillReady = 0f;
        _focusedObject = fromObject;
        Vector3 threatPos = fromObject.transform.position;
        Vector3 myPos = _transform.position;
        TriggerStateServer(EAIStateMessage.Alerted);
        Vector2 spread = UnityEngine.Random.insideUnitCircle * FleeDistance / 4f;
        var pathFound = MoveTowards(myPos + (myPos - threatPos).normalized * FleeDistance / 1.5f + new Vector3(spread.x, 0f, spread.y), EAIIntentionUrgency.Urgent);
        if (!pathFound)
        {
            _timeTillReady = 2f;
        }
        State = ((!pathFound) ? EGroundMovementState.Idle : EGroundMovementState.Fleeing);
    }

    public void Stop()
    {
        _focusedObject = null;
        State = EGroundMovementState.Idle;
        _movementUrgency = EAIIntentionUrgency.Lazy;
    }

    /// <summary>
    /// Returns early when the object, its network view or its active state is missing; in that case
    /// _waitingForNewPath stays set. Rejected paths are dropped with the same checks as
    /// OnRangeFoundPath.
    /// </summary>
    private void OnFoundPath(NavMeshPath path)
    {
        if (gameObject == null || networkView == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        _waitingForNewPath = false;
        var corners = path.corners;
        if (path.status == NavMeshPathStatus.PathInvalid || corners.Length < 2 || Mathfx.Approx(corners[0], corners[1], 0.1f))
        {
            return;
        }
        TriggerStateServer(EAIStateMessage.Idle);
        // Removing earlier SP calls before the buffered send leaves late-joining peers with only
        // the current path.
        RemoveRPCsByName("SP");
        _pathMovement.BackupState();
        _pathMovement.UpdateToTime(UnityEngine.Time.time + 0.3f);
        Vector3 position;
        position = _pathMovement.GetState().Position;
        _pathMovement.LoadState();
        corners[0] = position;
        _pathBuffer.Clear();
        _pathBuffer.AddRange(corners);
        RPC("SP", uLink.RPCMode.OthersBuffered, new object[]
        {
            corners,
            (byte)_movementUrgency,
			(float)uLink.NetworkTime.serverTime + 0.3f
        });
        var timeTillArrival = _pathMovement.SetNewPath(_pathBuffer, _movementUrgency, UnityEngine.Time.time + 0.3f);
        // With about a 30% chance, the creature waits half the arrival time. This wait also ends
        // when the path completes.
        if (UnityEngine.Random.value > 0.7f)
        {
            _timeTillReady = timeTillArrival / 2f;
            _readyOnPathCompleted = true;
        }
    }

    /// <summary>
    /// Unsubscribes so the mover does not keep calling back into this component.
    /// </summary>
    public void OnNetDestroy()
    {
        if ((bool)_pathMovement)
        {
            _pathMovement.PathCompleted -= PathCompleted;
        }
    }

    /// <summary>
    /// Sends the state as a byte to other peers, where AIGroundMovementClient.A sets animation
    /// inputs.
    /// </summary>
    public void TriggerStateServer(EAIStateMessage state)
    {
        RPC("A", uLink.RPCMode.Others, new object[] { (byte)state });
    }

    /// <summary>
    /// Cancels a pending attack and readiness wait without applying damage.
    /// </summary>
    public void ClearAttackState()
    {
        _timeTillAttack = 0f;
        _timeTillReady = 0f;
    }
}
