/// <summary>
/// Intention to search for something to eat.
/// </summary>
public interface IIntentionFindFood : IAIIntention
{
}
