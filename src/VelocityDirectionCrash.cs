/*
 * Each physics step while enabled, crashes a grounded vehicle that is moving against its facing
 * faster than MinCrashSpeed. Start disables the component, so it runs only between StartWatching
 * and StopWatching.
 */
using UnityEngine;

public class VelocityDirectionCrash : HurtMonoBehavior, IVehicleCrash
{
	public float VelocityDotForwardLimit = -0.5f;
	public float MinCrashSpeed = 10;

	private IVehicleGrounded _vehicleGrounded;
	private VehicleCrashManager _crashManager;

	void Awake()
	{
		this._crashManager = this.GetComponent<VehicleCrashManager>();
		this._vehicleGrounded = this.GetComponent<IVehicleGrounded>();
	}

	void Start()
	{
		this.enabled = false;
	}

	void FixedUpdate()
	{
		if (!this._vehicleGrounded.IsGrounded())
		{
			return;
		}

		Vector3 forward = this._vehicleGrounded.GetTransform().forward;
		Vector3 velocity = this._vehicleGrounded.GetVelocity();
		float normalizedZAxisVelocity = Vector3.Dot(forward, velocity.normalized);
		// The default -0.5 means motion more than 120 degrees off forward; with a MinCrashSpeed of
		// 10, squared speed must exceed 100.
		if (normalizedZAxisVelocity <= this.VelocityDotForwardLimit && velocity.sqrMagnitude > this.MinCrashSpeed*this.MinCrashSpeed)
		{
			this._crashManager.CrashAll(Vector3.zero);
		}
	}

	public void StartWatching()
	{
		this.enabled = true;
	}

	public void StopWatching()
	{
		this.enabled = false;
	}
}
