/*
 * Turns the Light on the same object on and off with machine power; machine messages are ignored.
 */
using UnityEngine;

public class MachineComponentLight : HurtMonoBehavior, IClientMachineComponent
{
    private Light _light;

    public void Awake()
    {
        this._light = base.GetComponent<Light>();
    }

    public void SetPowered(bool powered)
    {
        this._light.enabled = powered;
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }
}
