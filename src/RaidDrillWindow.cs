/*
 * Runs the raid drill machine window. OnTargetSet seeds the sliders from the drill and wires the
 * target RPM slider so user changes reach Target.SetTargetRPM. Think then refreshes every display
 * from the drill's state on each call, including the power button text, the jam chance line and
 * the jam button. OnInteractionEnded detaches the slider listener so the closed window no longer
 * writes to the drill.
 */
using UnityEngine;
using UnityEngine.UI;

[UsedImplicitly]
public class RaidDrillWindow : MachineWindow<RaidDrillMachineClient> {
    public ItemSlotProxy FuelSlot;

    public ItemSlotProxy CoolantSlot;

    public ComplexDisplaySlider TemperatureSlider;

    public ComplexDisplaySlider DamageOutputSlider;

    public ComplexDisplaySlider RPMSlider;

    public ComplexInputSlider TargetRPMSlider;

    public Text OnOffButtonText;

    public Text JamChanceDisplay;

    public CanvasGroup JamButtonGroup;

    private LocalizedTerm _onVerb;
    private LocalizedTerm _offVerb;
    public Button _jamButton;

    protected override void InitialiseInternal() {
        base.InitialiseInternal();

        _onVerb = new LocalizedTerm("Machines/Machine Actions/Turn On");
        _offVerb = new LocalizedTerm("Machines/Machine Actions/Turn Off");
        _jamButton = JamButtonGroup.GetComponent<Button> ();
    }

    protected override void OnInteractionEnded() {
        base.OnInteractionEnded();

        TargetRPMSlider.OnValueChanged.RemoveAllListeners();
    }

    public override void OnTargetSet(GameObject target) {
        base.OnTargetSet(target);

        TargetRPMSlider.SetMinMax(Target.Configuration.RPMRange);
        TargetRPMSlider.SetValuePure(Target.TargetRpm);

        // Listeners are cleared before adding, so setting a new target leaves exactly one
        // OnValueChanged handler attached.
        TargetRPMSlider.OnValueChanged.RemoveAllListeners();
        TargetRPMSlider.OnValueChanged.AddListener(OnValueChanged);

        TemperatureSlider.SetValue(Target.Temperature, true);
        DamageOutputSlider.SetValue(Target.DamageEfficiency * 100f, true);
        RPMSlider.SetValue(Target.RPM, true);
    }

    private void OnValueChanged(float value) {
        Target.SetTargetRPM(value);
    }

    public override void Think() {
        if (Target == null)
        {
            // Returning after Close keeps the code below from reading properties of a missing
            // drill.
            Close();
            return;
        }

        // Terms that report themselves invalid are recalculated before use, so the button text
        // follows the current translation.
        if (!_onVerb.Valid) {
            _onVerb.Recalculate();
        }
        if (!_offVerb.Valid) {
            _offVerb.Recalculate();
        }

        // While powered, the button shows the turn-off verb, which is the action TogglePowered
        // would perform.
        OnOffButtonText.text = Target.Powered ? _offVerb.String.ToUpper() : _onVerb.String.ToUpper();

        TemperatureSlider.SetMinmax(new Vector2(0f, Target.Configuration.MaxTemperature));
        TemperatureSlider.SetValue(Target.Temperature);

        // The display slider runs from zero to the top of RPMRange, while the input slider uses
        // the full configured RPMRange.
        RPMSlider.SetMinmax(new Vector2(0f, Target.Configuration.RPMRange.y));
        RPMSlider.SetValue(Target.RPM);

        // Target RPM can't be changed while the drill is jammed.
        TargetRPMSlider.SetInteractable(!Target.Jammed);
        TargetRPMSlider.SetMinMax(Target.Configuration.RPMRange);

        DamageOutputSlider.SetMinmax(new Vector2(0f, 100f));
        DamageOutputSlider.FormatString = "{0}%";
        // The value shown is DamageEfficiency mapped through the configured DamageOutput curve,
        // then scaled to a percent; a curve result of 0.75 displays as 75%.
        DamageOutputSlider.SetValue(Target.Configuration.DamageOutput.Evaluate(Target.DamageEfficiency) * 100f);

        UpdateJamChance();

        // The jam button is half transparent and not clickable unless the drill is jammed, so
        // Unjam is only reachable from a jammed state.
        JamButtonGroup.alpha = !Target.Jammed ? 0.5f : 1f;
        _jamButton.interactable = Target.Jammed;
    }

    private void UpdateJamChance() {
        ERaidDrillJamChance chance = Target.JamChance;
        // The enum value's name is appended to the key prefix, so each ERaidDrillJamChance member
        // is looked up under its own localization term.
        string jamOdds = LocalizationUtilities.TryTranslation("Machines/Machine Actions/" + chance);
        JamChanceDisplay.text = string.Format("{0}: {1}",
            LocalizationUtilities.TryTranslation("Machines/Machine Actions/Chance of Jamming").ToUpper(), jamOdds.ToUpper());
    }

    public void TogglePowered() {
        Target.SetPowered(!Target.Powered);
    }

    public void Unjam() {
        Target.AttemptUnjam();
    }
}
