/*
 * Slides the drill motor between its start and contact positions. SetPowered picks the target, and
 * Update moves the local position toward it. Enabling the object snaps the motor back to the
 * start. Machine messages are ignored.
 */
using UnityEngine;

public class RaidDrillTopComponent : HurtMonoBehavior, IClientMachineComponent
{
    private Vector3 _targetMotorPos;

    public float MotorMoveSpeed = 0.1f;
    public Vector3 MotorStartPos = new Vector3(0, 0, -0.6f);
    public Vector3 MotorContactPos = new Vector3(0, 0, -0.4f);
    public Vector3 MotorEndPos = new Vector3(0, 0, 0.0f);

    public void OnEnable()
    {
        _targetMotorPos = MotorStartPos;
        transform.localPosition = MotorStartPos;
    }

    public void SetPowered(bool powered)
    {
        if (powered)
        {
            _targetMotorPos = MotorContactPos;
        }
        else
        {
            _targetMotorPos = MotorStartPos;
        }
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }

    public void Update()
    {
        // The step is MotorMoveSpeed per frame and is not scaled by frame time.
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, _targetMotorPos, MotorMoveSpeed);
    }
}
