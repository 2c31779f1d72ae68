/*
 * Shows the health bar, which stays shown because Think clears its hidden flag on each call. The
 * main slider shows value / MaxValue, while the secondary slider trails behind it and falls at
 * LagValuePerSecond. As a result, recent damage appears as a shrinking band. Arrows forecast the
 * time to fixed raw bounds, and alert levels above 2 make the icon flash.
 */
using UnityEngine;

public class StatBarHealth : StatBar {
    /// <summary>
    /// Rate at which the trailing slider falls, in slider fraction per second, since the lag is
    /// compared against value / MaxValue.
    /// </summary>
    public  float LagValuePerSecond = 20;
    private float _lagValue;

    public override void SetBar(IFluidEffectStatBar effect, EntityFluidEffectKey type, bool isAlertBox) {
        this.FluidEffect = effect;
        if (this.IconImage != null) {
            this.IconImage.sprite = effect.GetIcon();
        }

        this.Type       = type;
        this.MaxValue  = this.FluidEffect.GetMaxValue();
        this.MinValue  = this.FluidEffect.GetMinValue();
    }

    public override void Think() {
        Singleton<DisabledTransformStore>.Instance.SetStored(this.transform, false);
        if (!this.CurrentAlertString.Valid) {
            this.CurrentAlertString.Recalculate();
            this.DisplayText.text = this.CurrentAlertString.String;
        }

        float  value     = FluidEffect.GetValue(true);
        double velocity  = FluidEffect.GetRollingVelocityAverage();
        float deltaTime = Time.deltaTime;

        this.SetMaterialVelocity((float)velocity);
        // Fraction of maximum health: 75 out of 100 gives 0.75. MinValue is not used here.
        var lerpVal = value / this.MaxValue;

        // The lag jumps up instantly on healing and snaps to the value when the gap is less than
        // one frame's drop. Otherwise it falls by LagValuePerSecond × deltaTime; with the default
        // of 20 and a deltaTime of 0.02, that is 0.4 per frame.
        if (lerpVal > _lagValue) {
            _lagValue = lerpVal;
        } else if (_lagValue - lerpVal < LagValuePerSecond * deltaTime) {
            _lagValue = lerpVal;
        } else {
            _lagValue -= LagValuePerSecond * deltaTime;
        }

        this.GoodSlider.SetValue(lerpVal, 0.01f);
        this.SecondarySlider.SetValue(_lagValue, 0.01f);

        if (velocity > 0) {
            // The bounds 110 and 100 are raw values, not scaled by MaxValue. The up arrow shows
            // only when that range is under 300 s away.
            float timeToRange = this.FluidEffect.GetTimeToRange(110, 100);
            if (timeToRange < 300) {
                this.ArrowDownSliderGO.SetActive(false);
                this.ArrowUpSliderGO.SetActive(true);
                this.ArrowUpSlider.SetValue(1f - Mathf.Clamp(lerpVal - this.UpArrowOffset, 0.05f, 0.91f), 0.01f);
                this.SetTimeString(timeToRange);
            } else {
                this.ArrowDownSliderGO.SetActive(false);
                this.ArrowUpSliderGO.SetActive(false);
            }
        } else if (velocity <= 0) {
            // The falling forecast targets the range from 0 down to −10, and the down arrow shows
            // only when it is under 120 s away.
            float timeToRange = this.FluidEffect.GetTimeToRange(0, -10);
            if (timeToRange < 120) {
                this.ArrowUpSliderGO.SetActive(false);
                this.ArrowDownSliderGO.SetActive(true);
                this.ArrowDownSlider.SetValue(Mathf.Clamp(lerpVal + this.DownArrowOffset, 0.05f, 0.85f), 0.01f);
                this.SetTimeString(timeToRange);
            } else {
                this.ArrowDownSliderGO.SetActive(false);
                this.ArrowUpSliderGO.SetActive(false);
            }
        }

        if (this.FlashingIcon != null && this.NextFade <= Time.time) {
            FlashOn = !FlashOn;
            this.FlashingIcon.CrossFadeAlpha(!FlashOn ? 0 : 1, !FlashOn ? this.FlashRate : this.FlashRate / 2f, true);
            this.NextFade = Time.time + this.FlashRate;
        }
    }

    /// <summary>
    /// Same redraw rule and formatting as the danger bar: redraw on a whole-second change under 100
    /// s, on a whole-minute change above that, and show infinity above 9998.
    /// </summary>
    private void SetTimeString(float timeToRange) {
        if (timeToRange < 100 && (int)timeToRange != this.CurrentTimeValue || timeToRange >= 100 && (this.CurrentTimeValue >= 100 && (int)(timeToRange / 60f) != (int)(this.CurrentTimeValue / 60f) || this.CurrentTimeValue < 100) ) {
            string timeString;
            if (timeToRange > 9998) {
                timeString = System.Globalization.NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol;
            }
            else {
                timeString = timeToRange < 100 ? timeToRange.ToString("####") + "s" : (timeToRange / 60f).ToString("####") + "m";
            }

            if (this.ArrowDownSliderGO != null) {
                this.ArrowDownText.text = timeString;
            }

            if (this.ArrowUpSliderGO != null) {
                this.ArrowUpText.text = timeString;
            }
        }

        this.CurrentTimeValue = (int)timeToRange;
    }

    /// <summary>
    /// Any level reactivates the bar. Levels above 2 flash the icon, and SetIsOpen runs at once
    /// rather than being delayed.
    /// </summary>
    public override void ChangeAlertLevel(int newLevel, string alertString = "") {
        base.ChangeAlertLevel(newLevel, alertString);

        this.gameObject.SetActive(true);
        this.FlashingIcon = newLevel <= 2 ? null : this.IconImage;
        this.SetIsOpen();
    }
}
