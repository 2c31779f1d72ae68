/*
 * Server logic of a SAM site that fires rockets at helicopters. Each FixedUpdate drops a lost
 * target and, when there is none, searches for the nearest visible non-friendly helicopter. It
 * then moves through Dormant, Alert and Attacking, aims at a predicted intercept point and fires
 * volleys while the target is in range and in sight. State and target changes reach proxies by
 * RPC. SlowUpdate clears the line-of-sight cache and refreshes the stake used by the friendly
 * check.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using RootMotion.FinalIK;
using UnityEngine;
using uLink;


[SDKScript]
public class SAMSiteServer : SlowUpdater
{
	/// <summary>
	/// AlertRange bounds targeting and line of sight; AttackRange is the tighter distance required
	/// to fire.
	/// </summary>
	public float AttackRange = 100f,
					AlertRange = 200f,
					AttackDelay = 3f,
					ForgetTargetDelay = 5f,
					LaunchRate = 5f,
					VolleyDelay = 0.2f,
					SwivelSpeed = 1f, PitchSpeed = 1f,
					PredictedAverageVelocity = 120f;

	public int VolleyCount = 2;

	public ExplosionConfiguration ExplosionConfig = new ExplosionConfiguration();

	public Transform SwivelTransform;
	public Transform PitchTransform;

	private float _attackDelayEndTime;
	private float _loseTargetTime;
	private VehicleHelicopter _currentTarget;
	public SAMSiteState State;
	private int _volleyIndex;

	private float _currentSwivel,
					_currentPitch,
					_targetSwivel,
					_targetPitch;

	private float _nextFireTime;

	private RotationLimitHinge _swivelLimit;
	private RotationLimitHinge _pitchLimit;

	public GameObject RocketPrefab;
	private Vector3 _worldPosition;
	public Vector3[] FirePositions;
	private int _nextFirePosition;
	private bool _targetVision;
	private Clan _owningClan;
	private OwnershipStakeServer _totem;

    private Dictionary<VehicleHelicopter, bool> _lineOfSightCache = new Dictionary<VehicleHelicopter, bool>(); 

	public void Awake()
	{
		_swivelLimit = SwivelTransform.gameObject.AddComponent<RotationLimitHinge>();
		_pitchLimit = PitchTransform.gameObject.AddComponent<RotationLimitHinge>();
		_swivelLimit.useLimits = false;
		_swivelLimit.enabled = false;
		_pitchLimit.enabled = false;

		_swivelLimit.min = 0f;
		_swivelLimit.max = 99999;
		_swivelLimit.axis = Vector3.up;

		_pitchLimit.min = -89f;
		_pitchLimit.max = 50f;
		_pitchLimit.axis = Vector3.right;
	}

	public void OnNetInstantiate()
	{
        State = SAMSiteState.Dormant;
        _attackDelayEndTime = -1f;
        _loseTargetTime = -1f;
        _targetSwivel = 0f;
        _targetPitch = 0f;
        _currentSwivel = 0f;
        _currentPitch = 0f;
        _nextFireTime = -1f;
        _nextFirePosition = 0;
        // Starts at 1 so that the first volley, like each later one, holds VolleyCount rockets.
        _volleyIndex = 1;
        _targetVision = false;
        _owningClan = null;
	}

	public override float SlowUpdate(float tickSizes)
	{
        _lineOfSightCache.Clear();
	    _totem = Singleton<ConstructionManager>.Instance.GetOwnerStake(this.transform.position);
		return 1f;
	}

	public void FixedUpdate()
	{
		UpdateAnimation();
		CheckLostTarget();
        if(_currentTarget == null)
            FindNewTarget();

        if (_currentTarget == null)
        {
            // While there is no target, this deadline is pushed forward every tick, so AttackDelay
            // counts from acquisition: a target found at 10 s with AttackDelay 3 is attacked from
            // about 13 s.
            _attackDelayEndTime = Time.time + AttackDelay;
            _targetPitch = 0f;
            _targetSwivel = 0f;
            ChangeState(SAMSiteState.Dormant);
		}
		else if (_attackDelayEndTime < Time.time)
		{
			ChangeState(SAMSiteState.Attacking);
		}
		else
		{
			ChangeState(SAMSiteState.Alert);
		}

		if (State == SAMSiteState.Alert)
		{
			UpdateTargetRotations();
			if (_attackDelayEndTime < Time.time)
			{
				ChangeState(SAMSiteState.Attacking);
			}
		}
		else if (State == SAMSiteState.Attacking && _targetVision)
		{
            UpdateTargetRotations();
            // Firing needs the fire time to have passed and the target to be in sight and within
            // AttackRange. Squared distances avoid a square root.
            if (_nextFireTime < Time.time)
            {
                if ((_currentTarget.transform.position - this.transform.position).sqrMagnitude < AttackRange * AttackRange)
                {
                    FireRocket();
                }
            }
        }
		UpdateAnimation();
	}

	private void FireRocket()
	{
        // A non-null result from the OnSamSiteFire hook cancels the shot without advancing
        // _nextFireTime, so the hook is called again on the next tick.
        if (Interface.CallHook("OnSamSiteFire", this) != null) return;

        var rocketConfig = RocketPrefab.GetComponent<NetworkInstantiateConfig>();

        var firePos = FirePositions[this._nextFirePosition];
        this._nextFirePosition++;
	    this._nextFirePosition %= this.FirePositions.Length;

	    var go = Singleton<HNetworkManager>.Instance.NetInstantiate(rocketConfig, this.PitchTransform.position + (this.PitchTransform.rotation * firePos), this.PitchTransform.rotation);

		// With VolleyCount 2, VolleyDelay 0.2 and LaunchRate 5, index 1 fires and waits 0.2 s,
		// then index 2 fires and waits 5 s, and the index wraps back to 1.
		if (this._volleyIndex == this.VolleyCount)
		{
			this._nextFireTime = Time.time + this.LaunchRate;
			this._volleyIndex = 0;
		}
		else
		{
			this._nextFireTime = Time.time + this.VolleyDelay;
		}
		this._volleyIndex++;

        var rocket = go.GetComponent<BasicRocket>();
	    var explosiveMono = rocket.GetComponent<ExplosiveDynamicServer>();
		explosiveMono.Configuration = this.ExplosionConfig;
		rocket.IgnoreHitsAgainst = this.gameObject;
	}

	private void UpdateTargetRotations()
	{
		var targetPosition = _currentTarget.GetCenterMassPosition();
		var targetVelocity = _currentTarget.GetVelocity();

		// The intercept result is added to the target's centre of mass, so it acts as an offset
		// from that point.
		this._worldPosition = targetPosition + Mathfx.CalculateInterceptCourse(targetPosition, targetVelocity, this.PitchTransform.position, this.PredictedAverageVelocity, 9999f);
	}
	private void UpdateAnimation()
	{
		_currentPitch = _targetPitch;
		_currentSwivel = _targetSwivel;

		if (_currentTarget != null)
		{
			SwivelTransform.LookAt(_worldPosition);
			_swivelLimit.Apply();
			PitchTransform.LookAt(_worldPosition);
			_pitchLimit.Apply();
			Debug.DrawRay(PitchTransform.position, PitchTransform.forward * 5f, Color.red);
		}
		else
		{
			SwivelTransform.localRotation = Quaternion.identity;
			PitchTransform.localRotation = Quaternion.identity;
		}
	}

	private void ChangeState(SAMSiteState state)
	{
		if (state == State)
			return;
		Debug.Log("Changing state to: " + state);
		this.State = state;
		// Not buffered, so a peer that joins later keeps its proxy's initial Dormant state until
		// the next change.
		RPC("ChangeState", uLink.RPCMode.Others, state);
	}

	private void CheckLostTarget()
	{
		if (_currentTarget == null || !_currentTarget.gameObject.activeInHierarchy)
		{
			_currentTarget = null;
			return;
		}
		// A target out of sight is still held until ForgetTargetDelay has passed since it was last
		// seen (5 s by default). Firing stops at once, because _targetVision is cleared.
		if (!CheckLineOfSight(this._currentTarget, AlertRange))
		{
			if (_loseTargetTime < Time.time)
			{
				this._currentTarget = null;
			}
		    this._targetVision = false;
        }
		else
		{
			this._loseTargetTime = Time.time + ForgetTargetDelay;
		    this._targetVision = true;
        }
	}

	private bool CheckLineOfSight(VehicleHelicopter target, float maxRange)
    {
        var targetPos = target.GetCenterMassPosition();
        var dirToTPos = targetPos - this.PitchTransform.position;
        // The range check runs before the cache lookup, so an out-of-range target is rejected even
        // when the cache says visible. The cache is keyed by target only and lasts until the next
        // SlowUpdate.
        if (dirToTPos.sqrMagnitude > maxRange * maxRange)
	        return false;
        {
            bool los;
            if (this._lineOfSightCache.TryGetValue(target, out los))
            {
                return los;
            }
        }
        RaycastHit hit;
	    // The ray must strike something on the given layers, and that hit must belong to the
	    // target helicopter. A ray that hits nothing and a ray blocked by something else both
	    // count as no sight.
	    if (!Physics.Raycast(this.PitchTransform.position, dirToTPos, out hit, maxRange, (int)LayerMaskManager.TerrainAndConstructions | (1 << 29)))
	    {
            this._lineOfSightCache[target] = false;
            return false;
	    }
        var hitheli = hit.transform.GetComponentInAncestors<VehicleHelicopter>();
        if (hitheli != target)
        {
            Debug.DrawRay(this.PitchTransform.position, dirToTPos, Color.red, 0.5f);
            this._lineOfSightCache[target] = false;
            return false;
        }
        else
        {
            Debug.DrawRay(this.PitchTransform.position, dirToTPos, Color.green, 0.5f);
        }
        this._lineOfSightCache[target] = true;
        return true;
    }

    private void FindNewTarget()
    {
        VehicleHelicopter bestTarget = null;
        var lowestDistance = float.MaxValue;
        var enumerator = RefTrackedBehavior<VehicleBase>.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var vehicle = enumerator.Current.Value;
            var heli = vehicle as VehicleHelicopter;
            if (heli == null)
                continue;
            var distance = (heli.transform.position - this.transform.position).sqrMagnitude;
            // Ties still pass, so the last equally near helicopter wins. Skipping farther ones
            // first also spares their raycasts.
            if (distance > lowestDistance)
                continue;
            if (!this.CheckLineOfSight(heli, this.AlertRange))
                continue;

            if (this.CheckFriendly(heli))
                continue;

            bestTarget = heli;
            lowestDistance = distance;
        }

        // This runs only when there is no current target, so the early return happens only when
        // nothing was found. Any new target replaces the buffered ChangeTarget RPC.
        if (bestTarget == this._currentTarget)
            return;

        this._loseTargetTime = Time.time + ForgetTargetDelay;
        this.RemoveRPCsByName("ChangeTarget");
        this.RPC("ChangeTarget", uLink.RPCMode.OthersBuffered, bestTarget == null ? HNetworkViewID.unassigned : bestTarget.networkView.viewID);

        this._currentTarget = bestTarget;
    }

    private bool CheckFriendly(VehicleHelicopter target)
    {
        if (target == null)
            return false;

        try
        {
            var totem = this._totem;
            var passenger = target.DriverSeat.Passenger;
            // A helicopter without a driver counts as friendly and is never chosen. With a driver
            // but no stake here, it is hostile; otherwise the stake's authorization decides, and
            // exceptions also count as hostile.
            if (passenger == null)
                return true;
            if (totem == null)
                return false;
            var view = passenger.HNetworkView();
            var player = view.owner;
            var identity = Singleton<GameManager>.Instance.GetIdentity(player);
            return totem.IsDoorAuthorized(identity, false);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return false;
    }
}
