/*
 * Drives a networked ground creature's movement and attacks: Update runs a readiness delay that
 * blocks all behaviour and an attack windup, and in AttackChase it steers toward a predicted
 * meeting point until close enough to strike. Paths are computed synchronously with NavMesh and
 * handed to NetMovementDeterministicWaypointCommon to start 0.3 s ahead, while RPCs carrying
 * server time let other peers start them at the same moment. Melee attackers leap beside the
 * target, ranged ones follow a computed path, and AttemptDamage resolves the strike when the
 * windup ends. Awake must run before any path work.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using UnityEngine.AI;

public class AIControlAdapterGroundMovement : HurtMonoBehavior, IAIControlAdapter
{
    public bool LockOnArrival = false;
    
    public float LeadMax = 0.5f;
    public float AttackDistance = 2.0f;
    public float AttackDistanceTarget = 1f;
    public float MinimumAttackDelay = 0.7f;
    public float FleeDistance = 50.0f;
    public float AttackMoveRadius = 5.0f;
    public float PostAttackDelay = 1f;
    public float SpawnReadyDelay = 10f;
    public float AttackArrivalDelay = 0.0f;
    public bool RandomAttackPositionArc = false;
    public bool RangedAttacker = false;
    private GameObject _focusedObject;
    private bool _waitingForNewPath;
    private Transform _transform;
    private NetMovementDeterministicWaypointCommon _pathMovement;
    private EAIIntentionUrgency _movementUrgency;
    /// <summary>
    /// Seconds during which Update only counts down; it is set on spawn, after each attack, on
    /// death and when a flee fails.
    /// </summary>
    private float _timeTillReady = 0.0f;
    /// <summary>
    /// Windup until AttemptDamage fires; while positive, MoveTowards and AttackTarget refuse new
    /// orders.
    /// </summary>
    private float _timeTillAttack = 0.0f;
    private float _nextRepath = 0.0f;
    private ICreatureAttackBehavior _creatureAttackBehavior;
    private readonly List<Vector3> _pathBuffer = new List<Vector3>();
    private readonly List<IEntityEffect> _effectBuffer = new List<IEntityEffect>();
    public EntityFluidEffectKey DamageStatAccumulator;
    private NavMeshPath _pathState;
    private EntityEffectFluidAddValue _damageEffect =  null;
    private EntityStats _stats;

    public void Awake()
    {
        _transform = this.transform;
        _pathMovement = GetComponent<NetMovementDeterministicWaypointCommon>();
        _creatureAttackBehavior = GetComponent<ICreatureAttackBehavior>();
        _pathMovement.PathCompleted += PathCompleted;
        _pathState = new NavMeshPath();
        _stats = GetComponent<EntityStats>();
        // The damage effect exists only when both an accumulator key and an attack behaviour are
        // present; its Amount starts at 0 and InvalidateDamageEffect rewrites it from the stat
        // before each attack.
        if (this.DamageStatAccumulator != null && this._creatureAttackBehavior != null)
        {
            _damageEffect = new EntityEffectFluidAddValue()
            {
                Amount = 0f,
                Effect = this.DamageStatAccumulator.AttackTypeKey
            };
            this._effectBuffer.Add(this._damageEffect);
            this._creatureAttackBehavior.EntityEffects = this._effectBuffer;
        }

    }

    public TargetKilledEvent TargetKilled { get; set; }

    public void OnDead()
    {
        // A 100 second readiness delay makes Update return early every frame, so a dead creature
        // neither chases nor attacks until OnNetInstantiate resets it.
        _timeTillReady = 100;
    }

    public virtual void OnNetInstantiate()
    {
        _movementUrgency = EAIIntentionUrgency.Normal;
        _waitingForNewPath = false;
        _focusedObject = null;
        // With the default SpawnReadyDelay of 10, a newly instantiated creature stays passive for
        // its first 10 seconds.
        _timeTillReady = SpawnReadyDelay;
        _timeTillAttack = 0.0f;
        _nextRepath = 0.0f;
        _hitSuccess = false;
        _focusedObject = null;
        this._pathMovement.PathCompleted += PathCompleted;
        this.State = EGroundMovementState.Idle;
        DebugLog = string.Empty;
    }

    private void InvalidateDamageEffect()
    {
        if (_stats == null)
        {
            UnityEngine.Debug.LogError("No stats on AIControlAdapterGroundMovement!", this.gameObject);
            return;
        }

        // Copies this creature's current accumulator stat value into the damage effect; each
        // failed lookup here logs and keeps the previous Amount.
        var fromStat = this._stats.GetFluidEffect(this.DamageStatAccumulator);
        if (fromStat == null)
        {
            UnityEngine.Debug.LogError("Creature didn't have CreatureToPlayerDamage stat!", this.gameObject);
            return;
        }

        if (this.DamageStatAccumulator.AttackTypeKey == null)
        {
            UnityEngine.Debug.Log("No attack type key assigned for stat key " + this.DamageStatAccumulator.name);
            return;
        }

        if (this._damageEffect != null)
            this._damageEffect.Amount = fromStat.GetValue(true);
    }

    /// <summary>
    /// Set after a successful hit so the short post-hit delay ends with one sidestep before normal
    /// behaviour resumes.
    /// </summary>
    private bool _hitSuccess;
    public void Update()
    {
        if (_timeTillReady > 0)
        {
            _timeTillReady -= Time.deltaTime;
            // After a hit (ready in 0.5 s) the creature moves urgently to a random point up to 10
            // units away, then waits one more second with the flag cleared.
            if (_timeTillReady <= 0 && _hitSuccess)
            {
                this.MoveTowards(this._transform.position + (UnityEngine.Random.insideUnitCircle * 10).x0z(0f), EAIIntentionUrgency.Urgent);
                this._timeTillReady = 1;
                _hitSuccess = false;
            }
            return;
        }
        else
        {
            if (_focusedObject != null)
            {
                //We're not actively attacking and have a locked on object and aren't ready to hit. Have they died?
                PlayerStatManager focusedStats = _focusedObject.GetComponent<PlayerStatManager>();
                if (focusedStats && focusedStats.Dead)
                {
                    if (TargetKilled != null)
                        TargetKilled();
                    _focusedObject = null;
                    this.State = EGroundMovementState.Wandering;
                    MoveTowards(this._transform.position + (UnityEngine.Random.insideUnitCircle * AttackMoveRadius).x0z(0f), EAIIntentionUrgency.Normal);
                }
            }
        }

        if (_timeTillAttack > 0)
        {
            _timeTillAttack -= Time.deltaTime;
            if (_timeTillAttack <= 0)
            {
                AttemptDamage();
                this.State = EGroundMovementState.AttackChase;
            }
            else if (_timeTillAttack < 0.3f && _timeTillAttack + Time.deltaTime > 0.3f)
            {
                var tar = this._pathMovement.TargetLock;
                if (tar != null)
                    this._creatureAttackBehavior.PreAttack(tar.position, tar.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity());
            }
        }
        else if (this.State == EGroundMovementState.AttackChase)
        {
            if (_focusedObject == null)
            {
                this.State = EGroundMovementState.Idle;
                this._focusedObject = null;
                return;
            }

            // The meeting point is predicted at leap speed, and the strike starts only within
            // AttackDistance (2 by default, compared as 4 squared) and with a line of sight.
            var pos = GetMeetingPosition(_focusedObject, false, EAIIntentionUrgency.Leap);
            var direction1 = pos - this._transform.position;
            //If we're close to the player attack, don't bother updating our path
            // Vertical check so we don't try to leap up cliffs
            if (direction1.sqrMagnitude < AttackDistance * AttackDistance)
            {
                direction1.Normalize();
                if (direction1.y < 0.3f && LOSCheck(pos, _focusedObject))
                {
                    InitiateAttack(direction1, pos);
                    return;
                }
            } //else move towards
            // Otherwise the path is refreshed every 0.5 to 1 s toward a randomized meeting point,
            // and only when that point is more than a unit away.
            if (_nextRepath < Time.time)
            {
                var targetPosition = this.GetMeetingPosition(this._focusedObject, true);
                if (Vector3.Distance(targetPosition, transform.position) > 1)
                    this.MoveTowards(targetPosition, EAIIntentionUrgency.Urgent);
                _nextRepath = Time.time + UnityEngine.Random.Range(0.5f, 1f);
            }
        }
    }

    public bool LOSCheck(Vector3 targetPosition, GameObject target)
    {
        // The ray starts one unit above the creature, reaches up to 500 units on the AILOS layers,
        // and counts only if the first collider hit is on the target object itself.
        var origin = _transform.position;

        return Physics.Raycast(origin + Vector3.up, targetPosition - origin, out var hit, 500f,
                (int)LayerMaskManager.AILOS)
            && hit.collider.gameObject == target;
    }

    public void InitiateAttack(Vector3 directionToPlayer, Vector3 targetPosition)
    {
        if (this._creatureAttackBehavior == null)
        {
            Debug.LogWarning("Attempting to attack but creature has no attack behaviour");
            return; //should be good..
        }

        InvalidateDamageEffect();
        directionToPlayer.y = 0;
        // The direction was normalized before y was zeroed, so its flat length can be under 1
        // (about 0.95 with y 0.3); the arc option turns it by a whole degree from -90 up to 89.
        var offset = this.RandomAttackPositionArc
            ? Quaternion.Euler(0, UnityEngine.Random.Range(-90, 90), 0) * -directionToPlayer
            : -directionToPlayer;


        // The destination lies on the creature's side of the target: with the default
        // AttackDistanceTarget of 1 and a flat direction, one unit short of the target.
        offset = (offset * this.AttackDistanceTarget) + targetPosition;
        if (this.RangedAttacker == false)
        {
            var timeToArrival = this._pathMovement.LeapTowards(offset, EAIIntentionUrgency.Leap, 999f);
            this._creatureAttackBehavior.BeginConstantAttack();
            this._pathMovement.DirectionLock = Quaternion.LookRotation(directionToPlayer.normalized);
            // Windup is the leap time plus AttackArrivalDelay, at least MinimumAttackDelay: a 0.4
            // s leap with the defaults gives max(0.4, 0.7) = 0.7 s.
            this._timeTillAttack = Mathf.Max(timeToArrival + this.AttackArrivalDelay, this.MinimumAttackDelay); //RPC to others
            // Other peers get the target's view id, the leap point, the direction and the server
            // time at which the strike is due.
            this.RPC("AT", uLink.RPCMode.Others, new object[] { 
                _focusedObject.HNetworkView().viewID, 
                offset,
                directionToPlayer,
                (float)(uLink.NetworkTime.serverTime + _timeTillAttack) 
            });
        }
        else
        {
            this._waitingForNewPath = true;
            this.State = EGroundMovementState.RangeAttackSetup;
            // OnRangeFoundPath runs whether or not a path was found, so _waitingForNewPath is
            // always cleared.
            if (!NavMesh.CalculatePath(_transform.position, offset, NavMesh.AllAreas, _pathState))
            {
                OnRangeFoundPath(_pathState);
                return;
            }
            OnRangeFoundPath(_pathState);
        }
    }

    private void OnRangeFoundPath(NavMeshPath path)
    {
        _waitingForNewPath = false;

        if (_focusedObject == null)
            return;

        if (this.gameObject == null)
            return;//Yes, this happens.

        var corners = path.corners;
        // A rejected path leaves the state at RangeAttackSetup and starts no windup.
        if (path.status == NavMeshPathStatus.PathInvalid || corners.Length < 2 || Mathfx.Approx(corners[0], corners[1], 0.1f))
        {
            return;
        }

        // Movement is simulated 0.3 s ahead and then restored, so the path's first corner is where
        // the creature will be when the path takes effect.
        this._pathMovement.BackupState();
        this._pathMovement.UpdateToTime(Time.time + 0.3f);//Simulate up to scheduled time, will generally be in actual time.
        var statePosition = this._pathMovement.GetState().Position;
        this._pathMovement.LoadState();
        corners[0] = statePosition;

        State = EGroundMovementState.AttackChase;

        _pathBuffer.Clear();
        _pathBuffer.AddRange(corners);
        var timeToArrival = this._pathMovement.SetNewPath(_pathBuffer, EAIIntentionUrgency.Leap, Time.time + 0.3f);
        this._timeTillAttack = Mathf.Max(timeToArrival + AttackArrivalDelay, MinimumAttackDelay); //RPC to others
        this.RPC("ATR", uLink.RPCMode.Others, new object[] { _focusedObject.HNetworkView().viewID, 
            corners,
            (float)(uLink.NetworkTime.serverTime + 0.3f),
            (float)(uLink.NetworkTime.serverTime + _timeTillAttack) }); //IMPORTANT: Relay in actual time.
    }

    private void AttemptDamage()
    {
        InvalidateDamageEffect();

        // The strike aims at the locked transform's live position and velocity, or at the
        // creature's own position with no velocity when nothing is locked.
        var lockedLocation = this._pathMovement.TargetLock;
        var attackReply = false;
        if (lockedLocation != null)
        {
            attackReply = this._creatureAttackBehavior.AttackServer(lockedLocation.position, lockedLocation.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity());
        }
        else
        {
            attackReply = this._creatureAttackBehavior.AttackServer(_transform.position, Vector3.zero);
        }

        this._creatureAttackBehavior.EndConstantAttack();
        // A hit makes the creature ready after 0.5 s and arms the sidestep in Update; a miss waits
        // PostAttackDelay, 1 s by default.
        if (attackReply)
        {
            //Attacked successfully, we're going to ready up then continue to harass the player every second.
            _hitSuccess = true;
            this._timeTillReady = 0.5f;
        }
        else
        {
            this._timeTillReady = PostAttackDelay;
        }

        this._pathMovement.TargetLock = null;
        this._pathMovement.DirectionLock = null;
    }

    private void PathCompleted(bool success)
    {
        if (this.gameObject == null)
            return;//Yes, this happens.
        // With LockOnArrival, finishing a path locks movement onto the focused object's transform,
        // which PreAttack and AttemptDamage then aim at.
        if (this.LockOnArrival && _focusedObject != null)
        {
           this._pathMovement.TargetLock = _focusedObject.transform;
        }
        if (State == EGroundMovementState.Fleeing)
        {
            _focusedObject = null;
        }
    }

    public bool MoveTowards(Vector3 targetPosition, EAIIntentionUrgency urgency)
    {
        if (_timeTillAttack > 0)
            return false; //We can't interrupt an attack.

        // Requests ranked below Urgent never replace a path in progress, which CurrentPathNode
        // being 0 or more marks.
        if (_waitingForNewPath || (urgency < EAIIntentionUrgency.Urgent && _pathMovement.CurrentPathNode >= 0))
        {
            return false;
            //Abandon this for now and continue with existing path.
        }

        var position = this._transform.position;
        _waitingForNewPath = true;
        _movementUrgency = urgency;
        if (!TerrainSettingsManager.GetTerrainHeightAtPoint(targetPosition, out float terrainHeight))
        {
            terrainHeight = targetPosition.y;
        }
        // Returns true when NavMesh.CalculatePath succeeded, even if OnFoundPath then rejects a
        // degenerate path.
        if (NavMesh.CalculatePath(position, targetPosition.xz().x0z(terrainHeight), NavMesh.AllAreas, _pathState))
        {
            OnFoundPath(_pathState);
            return true;
        }
        //Looks like there is no path we can take for whatever reason.  Invalidate this path query.
        OnFoundPath(_pathState);//Invalidate single path chewing functions.
        return false;
    }

    public void AttackTarget(GameObject target)
    {
        if (_timeTillAttack > 0 || _timeTillReady > 0)
            return;
        this._focusedObject = target;
        this.State = EGroundMovementState.AttackChase;
    }

    private Vector3 GetMeetingPosition(GameObject target, bool randomize = false, EAIIntentionUrgency speed = EAIIntentionUrgency.Urgent)
    {
        var velocityComponent = target.GetComponentByInterface<IVelocityProvider>();
        var targetVelocity = Vector3.zero;
        if (velocityComponent != null && !velocityComponent.Equals(null))
        {
            targetVelocity = velocityComponent.GetVelocity();
        }
        var targetPosition = target.transform.position;
        var ourPosition = _transform.position;
        var intercept = Mathfx.CalculateInterceptCourse(targetPosition, targetVelocity, ourPosition,
            _pathMovement.CalculateSpeed(speed), LeadMax);
        var magnitude = intercept.magnitude;
        // An intercept 2 units long with the default LeadMax of 0.5 becomes 0.5 units in the same
        // direction.
        if (magnitude > LeadMax)
        {
            intercept = intercept / magnitude * LeadMax;
            magnitude = LeadMax;
        }
        
        // The random flat offset stays inside a circle whose radius is half the length of the
        // target-to-creature vector plus the lead, capped at 5: from 8 units away with no lead the
        // radius is 4.
        var output = targetPosition + intercept + (randomize ? (UnityEngine.Random.insideUnitCircle * Mathf.Min(5f,
            (((ourPosition - targetPosition) + (intercept)).magnitude / 2f))).x0z(0f) : Vector3.zero);
        
        
        return output;
    }

    public void Flee(GameObject fromObject)
    {
        if (this._waitingForNewPath)
            return;
        if (_focusedObject == fromObject && State == EGroundMovementState.Fleeing)
            return;
        if (fromObject == null)
            return;
        this._timeTillReady = 0;
        this._focusedObject = fromObject;
        Vector3 origin = fromObject.transform.position;
        Vector3 ourPosition = this._transform.position;
        TriggerStateServer(EAIStateMessage.Alerted);
        var randomisation = UnityEngine.Random.insideUnitCircle * FleeDistance / 4f;
        // The goal is FleeDistance / 1.5 away from the threat (about 33 units with the default 50)
        // plus a flat random offset of up to FleeDistance / 4, 12.5 units.
        var result = MoveTowards(ourPosition +
            ((ourPosition - origin).normalized * FleeDistance/1.5f) + new Vector3(randomisation.x, 0f, randomisation.y),
            EAIIntentionUrgency.Urgent);
        // When no path is accepted, Update pauses for 2 s and the state becomes MoveClose instead
        // of Fleeing.
        if (!result)
        {
            _timeTillReady = 2;
        }
        State = result ? EGroundMovementState.Fleeing : EGroundMovementState.MoveClose;
    }

    /// <summary>
    /// Stop moving immediately.
    /// </summary>
    public void Stop()
    {
        this._focusedObject = null;
        this.State = EGroundMovementState.Idle;
        this._movementUrgency = EAIIntentionUrgency.Lazy;
    }

    private void OnFoundPath(NavMeshPath path)
    {
        if (this.gameObject == null || this.networkView == null || !this.gameObject.activeInHierarchy)
            return;//Yes, this happens.
        

        _waitingForNewPath = false;
        var corners = path.corners;
        if (path.status == NavMeshPathStatus.PathInvalid || corners.Length < 2 || Mathfx.Approx(corners[0], corners[1], 0.1f))
        {
            return;//Nope.
        }
        TriggerStateServer(EAIStateMessage.Idle);
        //Remove any queued paths that been superseded.
        RemoveRPCsByName("SP");

        // As in OnRangeFoundPath, the first corner becomes the position predicted 0.3 s ahead; the
        // buffered SP RPC uses server time + 0.3 and the owner local time + 0.3, so all peers
        // start together.
        this._pathMovement.BackupState();
        this._pathMovement.UpdateToTime(Time.time + 0.3f);//Simulate up to scheduled time, will generally be in actual time.
        var statePosition = this._pathMovement.GetState().Position;
        this._pathMovement.LoadState();
        corners[0] = statePosition;
        _pathBuffer.Clear();
        _pathBuffer.AddRange(corners);
        //This RPC needs to be handled to ensure firing of timing-based code
        RPC("SP", uLink.RPCMode.OthersBuffered, new object[] { corners , (byte)this._movementUrgency, (float)uLink.NetworkTime.serverTime+0.3f});
        //Enqueue for owner
        _pathMovement.SetNewPath(_pathBuffer, _movementUrgency, Time.time + 0.3f);
    }

    public void OnNetDestroy()
    {
        if (this._pathMovement)
        {
            this._pathMovement.PathCompleted -= PathCompleted;
        }
    }

    public void TriggerStateServer(EAIStateMessage state)
    {
        RPC("A", uLink.RPCMode.Others, new object[] { (byte) state });
    }

    public void ClearAttackState()
    {
        // Zeroing both timers lets Update act next frame and lets MoveTowards and AttackTarget
        // accept orders again.
        _timeTillAttack = 0;
        _timeTillReady = 0;
    }

    public EGroundMovementState State { get; set; }
    public string DebugLog;
}
