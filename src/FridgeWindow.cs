/*
 * Each frame with a target, fills the fuel bar with the fraction of the current coolant unit's
 * time still left, derived from CoolantPerSecond, and reports the fridge's temperature.
 */
using UnityEngine;

public class FridgeWindow : MachineWindow<FridgeMachine> {

	public FloatEvent NextFuelConsumptionPercent;
	public FloatEvent TemperatureValue;
	
	public override void Think() {

        if (this.Target != null)
            this.UpdateBars();
    }

	private void UpdateBars() {

        float percent = this.Target.NextCoolantConsumption / (1 / this.Target.CoolantPerSecond);

        if (this.NextFuelConsumptionPercent != null)
            this.NextFuelConsumptionPercent.Invoke(percent);

        if (this.TemperatureValue != null)
            this.TemperatureValue.Invoke(this.Target.Temperature);
        
    }
}
