/*
 * Each frame with a target, feeds two bars: the fraction of spawn time left until the next
 * resource, and the fraction of the current fuel item's burn time left.
 */
using UnityEngine;

public class DrillWindow : MachineWindow<DrillMachine> {

	public FloatEvent NextResourcePercent;
	public FloatEvent FuelBurnPercent;
    
    public override void Think() {

        if (this.Target != null)
            this.UpdateBars();
    }

	private void UpdateBars() {
        
        if (this.NextResourcePercent != null)
            this.NextResourcePercent.Invoke(this.Target.TimeTilNextResource / this.Target.SpawnTime);

        if (this.FuelBurnPercent != null)
            this.FuelBurnPercent.Invoke(this.Target.NextFuelConsumption / (1 / this.Target.FuelPerSecond));

    }
}
