/*
 * Movement contract for an AI entity: move toward a position at a given urgency, attack or flee a
 * GameObject, and stop or clear attack state.
 */
using UnityEngine;

[SDKScript]
public interface IAIControlAdapter
{
    bool MoveTowards(Vector3 targetPosition, EAIIntentionUrgency urgency);
    void AttackTarget(GameObject target);
    void Flee(GameObject fromObject);
    /// <summary>
    /// Ground movement state and target-killed event are both read-write properties.
    /// </summary>
    EGroundMovementState State { get; set; }
    TargetKilledEvent TargetKilled { get; set; }
    void Stop();
    void ClearAttackState();
}
