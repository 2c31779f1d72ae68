/// <summary>
/// Root intention to keep the creature fed.
/// </summary>
public interface IIntentionMaintainNutrition : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
}
