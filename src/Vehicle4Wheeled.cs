/*
 * Four-wheeled ground vehicle in which the rear wheels report drive state and the front wheels
 * steer. Slip, grounding and surface traction are read from the rear pair. RPM is reported
 * separately for each axle, and storage slot indices select individual wheels.
 */
using UnityEngine;


	public class Vehicle4Wheeled : VehicleGroundedPoweredBase
	{
		public CustomWheelCollider WheelFrontLeft;
		public int WheelFrontLeftStorageSlotIndex;
		
		public CustomWheelCollider WheelFrontRight;
		public int WheelFrontRightStorageSlotIndex;
		
		
		public CustomWheelCollider WheelRearLeft;
		public int WheelRearLeftStorageSlotIndex;
		
		public CustomWheelCollider WheelRearRight;
		public int WheelRearRightStorageSlotIndex;


		protected override void Awake()
		{
			base.Awake();
			// Runs after base.Awake and places each wheel's force application point using the
			// center of mass height.
			WheelFrontLeft.CalculateAndSetForceApplicationPoint(_centerOfMass.y, this.transform);
			WheelFrontRight.CalculateAndSetForceApplicationPoint(_centerOfMass.y, this.transform);
			WheelRearLeft.CalculateAndSetForceApplicationPoint(_centerOfMass.y, this.transform);
			WheelRearRight.CalculateAndSetForceApplicationPoint(_centerOfMass.y, this.transform);
		}

		public override CustomWheelCollider GetWheel(int slotIndex)
		{
			// The checks run in this order, so a slot index shared by two wheels returns the
			// earlier one. Unmatched indices give null.
			if (slotIndex == WheelFrontLeftStorageSlotIndex)
				return WheelFrontLeft;
			if (slotIndex == WheelFrontRightStorageSlotIndex)
				return WheelFrontRight;
			if (slotIndex == WheelRearLeftStorageSlotIndex)
				return WheelRearLeft;
			if (slotIndex == WheelRearRightStorageSlotIndex)
				return WheelRearRight;
			return null;
		}

		public override float GetLateralSlip()
		{
			return Mathf.Max(Mathf.Abs(WheelRearLeft.Output.TireSlip.x), Mathf.Abs(WheelRearRight.Output.TireSlip.x));
		}

		public override float GetLongnitudinalSlip()
		{
			return Mathf.Max(Mathf.Abs(WheelRearLeft.Output.TireSlip.z), Mathf.Abs(WheelRearRight.Output.TireSlip.z));
		}

		public override float GetRearRPM()
		{
			// Disabled wheels count as 0, and the reading with the larger magnitude wins with its
			// sign kept, so -300 and 200 give -300.
			float outputLeft = !WheelRearLeft.IsEnabled ? 0.0f : WheelRearLeft.Output.RPM;
			float rpmRight = !WheelRearRight.IsEnabled ? 0.0f : WheelRearRight.Output.RPM;
			return (Mathf.Abs(outputLeft) > Mathf.Abs(rpmRight)) ? outputLeft : rpmRight;
		}

		public override float GetFrontRPM()
		{
			float outputLeft = !WheelFrontLeft.IsEnabled ? 0.0f : WheelFrontLeft.Output.RPM;
			float rpmRight = !WheelFrontRight.IsEnabled ? 0.0f : WheelFrontRight.Output.RPM;
			return (Mathf.Abs(outputLeft) > Mathf.Abs(rpmRight)) ? outputLeft : rpmRight;
		}

		protected override bool IsDriveWheelGrounded()
		{
			return WheelRearLeft.Output.IsGrounded || WheelRearRight.Output.IsGrounded;
		}

		protected override CustomWheelCollider[] GetWheels()
		{
			// A new array is allocated on each call.
			return new[] { WheelFrontLeft, WheelFrontRight, WheelRearLeft, WheelRearRight };
		}
		
		protected override void UpdateSteering(float steerInput, float speed)
		{		
			// The curve gives the maximum angle at this speed, scaled by input: 30 at input -0.5
			// gives -15 degrees on both front wheels.
			float wheelAngle = VehicleConfig.SteeringAngleAtSpeed.Evaluate(speed) * steerInput;	

			WheelFrontLeft.transform.localEulerAngles = new Vector3(0f, wheelAngle, 0f);
			WheelFrontRight.transform.localEulerAngles = new Vector3(0f, wheelAngle, 0f);
		}
		
		protected override float GetMaterialTractionModifier()
		{
			// Ungrounded wheels add nothing, but the sum is still halved, so one grounded wheel
			// with modifier 1 yields 0.5.
			float modifier = 0f;
			if (WheelRearLeft.Output.IsGrounded)
				modifier += GetTractionModifierForMaterial(WheelRearLeft.Output.SurfaceMaterial);
			if (WheelRearRight.Output.IsGrounded)
				modifier += GetTractionModifierForMaterial(WheelRearRight.Output.SurfaceMaterial);
			return modifier / 2f;
		}
	}
