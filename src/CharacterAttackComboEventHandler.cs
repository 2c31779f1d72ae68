/*
 * Turns a primary-trigger press during an attack into a combo hit or miss flag on the session
 * blackboard. OnWarmEvent clears the handled latch, SetState supplies the ticked state whose
 * normalized time is tested, and HandleEvent then checks each event until the first hit.
 */
using NodeCanvas.Framework;
using UnityEngine;
using Variable = NodeCanvas.Framework.Variable;

[SDKScript]
public class CharacterAttackComboEventHandler : EquipEventHandlerBase, IEquipTaskSetParent
{
    public string BlackboardHitTarget;
    public string BlackboardMissTarget;

    public float ComboWindowStart;
    public float ComboWindowEnd;

    /// <summary>
    /// Latches after a hit so later presses in the same warm cycle write nothing; misses do not
    /// latch, so a later press can still hit.
    /// </summary>
    private bool _handled;

    private EquipTickedState _state;

    public override void OnWarmEvent(EquipEventData data)
    {
        _handled = false;
    }

    public override void HandleEvent(EquipEventData data)
    {
        if (_handled)
        {
            return;
        }

        if (data.Session.InputVariable.value.PrimaryTrigger)
        {
            var normalizedTime = _state.GetNormalizedTime();

            // Window bounds are inclusive; e.g. with a window of 0.4 to 0.7, a press at 0.55 sets
            // the hit target and a press at 0.8 sets the miss target.
            if (normalizedTime >= ComboWindowStart && normalizedTime <= ComboWindowEnd)
            {
                data.Session.Blackboard.SetValue(BlackboardHitTarget, true);

                _handled = true;
            }
            else
            {
                data.Session.Blackboard.SetValue(BlackboardMissTarget, true);
            }
        }
    }

    public void SetState(EquipTickedState state)
    {
        _state = state;
    }
}
