/*
 * Slides this object's local position between the unpowered and powered positions according to
 * power state.
 */
using UnityEngine;

public class MachineComponentSimpleMove : HurtMonoBehavior, IClientMachineComponent
{
    public float MoveSpeed = 0.1f;

    public Vector3 UnpoweredPosition = new Vector3(0f, 0f, -0.6f);

    public Vector3 PoweredPosition = new Vector3(0f, 0f, -0.4f);

    private Vector3 _targetMotorPos;

    public void OnEnable()
    {
        this._targetMotorPos = this.UnpoweredPosition;
        // Snaps to the rest position on enable instead of moving there from an earlier position.
        base.transform.localPosition = this.UnpoweredPosition;
    }

    public void SetPowered(bool powered)
    {
        if (powered)
        {
            this._targetMotorPos = this.PoweredPosition;
        }
        else
        {
            this._targetMotorPos = this.UnpoweredPosition;
        }
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }

    public void Update()
    {
        // MoveSpeed is applied per frame, without Time.deltaTime.
        base.transform.localPosition = Vector3.MoveTowards(base.transform.localPosition, this._targetMotorPos, this.MoveSpeed);
    }
}
