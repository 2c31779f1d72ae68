/*
 * Client-side counterpart of the territory marker. It holds the last point count the server pushed
 * and forwards claim requests to the server's ClaimPoints RPC.
 */
using UnityEngine;
using uLink;

[SDKScriptAttribute( Full = true )]
public class TerritoryControlMarkerProxy : HurtMonoBehavior {
	public int PVPPointsAccum;

	public void ClaimPoints() {
		RPC( "ClaimPoints", uLink.RPCMode.Server );
	}

	[RPC]
	public void UpdatePointAccum( short points ) {
		PVPPointsAccum = points;
	}
}
