/// <summary>
/// Empty script component marked for the SDK, holding no members.
/// </summary>
[SDKScript]
public class VehicleProxyRPCRouter : HurtMonoBehavior
{
}
