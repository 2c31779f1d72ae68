/*
 * Spins a transform about Axis while powered, easing its speed toward RotationSpeed, or toward
 * zero when unpowered. When broken, it stops updating entirely and keeps its current speed for
 * when it is fixed.
 */
using UnityEngine;

public class MachineComponentRotation : HurtMonoBehavior, IClientMachineComponent
{
    public Transform Transform;

    public float RotationSpeed = 1f;

    public float RotationChaseSpeed = 0.05f;

    public Vector3 Axis = new Vector3(1f, 0f, 0f);

    private bool _powered;

    private bool _broken;

    private float _currentSpeed;

    public void Awake()
    {
        if (this.Transform == null)
        {
            // Falls back to this object's transform.
            this.Transform = base.transform;
        }
        this.SetPowered(false);
    }

    public void SetPowered(bool powered)
    {
        this._powered = powered;
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
        switch (message)
        {
            case EMachineMessage.Broken:
                this._broken = true;
                break;
            case EMachineMessage.Fixed:
                this._broken = false;
                break;
        }
    }

    public void Update()
    {
        if (this._broken)
        {
            return;
        }
        float single = Time.deltaTime;
        // Example: a chase speed of 0.05 changes the speed by 0.05 per second, so reaching a speed
        // of 1 from rest takes about 20 seconds.
        float rotationChaseSpeed = this.RotationChaseSpeed * single;
        float rotationSpeed = this.RotationSpeed;
        if (!this._powered)
        {
            rotationSpeed = 0f;
        }
        this._currentSpeed = Mathf.MoveTowards(this._currentSpeed, rotationSpeed, rotationChaseSpeed);
        // Speed is in degrees per second, because Transform.Rotate takes an angle in degrees.
        this.Transform.Rotate(this.Axis, this._currentSpeed * Time.deltaTime);
    }
}
