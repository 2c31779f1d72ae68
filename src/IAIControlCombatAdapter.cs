/// <summary>
/// Combat contract: attack a tracked target, check whether it can be attacked, and report range.
/// </summary>
[SDKScript]
public interface IAIControlCombatAdapter
{
    void AttackTarget(ITrackedObject target);
    float Range { get; }
    bool CanAttack( ITrackedObject target );
}
