/// <summary>
/// Root intention to rest (sleep or idle) when there is nothing more pressing to do.
/// </summary>
public interface IIntentionRest : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
}
