/// <summary>
/// Child entity ticked by tick size, queried for completion, and then destroyed with DestroyPooled.
/// </summary>
public interface IChildSimulatedEntity
{
    void Think( float tickSize );
    bool IsDone();
    void DestroyPooled();
}
