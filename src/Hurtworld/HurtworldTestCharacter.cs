/*
 * A character motor that advances one fixed tick per Simulate call. Each tick it turns the aim
 * vector into rotation caches, applies ground friction, accelerates toward the input direction and
 * handles crouch and jump. It then moves through CharacterControllerSlow and folds the vertical
 * velocity change into crouch values. Flags in State carry over between ticks, so friction and
 * acceleration read the grounded result of the previous Move. The caller fills InputControls
 * before each tick, and Awake creates a default Config when none is assigned.
 */
using System;
using Hurtworld;
using UnityEngine;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Hurtworld
{
    [SDKScript(true)]
    [RequireComponent(typeof (CharacterControllerSlow))]
    public class HurtworldTestCharacter : MonoBehaviour {
        public CharacterMotorConfiguration Config;
        public CharMotorRewindDependantState State = new CharMotorRewindDependantState();
        public float RunSpeed = 4.5f;

        private Transform _transform;

        public InputControls InputControls;
        private Vector3 _currentVelocity;
        private Vector3 _movingVector;

        [NonSerialized]
        public Quaternion RootRotationXCache;
        [NonSerialized] 
        public Vector3 AimRotationEulerCache;
        [NonSerialized] 
        public Quaternion RotationToAimDirectionCache;
        [NonSerialized]
        public Vector3 ClampedLookDirectionEuler;

        #region Init
        private CharacterControllerSlow _controller;

        public void Awake()
        {
            this._transform = transform;
            this._controller = GetComponent<CharacterControllerSlow>();

            if (Config == null)
            {
                Config = ScriptableObject.CreateInstance<CharacterMotorConfiguration>();
            }
        }

        #endregion
        #region First physics pass

        public void Simulate(float time)
        {
            State.LastSimulationPosition = _transform.position;

            // LookRotation needs a non-zero direction, so an unset aim falls back to facing
            // forward.
            if (this.InputControls.DirectionVector == Vector3.zero)
            {
                this.InputControls.DirectionVector = Vector3.forward;
            }

            // Sets the controller to the standing or crouching height before movement, so Move
            // uses the height that matches the crouch state carried over.
            this.VerifyControllerHeight();

            UpdateInputDirectionSim();
            ApplyFriction(time);

            UpdateVelocity(time, this.RootRotationXCache);
            UpdateVertical(true);

            ResetCollideFlags();

            State.PreMoveVelocity = _currentVelocity;
            _currentVelocity = _controller.Move(_currentVelocity, time, out State.IsGrounded, out State.GroundNormal, true);

            // A landing that cancels downward speed gives a positive y change. That change is
            // scaled by FallImpactMultiplier and, when airborne, offset by this tick's gravity,
            // then subtracted from CrouchVelocity.
            float integratedVertVel = (_currentVelocity - State.PreMoveVelocity).y * Config.FallImpactMultiplier + (State.IsGrounded?0:Config.GravityVector.y * time); ;
            State.CrouchVelocity -= integratedVertVel;

            this.IntegrateSprings(time);
        }

        private void UpdateInputDirectionSim()
        {
            this.UpdateInputDirection(ref this.InputControls.DirectionVector);
        }

        private void ResetCollideFlags()
        {
            State.GroundNormal = Vector3.zero;
            State.IsGrounded = false;
        }

        public void IntegrateSprings(float time)
        {
            this.State.CrouchHeight = (this.State.IsCrouching ? 0 : 1);

            // SprintAmount moves by time/0.2 per tick, toward 1 while sprinting and toward 0
            // otherwise, so a full change takes 0.2 s. At 0.05 s per tick each tick moves it 0.25.
            State.SprintAmount = Mathf.Clamp01(State.SprintAmount + (State.IsSprinting ? 1 : -1) * time / 0.2f);
        }

        private void UpdateVertical(bool allowJump)
        {
            if (State.TicksSinceJump < 255)
            {
                this.State.TicksSinceJump++;
            }

            bool oldCrouchState = State.IsCrouching;

            // Holding Crouch sets IsCrouching in both branches, since the value being ORed or
            // assigned is true here.
            if (InputControls.Crouch)
            {
                if (Config.CrouchToggle)
                {
                    State.IsCrouching |= InputControls.Crouch;
                }
                else
                {
                    State.IsCrouching = InputControls.Crouch;
                }
            }

            // Jump, or Crouch while already crouched, tries to stand up. Standing only happens
            // when CanStandUp reports room for the standing height, and a Jump pressed while
            // crouched never jumps.
            if (InputControls.Jump || (InputControls.Crouch && oldCrouchState))
            {
                if (State.IsCrouching)
                {
                    if (_controller.CanStandUp(Config.StandingCharacterControllerHeight))
                    {
                        State.IsCrouching = false;
                    }
                }
                else
                {
                    if (!allowJump)
                    {
                        return;
                    }

                    if (InputControls.Jump && State.IsGrounded)
                    {
                        // Vertical speed within ±5 is clamped to 0..4 before the impulse: -2
                        // becomes 0 and 4.5 becomes 4, while -6 passes unchanged.
                        float y = _currentVelocity.y;
                        if (Mathf.Abs(y) < 5)
                        {
                            y = Mathf.Clamp(y, 0, 4);
                        }
                        _currentVelocity.y = y;
                        _currentVelocity += Config.JumpImpulseVector;
                        State.IsGrounded = false;
                        State.TicksSinceJump = 0;
                    }
                }
            }

        }

        private void VerifyControllerHeight()
        {
            //verify that the current controller height is where it should be.
            float currControllerHeight = !State.IsCrouching
                ? Config.StandingCharacterControllerHeight
                : Config.CrouchingCharacterControllerHeight;

            if (!Mathf.Approximately(_controller.CurrentHeight, currControllerHeight))
            {
                _controller.SetHeight(currControllerHeight);
            }
        }

        private void UpdateVelocity(float time, Quaternion xRotationToAim)
        {
            InputControls input = this.InputControls;
            // x is right minus left and z is forward minus back, so opposite keys cancel to 0.
            _movingVector = new Vector3(IntFromBool(input.StrafeLeft) * -1 + IntFromBool(input.StrafeRight), 0, IntFromBool(input.Backward) * -1 + IntFromBool(input.Forward));
            float speedOffset = GetSpeedOffset();

            // While sprinting, strafe input is cut to 1/3.5 before normalizing, so forward plus
            // strafe heads mostly forward, from (0.29, 0, 1).
            if (State.IsSprinting)
            {
                _movingVector.x = _movingVector.x/3.5f;
            }

            // On the ground, the yaw-rotated direction is tilted from up onto the ground normal so
            // movement follows slopes. No keys gives a zero vector, which adds no velocity.
            if (State.IsGrounded)
            {
                _movingVector = Quaternion.FromToRotation(Vector3.up, State.GroundNormal) * (xRotationToAim * _movingVector.normalized);
            }
            else
            {
                _movingVector = xRotationToAim * _movingVector.normalized;
            }

            float accelVal = !State.IsGrounded ? Config.AirAccel : Config.GroundAccel;
            //use our modified form of accel, using a target speed."
            _currentVelocity = Accelerate(_movingVector, RunSpeed * speedOffset, _currentVelocity, accelVal, time);

            if (!State.IsGrounded)
            {
                _currentVelocity += Config.GravityVector * time;
            }
        }

        /// <summary>
        /// Adds speed only along targetDirection and only up to targetSpeed. Each tick gains
        /// accel*time*targetSpeed, capped at the shortfall: with a target of 4.5, a current 4,
        /// accel 10 and time 0.05, the gain is 2.25, capped to 0.5.
        /// </summary>
        private Vector3 Accelerate(Vector3 targetDirection, float targetSpeed, Vector3 currentVelocity, float accel, float time)
        {
            float currentSpeed = Vector3.Dot(currentVelocity, targetDirection);
            float addSpeed = targetSpeed - currentSpeed;

            if (addSpeed <= 0)
            {
                return currentVelocity;
            }

            float accelSpeed = accel * time * targetSpeed;

            if (accelSpeed > addSpeed)
            {
                accelSpeed = addSpeed;
            }

            return (currentVelocity + accelSpeed * targetDirection);
        }

        private void ApplyFriction(float time)
        {
            // Friction applies only when the previous Move left the character grounded.
            if (!State.IsGrounded)
            {
                return;
            }

            Vector3 vel = _currentVelocity;

            if (State.IsGrounded)
            {
                vel.y = 0;
            }
            float speed = vel.magnitude;

            // Horizontal speed under 0.1 snaps x and z to zero but keeps y.
            if (speed < 0.1)
            {
                _currentVelocity.x = 0;
                _currentVelocity.z = 0;
                return;
            }

            float drop = 0;
            if (State.IsGrounded)
            {
                // Speeds below StopSpeed count as StopSpeed, so slow movement still stops quickly.
                // The multiplier is 1 while crouching and 2 - CrouchHeight otherwise.
                float control = (speed < Config.StopSpeed) ? Config.StopSpeed : speed;
                drop += control * Config.GroundFriction * time * (State.IsCrouching ? 1 : (2.0f - State.CrouchHeight));
            }

            float newSpeed = speed - drop;

            if (newSpeed < 0)
            {
                newSpeed = 0;
            }

            // The whole velocity, vertical included, is scaled: with speed 4, StopSpeed 2,
            // friction 6 and time 0.05, the drop is 1.2 and the velocity scales by 0.7.
            newSpeed /= speed;

            _currentVelocity *= newSpeed;
        }

        /// <summary>
        /// Starts from 1 and takes the smallest of the airborne, crouch and backpedal multipliers.
        /// Grounded sprint input, or an ongoing sprint, replaces that with SprintSpeed only while
        /// Forward is held without crouch or Backward. Otherwise IsSprinting is cleared, and
        /// UpdateVelocity reads that flag next.
        /// </summary>
        private float GetSpeedOffset()
        {
            float ret = 1;
            if (!State.IsGrounded)
            {
                ret = Mathf.Min(Config.AirSpeedModifier, ret);
            }

            if (State.IsCrouching)
            {
                ret = Mathf.Min(Config.CrouchSpeed, ret);
            }

            if (InputControls.Backward)
            {
                ret = Mathf.Min(Config.BackpedalSpeedMultiplier, ret);
            }

            if (State.IsGrounded && (this.InputControls.SprintTrigger || State.IsSprinting || this.InputControls.Sprint))
            {
                if (InputControls.Forward && !State.IsCrouching && !InputControls.Backward)
                {
                    ret = Config.SprintSpeed;
                    State.IsSprinting = true;
                }
                else
                {
                    State.IsSprinting = false;
                }
            }
            else
            {
                State.IsSprinting = false;
            }

            return ret;
        }

        private int IntFromBool(bool val)
        {
            return val ? 1 : 0;
        }
        #endregion
        #region Both

        /// <summary>
        /// Builds the aim rotation, keeps its Euler angles and derives a yaw-only rotation about
        /// up. The clamped copy equals the raw angles.
        /// </summary>
        public void UpdateInputDirection(ref Vector3 mouseDirection)
        {
            Quaternion rotation = Quaternion.LookRotation(mouseDirection);
            this.RotationToAimDirectionCache = rotation;
            this.AimRotationEulerCache = this.RotationToAimDirectionCache.eulerAngles;
            this.RootRotationXCache = Quaternion.AngleAxis(this.AimRotationEulerCache.y, Vector3.up);
            this.ClampedLookDirectionEuler = this.AimRotationEulerCache;
        }
        #endregion
    }
}
