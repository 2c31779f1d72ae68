/*
 * Server side of a networked rigidbody. Each Tick decides whether the body is moving, which flags
 * a proxy update, or has come to rest, which flags a rest update. It then snapshots the transform
 * for the Write methods, and each Write clears its flags. A body counts as resting when physics
 * sleeps it or when it has stayed within small position and angle tolerances for over 4 s.
 */
using UnityEngine;

public class NetMovementRigidBodyServer : NetworkEntityComponentBase
{
	[System.NonSerialized]
	public bool NeedsProxyUpdate;

	[System.NonSerialized]
	public bool NeedsRestUpdate;

	public bool ForceReRest;

	public bool IsKinematicOnStart;

	public bool DestroyIfOutOfBounds = true;

	private Rigidbody _rigidbody;

	private Transform _transform;

	private bool _sleeping;

	/// <summary>
	/// Set by SetState so NetworkStart keeps the applied kinematic setting; OnDisable clears it.
	/// </summary>
	private bool _kinematicSet;

	/// <summary>
	/// Serves as both the stillness reference in CheckSleeping and the position sent by both Write
	/// methods.
	/// </summary>
	private Vector3 _lastUpdatePosition;

	private float _positionStampTime;

	private float _restStampTime;

	private Quaternion _lastUpdateRotation;

	public Rigidbody Rigidbody => _rigidbody;

	public void Awake()
	{
		_transform = base.transform;
		_rigidbody = base.gameObject.GetOrAddComponent<Rigidbody>();
	}

	protected override void NetworkStart()
	{
		_sleeping = false;
		NeedsProxyUpdate = false;
		NeedsRestUpdate = false;
		_lastUpdatePosition = _transform.position;
		_lastUpdateRotation = _transform.rotation;
		_positionStampTime = Time.time;
		base.NetworkStart();
		if (!_kinematicSet)
		{
			_rigidbody.isKinematic = IsKinematicOnStart;
		}
	}

	/// <summary>
	/// Call before NetworkStart so IsKinematicOnStart does not overwrite the applied state.
	/// </summary>
	public void SetState(RigidbodyState state)
	{
		_kinematicSet = true;
		state.Apply(_rigidbody);
	}

	public void WriteProxyUpdate(uLink.BitStream stream)
	{
		stream.WriteVector3(_lastUpdatePosition);
		stream.WriteQuaternion(_lastUpdateRotation);
		NeedsProxyUpdate = false;
	}

	/// <summary>
	/// Also clears NeedsProxyUpdate, because this message carries the same pose.
	/// </summary>
	public void WriteRestUpdate(uLink.BitStream stream)
	{
		stream.WriteVector3(_lastUpdatePosition);
		stream.WriteQuaternion(_lastUpdateRotation);
		NeedsRestUpdate = false;
		NeedsProxyUpdate = false;
	}

	/// <summary>
	/// Entering rest sends one rest update; ForceReRest resends it every 20 s while resting.
	/// </summary>
	public void Tick(float tickSize)
	{
		if (CheckSleeping())
		{
			if (!_sleeping)
			{
				NeedsRestUpdate = true;
				_sleeping = true;
				_restStampTime = Time.time;
			}
			else if (ForceReRest && Time.time - _restStampTime > 20f)
			{
				NeedsRestUpdate = true;
				_restStampTime = Time.time;
			}
		}
		else
		{
			if (_sleeping)
			{
				_sleeping = false;
			}
			// While the body moves, a proxy update is requested every tick.
			NeedsProxyUpdate = true;
		}
		if (NeedsProxyUpdate || NeedsRestUpdate)
		{
			_lastUpdatePosition = _transform.position;
			_lastUpdateRotation = _transform.rotation;
		}
	}

	/// <summary>
	/// Example: a move of 0.05 units (squared 0.0025, under 0.003) with under 2° of turn counts as
	/// still. Any larger change resets the reference position and the 4 s timer. Objects whose
	/// height falls below -3000 or rises above 10000 are net-destroyed.
	/// </summary>
	public bool CheckSleeping()
	{
		if (_rigidbody.IsSleeping())
		{
			return true;
		}
		if (Quaternion.Angle(_lastUpdateRotation, _transform.rotation) < 2f && Vector3.SqrMagnitude(_transform.position - _lastUpdatePosition) < 0.003f)
		{
			if (Time.time - _positionStampTime > 4f)
			{
				return true;
			}
		}
		else
		{
			_lastUpdatePosition = _transform.position;
			_positionStampTime = Time.time;
		}
		if (DestroyIfOutOfBounds && (_lastUpdatePosition.y < -3000f || _lastUpdatePosition.y > 10000f))
		{
			Debug.Log("Object out of bounds, destroying " + base.name);
			Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
		}
		return false;
	}

	public void OnDisable()
	{
		_kinematicSet = false;
	}
}
