/// <summary>
/// Item notified of an impact through an ImpactDataContext.
/// </summary>
public interface IItemNotifyImpact
{
	void NotifyImpact(ImpactDataContext context);
}
