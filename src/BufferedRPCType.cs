/// <summary>
/// Source ids for buffered RPC stream leases (BitStreamPool.GetBufferedRPCLease), one per kind of
/// buffered call.
/// </summary>
public static class BufferedRPCType
{
	public const int Equip_Item = 1;
	public const int Equip_ItemBlackboardSync = 2;
}
