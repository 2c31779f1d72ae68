/*
 * Vehicle proxy that, after the base world-item proxy update, has its EquippedHandlerProxy, if one
 * exists, check pending inits every frame.
 */
using UnityEngine;

public class NetworkEntityManagerVehicleProxy : NetworkEntityManagerWorldItemProxy
{
    private EquippedHandlerProxy _equip;

    public override void Awake()
    {
        base.Awake();
        _equip = GetComponent<EquippedHandlerProxy>();
    }

    public override void Update()
    {
        base.Update();

        if (_equip != null)
        {
            _equip.CheckPendingInits();
        }
    }
}
