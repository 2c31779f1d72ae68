/// <summary>
/// What an RPC mode asks for, read from its name: the *Buffered modes and Auth (the game's
/// authorised-group state, sent on buffered leases) are buffered for late joiners, Server, All*
/// and Auth also run on the server, and the *ExceptOwner modes skip the owner.
/// </summary>
public static class RPCModeExtensions
{
	public static bool IsBuffered(this uLink.RPCMode mode)
	{
		return mode == uLink.RPCMode.OthersBuffered
			|| mode == uLink.RPCMode.AllBuffered
			|| mode == uLink.RPCMode.OthersExceptOwnerBuffered
			|| mode == uLink.RPCMode.Auth;
	}

	public static bool IncludesServer(this uLink.RPCMode mode)
	{
		return mode == uLink.RPCMode.Server
			|| mode == uLink.RPCMode.All
			|| mode == uLink.RPCMode.AllBuffered
			|| mode == uLink.RPCMode.AllExceptOwner
			|| mode == uLink.RPCMode.Auth;
	}

	public static bool ExcludesOwner(this uLink.RPCMode mode)
	{
		return mode == uLink.RPCMode.OthersExceptOwner
			|| mode == uLink.RPCMode.OthersExceptOwnerBuffered
			|| mode == uLink.RPCMode.AllExceptOwner;
	}
}
