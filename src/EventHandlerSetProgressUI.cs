/*
 * Equip-event handler that drives the crosshair progress wipe on client ticks, replay included.
 * Progress comes either from the ChargeAmount blackboard variable or from the ticked state given
 * through SetState, and is then remapped between MinNormalizedTime and MaxNormalizedTime.
 */
using UnityEngine;

[SDKScript]
public class EventHandlerSetProgressUI : EquipEventHandlerBase, IEquipTaskSetParent
{
	public float MaxNormalizedTime = 1f;
	public float MinNormalizedTime = 0f;
	private EquipTickedState _state;
	public bool UseChargeAmountVar = false;

	public override void HandleEvent(EquipEventData data)
	{
		if (data.Session.ExecutionSource == EEventExecutionSource.ReplayTickClient ||
			data.Session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			// _state must have been set through SetState unless UseChargeAmountVar is true.
			float progress = UseChargeAmountVar ? data.Session.Blackboard.GetVariable<float>("ChargeAmount").GetValue() : _state.GetNormalizedTime();
			// InverseLerp clamps to 0..1. With a range of 0.2 to 0.8, a progress of 0.5 gives 0.5
			// and a progress of 0.9 gives 1.
			var normalized = Mathf.InverseLerp(MinNormalizedTime, MaxNormalizedTime, progress);
			CrosshairWipe.Instance.SetValue(normalized);
			CrosshairWipe.Instance.SetTimeout(0.1f);
		}
	}

	public void SetState(EquipTickedState state)
	{
		_state = state;
	}
}
