/// <summary>
/// Base for impact handlers; each hook does nothing unless a subclass overrides it.
/// </summary>
[SDKScript]
public abstract class BaseImpactBehavior
{
	public virtual void ImpactServer(ImpactDataContext context)
	{
	}

	public virtual void ImpactClient(ImpactDataContext context)
	{
	}
}
