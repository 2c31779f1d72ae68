/*
 * Replays the server's ground AI on clients. SP, AT and ATR hand paths and leaps to the client
 * waypoint mover, turning server time stamps into offsets from local Time.time, and A sets resting
 * and alert animation inputs. Update counts down a readiness wait, then the attack countdown,
 * whose expiry plays the client attack and clears the movement locks. A target lock received with
 * an attack is held in _pendingLock and applied only when the current path completes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AIGroundMovementClient : NetworkEntityComponentBase
{
    private ICreatureAnimationInputs _animationInputs;

    private NetMovementDeterministicWaypointClient _pathMovement;

    /// <summary>
    /// Seconds until the client attack plays, derived from the server's attack time.
    /// </summary>
    private float _timeTillAttack;

    private ICreatureAttackBehavior _attackBehavior;

    private Transform _transform;

    private float _timeTillReady;

    public float AttackArrivalDelay;

    public bool LockOnArrival;

    /// <summary>
    /// Target transform to lock onto once the current path completes, set only when LockOnArrival
    /// is on.
    /// </summary>
    private Transform _pendingLock;

    public void Awake()
    {
        _animationInputs = gameObject.GetComponentByInterface<ICreatureAnimationInputs>();
        _pathMovement = GetComponent<NetMovementDeterministicWaypointClient>();
        _attackBehavior = gameObject.GetComponentByInterface<ICreatureAttackBehavior>();
        _transform = transform;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        _pathMovement.PathCompleted += PathCompleted;
        _timeTillReady = 0f;
		_timeTillAttack = 0f;
		_pendingLock = null;
    }

    /// <summary>
    /// A value of -1 cancels a pending attack without letting it fire, and 10 s of readiness blocks
    /// Update and A.
    /// </summary>
    public void OnDead()
    {
        _timeTillAttack = -1f;
        _timeTillReady = 10f;
    }

    public void Update()
    {
        if (_timeTillReady > 0f)
        {
            _timeTillReady -= Time.deltaTime;
            return;
        }
		if (_timeTillAttack > 0f)
		{
			_timeTillAttack -= Time.deltaTime;
			// Fires once, in the frame the countdown crosses zero. With no lock, it aims 2 units
			// ahead of the creature and 1 unit up.
			if (_timeTillAttack <= 0f)
			{
                var position = _transform.position;
                var targetLock = _pathMovement.TargetLock;
				if (targetLock != null)
				{
                    _attackBehavior.AttackClient(targetLock.position, targetLock.gameObject.GetComponentByInterface<IVelocityProvider>().GetVelocity());
				}
				else
				{
                    _attackBehavior.AttackClient(position + _transform.forward * 2f + Vector3.up);
				}
				_timeTillReady = 1f;
				_pathMovement.TargetLock = null;
				_pathMovement.DirectionLock = null;
			}
		}
    }

    /// <summary>
    /// The server ignores its own RPC. startTime is server time, so subtracting the current network
    /// time gives the local delay. Example: startTime 100.3 and network time 100.1 start the path
    /// 0.2 s after the current Time.time.
    /// </summary>
    [uLink.RPC]
    public void SP(Vector3[] items, byte urgency, float startTime)
    {
        if (uLink.Network.isServer)
        {
            return;
        }
        var path = new List<Vector3>(items);
		float startDelay = startTime - GetNetworkTime();
		_pathMovement.SetNewPath(path, (EAIIntentionUrgency)urgency, Time.time + startDelay);
    }

	/// <summary>
	/// Logs how far the path's first corner is from the mover's predicted position at startTime,
	/// restoring the mover state afterwards.
	/// </summary>
	private void CheckPath(Vector3[] items, float startTime)
	{
		_pathMovement.BackupState();
		_pathMovement.UpdateToTime(startTime);
		Debug.Log("Expected position: " + items[0] + " Actual: " + _pathMovement.GetState().Position + " delta " + (items[0] - _pathMovement.GetState().Position).magnitude.ToString("F"));
		_pathMovement.LoadState();
	}


    [uLink.RPC]
    public void A(byte message)
    {
        // Ignored on the server and while an attack or readiness wait is pending, so attack
        // animations are not interrupted.
        if (uLink.Network.isServer || _timeTillAttack > 0f || _timeTillReady > 0f)
        {
            return;
        }
        switch ((EAIStateMessage)message)
        {
        case EAIStateMessage.Alerted:
            _animationInputs.SetResting(false);
            _animationInputs.SetTrigger("Alert");
            break;
        case EAIStateMessage.Eating:
            _animationInputs.SetResting(true);
            break;
        case global::EAIStateMessage.Idle:
            _animationInputs.SetResting(false);
            break;
        }
    }

    /// <summary>
    /// Ignored when the target view is unknown. The leap is timed to arrive AttackArrivalDelay
    /// before the hit, matching the server's arrival-plus-delay schedule.
    /// </summary>
    [uLink.RPC]
    public void AT(HNetworkViewID viewId, Vector3 stopPoint, Vector3 targetVector, float time)
    {
        var hNetworkView = HNetworkManager.Instance.FindView(viewId);
        if (hNetworkView == null)
        {
            return;
        }
		_timeTillAttack = time - GetNetworkTime();
		if (LockOnArrival)
		{
			_pendingLock = hNetworkView.transform;
		}
		_animationInputs.AttackAtTime(Time.time + _timeTillAttack);
		_pathMovement.LeapTowards(stopPoint, EAIIntentionUrgency.Leap, Time.time + _timeTillAttack - AttackArrivalDelay);
		_pathMovement.DirectionLock = new Quaternion?(Quaternion.LookRotation(targetVector.normalized));
		_attackBehavior.BeginConstantAttack();
		_animationInputs.ClearResting();
	}

	public float GetNetworkTime()
	{
		return (float)uLink.NetworkTime.serverTime;
	}


    /// <summary>
    /// Ranged counterpart of AT. It converts both the path start and the hit time from server time
    /// to local delays.
    /// </summary>
    [uLink.RPC]
    public void ATR(HNetworkViewID viewId, Vector3[] path, float pathStartTime, float timeTillAttack)
    {
        var hNetworkView = HNetworkManager.Instance.FindView(viewId);
        if (hNetworkView == null)
        {
            return;
        }
		_timeTillAttack = timeTillAttack - GetNetworkTime();
		var startDelay = pathStartTime - GetNetworkTime();
		if (LockOnArrival)
		{
			_pendingLock = hNetworkView.transform;
		}
		_animationInputs.AttackAtTime(Time.time + _timeTillAttack);
		_pathMovement.SetNewPath(path.ToList(), EAIIntentionUrgency.Leap, Time.time + startDelay);
		_animationInputs.ClearResting();
    }

    /// <summary>
    /// Applies any pending lock, then ends the constant attack begun by AT.
    /// </summary>
    private void PathCompleted(bool success)
    {
        if (gameObject == null)
        {
            return;
        }
        if (_pendingLock != null)
        {
            _pathMovement.TargetLock = _pendingLock;
            _pendingLock = null;
        }
		if (_attackBehavior != null)
		{
			_attackBehavior.EndConstantAttack();
		}
    }

    public void OnDestroy()
    {
        if ((bool)_pathMovement)
        {
            _pathMovement.PathCompleted -= PathCompleted;
        }
    }
}
