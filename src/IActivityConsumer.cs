/// <summary>
/// Activity consumer with readiness, activation and completion checks, plus cell activation and
/// expiry callbacks.
/// </summary>
[SDKScript]
public interface IActivityConsumer
{
    bool IsReady();
    void Activate();
    bool IsDone();
    void OnCellActivated(PlayerActivityCell cell);
    void OnCellExpired(PlayerActivityCell cell);
}
