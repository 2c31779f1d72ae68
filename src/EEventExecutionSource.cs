/// <summary>
/// Five execution sources: standard ticks for proxy, client and server, then two replay modes.
/// </summary>
public enum EEventExecutionSource
{
	StandardTickProxy,
	StandardTickClient,
	StandardTickServer,
	ReplayTickClient,
	ReplayTicksIndependent
}
