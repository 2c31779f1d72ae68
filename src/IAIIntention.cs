/// <summary>
/// AI intention contract: initialize with an entity, think with a delta time returning a think
/// speed, and report status and leaf intention.
/// </summary>
public interface IAIIntention
{
    EAIActionStatus GetStatus();
    IAIIntention GetLeafIntention();
    EThinkSpeed Think(float deltaTime);
    void Initialize( AIEntity entity );
    void OnDestroy();
}
