/*
 * Shows a campfire's state each frame while the window has a target: a fuel bar, a temperature
 * value and a Light or Extinguish button label.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampfireWindow : MachineWindow<CampfireMachine> {

	public FloatEvent NextFuelConsumptionPercent;
	public FloatEvent TemperatureValue;

	public Text LightButtonText;

    public Button ToggleButton;
	
	public override void Think() {

        if (this.Target != null)
            this.UpdateBars();
    }

	public override string GetWindowTitle() {
		if (!Target) {
			return string.Empty;
		}
		// Prefers the localized name key when the target has one, and otherwise tries its object
		// name.
		var nameKeyProvider = Target.GetComponentByInterface<INameKeyProvider>();
		return nameKeyProvider == null ? LocalizationUtilities.TryTranslation(Target.name) : LocalizationUtilities.TryTranslation(nameKeyProvider.NameKey);
	}

	private void UpdateBars() {
        // This is the fraction of the current item's burn time that remains. With FuelPerSecond at
        // 0.2 an item lasts 5 seconds, so 2 seconds left gives 0.4.
        float percent = this.Target.NextFuelConsumption / (1 / this.Target.FuelPerSecond);

        if (this.NextFuelConsumptionPercent != null)
            this.NextFuelConsumptionPercent.Invoke(percent);

        if (this.TemperatureValue != null)
            this.TemperatureValue.Invoke(this.Target.Temperature);

        this.LightButtonText.text = (this.Target.Powered ?
            LocalizationUtilities.TryTranslation("Machines/Machine Actions/Extinguish").ToUpper()
            : LocalizationUtilities.TryTranslation("Machines/Machine Actions/Light").ToUpper());

        // Hides the toggle for a lit fire that cannot be extinguished, matching the machine's
        // CanBePower rule.
        if (!this.Target.Extinguishable && this.Target.Powered) {

            this.ToggleButton.gameObject.SetActive(false);

        } else {

            this.ToggleButton.gameObject.SetActive(true);

        }

    }

}
