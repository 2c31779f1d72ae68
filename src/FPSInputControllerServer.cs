/*
 * Sends RPCResetViewAngle to the owning client, so its input controller resets its view to the
 * given rotation.
 */
using uLink;
using UnityEngine;

public class FPSInputControllerServer : HurtMonoBehavior
{


    public FPSInputControllerServer()
    {

    }

    public void ResetViewAngleServer(Quaternion rotataion)
    {
        base.RPC("RPCResetViewAngle", uLink.RPCMode.Owner, new object[]
		{
			rotataion
		});
        
    }
}
