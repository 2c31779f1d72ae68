/// <summary>
/// Intention to wander about without a particular goal.
/// </summary>
public interface IIntentionWander : IAIIntention
{
}
