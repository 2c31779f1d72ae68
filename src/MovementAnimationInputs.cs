/*
 * Each frame, feeds the animator a grounded flag, a speed, and a signed angle between horizontal
 * velocity and the facing direction. Changes in speed and angle are capped per second, so the
 * blend parameters move gradually. Large angle changes are the exception and are applied at once.
 */
using UnityEngine;

public class MovementAnimationInputs : HurtMonoBehavior
{
    public Animator           Animator;
    public Vector3            CurrentVelocity;
    public Vector3            CurrentDirection;
    public bool               IsGrounded;
    public bool               IsDead;
    /// <summary>
    /// Caps are per second and get multiplied by Time.deltaTime. At 60 fps, 15 lets speed rise by
    /// at most 0.25 per frame and 10 lets it fall by about 0.17.
    /// </summary>
    public float              MaxIncreaseSpeedChangeSpeed = 15.0f;
    public float              MaxDecreaseSpeedChangeSpeed = 10.0f;
    public float              MaxResetAngleSpeed = 100.0f;

    float _lastSpeed;
    float _lastAngle;



    // Use this for initialization
    void Start()
    {
        this._lastSpeed = 0.0f;
    }



    void StatsOnEventPublished(EntityEventData eventData)
    {
    }



    // Update is called once per frame
    void Update()
    {
        this.Animator.SetBool("Grounded", this.IsGrounded);

        Vector3 direction = this.CurrentDirection;
        direction.y = 0.0f;
        direction.Normalize();

        if (direction == Vector3.zero)
        {
            this.Animator.SetFloat("Direction", 0);
            this.Animator.SetFloat("Speed", 0);
        }

        Vector3 velocity = this.CurrentVelocity;
        velocity.y = 0.0f;

        float    currentSpeed = 0.0f;
        float    direcAngle = 0.0f;
        float    targetAngle = 0.0f;
        // Angles and speed stay zero unless there is horizontal velocity; any exception from the
        // rotation math also falls back to zero speed.
        if (velocity != Vector3.zero)
        {
            try
            {
                Quaternion test = Quaternion.LookRotation(direction);
                direcAngle = test.eulerAngles.y;

                Quaternion target = Quaternion.LookRotation(velocity);
                targetAngle = target.eulerAngles.y;

                currentSpeed = velocity.magnitude;
                currentSpeed = !float.IsNaN(currentSpeed) ? currentSpeed : 0.0f;
            }
            catch
            {
                currentSpeed = 0;
            }
        }

        // Wraps velocity yaw minus facing yaw into -180 to 180. Example: velocity 350 and facing
        // 10 give 340, which wraps to -20.
        float    newAngle = targetAngle - direcAngle;
        if(newAngle < -180.0f){
          newAngle += 360.0f;
        } else if(newAngle > 180.0f){
          newAngle -= 360.0f;
        } 

        float    speedDif = Mathf.Clamp(currentSpeed - this._lastSpeed, -this.MaxDecreaseSpeedChangeSpeed * Time.deltaTime, this.MaxIncreaseSpeedChangeSpeed * Time.deltaTime);
        float    angleDif = Mathf.Clamp(newAngle - this._lastAngle, -this.MaxResetAngleSpeed * Time.deltaTime, this.MaxResetAngleSpeed * Time.deltaTime);

        currentSpeed = this._lastSpeed + speedDif;
        this._lastSpeed = currentSpeed;

        // A target under 100 degrees moves toward the last angle at most MaxResetAngleSpeed per
        // second. At 100 degrees or more, mostly backward motion, the value jumps straight to the
        // new angle.
        if (System.Math.Abs(newAngle) < 100.0f)
        {
            newAngle = this._lastAngle + angleDif;
        }

        this._lastAngle = newAngle;
        this.Animator.SetFloat("Direction", newAngle);
        this.Animator.SetFloat("Speed", currentSpeed);
    }
}
