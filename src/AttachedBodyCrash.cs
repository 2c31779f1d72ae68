/*
 * Keeps a separate rigidbody fixed to the vehicle by a breakable joint while watching, and turns a
 * joint break into a crash for the seat's passenger. StartWatching puts the body back at the local
 * pose recorded in Awake and joints it to the vehicle. StopWatching removes the joint and parks
 * the body far below the scene. Both paths share _dontCrash, so a break is reported at most once.
 */
using UnityEngine;
using System;

[SDKScript]
public class AttachedBodyCrash : HurtMonoBehavior, IVehicleCrash
{
	public bool UsePreProcessing;
	public Rigidbody VehicleRigidbody;
	public Rigidbody AttachedBody;
	public Vector3 AttachedBodyCenterOffset;
	public float BreakForce = 10000f;
	public float BreakTorque = 10000f;

	private Vector3 _attachPoint;
	private Quaternion _attachOrientation;

	public VehiclePassenger ThisSeat;
	private VehicleCrashManager _crashManager;
	private FixedJoint _joint;

	private bool _dontCrash;

	private void Awake()
	{
		_crashManager = GetComponentInParent<VehicleCrashManager>();
		// The pose is read relative to the body's parent at load, and AttachBody later restores it
		// under this transform.
		_attachPoint = AttachedBody.transform.localPosition;
		_attachOrientation = AttachedBody.transform.localRotation;

		JointBreakCallback breakCallback = AttachedBody.gameObject.GetOrAddComponent<JointBreakCallback>();
		breakCallback.OnBreak += OnBreak;
	}

	private void Start()
	{
		StopWatching();
	}

	private void AttachBody()
	{
		//Perform Attach Op

		Transform attachedTransform = AttachedBody.transform;
		// Parenting first lets the stored local pose place the body relative to this object;
		// unparenting afterwards leaves only the joint holding it.
		attachedTransform.SetParent(transform);
		attachedTransform.localPosition = _attachPoint;
		attachedTransform.localRotation = _attachOrientation;

		_joint = AttachedBody.gameObject.AddComponent<FixedJoint>();
		_joint.breakForce = BreakForce;
		_joint.breakTorque = BreakTorque;
		_joint.enablePreprocessing = UsePreProcessing;
		_joint.connectedBody = VehicleRigidbody;

		AttachedBody.transform.SetParent(null);
		AttachedBody.isKinematic = false;

	}

	private void OnValidate()
	{
		if (_joint != null)
		{
			_joint.breakForce = BreakForce;
			_joint.breakTorque = BreakTorque;
			_joint.enablePreprocessing = UsePreProcessing;
		}
	}

	public void StartWatching()
	{
		AttachBody();

		_dontCrash = false;
	}

	public void StopWatching()
	{
		// Returns early when already stopped, including after a break.
		if (_dontCrash)
		{
			return;
		}

		if (_joint != null)
		{
			// If immediate destruction throws, the joint is destroyed at the end of the frame
			// instead.
			try
			{
				DestroyImmediate(_joint);
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format("Couldn't teardown joint during physics callback, doing risky delayed destroy instead\nStacktrace:\n{0}", e.StackTrace));
				Destroy(_joint);
			}
		}
		
		AttachedBody.transform.SetParent(null);
		AttachedBody.isKinematic = true;
		AttachedBody.transform.position = Vector3.up * -8000f;

		_dontCrash = true;
	}

	private void OnBreak()
	{
		if (_dontCrash)
		{
			return;
		}

		_dontCrash = true;
		// The crash velocity is the body's velocity relative to the vehicle at the moment of the
		// break.
		_crashManager.SingleCrash(ThisSeat.Passenger, AttachedBody.velocity - VehicleRigidbody.velocity, false);

		AttachedBody.isKinematic = true;
		AttachedBody.transform.position = Vector3.up * -8000f;
	}

	public Vector3 GetAttachedBodyCenter()
	{
		return AttachedBody.transform.TransformPoint(AttachedBodyCenterOffset);
	}

	public Quaternion GetAttachedBodyRotation()
	{
		return AttachedBody.transform.rotation;
	}
}
