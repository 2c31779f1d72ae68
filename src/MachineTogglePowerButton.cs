/*
 * Labels a machine's power button from its IMachine target. Invalidated writes the turn-off text
 * while the target is powered and the turn-on text otherwise. Awake puts default localization keys
 * into any term left invalid, and SetTarget and Clear set or drop the machine being shown.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class MachineTogglePowerButton : MonoBehaviour, IMachineUIComponent<IMachine> {

	public LocalizedTerm PoweredString;
	public LocalizedTerm UnpoweredString;
	
	public Text Text;

	private IMachine _target;

	#region MonoBehaviour

	public void Awake() {
		if (!this.PoweredString.Valid) {
			this.PoweredString = new LocalizedTerm("Machines/Machine Actions/Turn Off");
		}
		if (!this.UnpoweredString.Valid) {
			this.UnpoweredString = new LocalizedTerm("Machines/Machine Actions/Turn On");
		}
	}

	#endregion

	#region IMachineUIElement implementation

	public void SetTarget(IMachine target) {

		this._target = target;

	}

	public void Clear() {

		this._target = null;

	}

	public void Invalidated() {

		if (this._target == null) {

			return;

		}
		if (!this.PoweredString.Valid) {
			this.PoweredString.Recalculate();
		}
		if (!this.UnpoweredString.Valid) {
			this.UnpoweredString.Recalculate();
		}
		// Terms are still refreshed even when no Text is assigned.
		if (!this.Text) {
			return;
		}
		this.Text.text = LocalizationUtilities.TryTranslation(!this._target.Powered ? this.UnpoweredString.String : this.PoweredString.String);

	}

	#endregion
}
