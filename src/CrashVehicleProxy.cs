/*
 * The remote side of the crash vehicle does nothing with state or animation updates and only
 * reacts to the get-up RPC.
 */
using UnityEngine;
using uLink;

public class CrashVehicleProxy : VehicleProxyBase
{
    public override void ReadStateUpdate(uLink.BitStream stream)
    {

    }

    protected override void UpdateAnimationData()
    {

    }

    [uLink.RPC]
    public void GetUpFromCrash()
    {
        // Picks animation index 8 when the nose points below the horizon and 7 otherwise.
        float forwardDotUp = Vector3.Dot(transform.forward, Vector3.up);
        bool noseDown = forwardDotUp < 0f;
        if (_driverAnimationInputs != null)
        {
            _driverAnimationInputs.SetInt("vehicleindex", ((!noseDown) ? 7 : 8));
        }
    }
}
