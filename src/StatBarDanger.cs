/*
 * Shows an effect that has a danger band between a danger minimum and a danger maximum. Below the
 * band, the main slider shows progress from MinValue towards the danger minimum, with an arrow
 * forecasting the time to reach the band or to fall below MinValue. At or above the band's lower
 * edge, the main slider is full and the secondary slider shows how far into the band the value is.
 * Alert-level changes decide whether the bar is stored as hidden, whether the secondary slider
 * shows and whether the icon flashes.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class StatBarDanger : StatBar {
    protected float _dangerMax;
    protected float _dangerMin;
    private float _slowestVelocity;

    public override void SetBar(IFluidEffectStatBar effect, EntityFluidEffectKey type, bool isAlertBox) {
        this.Type         = type;
        this.FluidEffect = effect;

        if (this.IconImage != null) {
            this.IconImage.sprite = effect.GetIcon();
        }

        this._dangerMin  = this.FluidEffect.GetMinDanger();
        this._dangerMax  = this.FluidEffect.GetMaxDanger();
        this.MaxValue   = this.FluidEffect.GetMaxValue();
        this.MinValue   = this.FluidEffect.GetMinValue();
        // Velocity threshold used inside the band; a MaxValue of 100 gives 0.001.
        this._slowestVelocity    = this.MaxValue / 100000f;

        var color = effect.GetColor();
        this.GoodSlider.fillRect.GetChild(0).GetComponent<Image>().color = color;
        // The fill background is the effect colour blended 20% towards dark grey.
        this.GoodSlider.fillRect.GetComponent<Image>().color = Color.Lerp(color, new Color32(51, 51, 51, 255), 0.2f);
    }

    public override void Think() {
        float value    = this.FluidEffect.GetValue(true);
        var  velocity = this.FluidEffect.GetRollingVelocityAverage();

        this.SetMaterialVelocity(velocity);

        // Re-resolves the localized alert text whenever it reports itself invalid, for example
        // after a language change.
        if (!this.CurrentAlertString.Valid) {
            this.CurrentAlertString.Recalculate();
            this.DisplayText.text = this.CurrentAlertString.String;
        }

        if (value < this._dangerMin) {
            // Position between MinValue and the danger minimum: with Min 0, danger min 50 and
            // value 20, this gives 0.4.
            float lerpValue = (value - this.MinValue) / (this._dangerMin - this.MinValue);
            this.GoodSlider.SetValue(lerpValue, 0.01f);
            if (velocity > 0) {
                // When rising, the up arrow shows only if the band is reached within an hour (3600
                // s); otherwise both arrows hide.
                float timeToRange = this.FluidEffect.GetTimeToRange(this._dangerMax, this._dangerMin);
                if (timeToRange < 3600) {
                    this.ArrowDownSliderGO.SetActive(false);
                    this.ArrowUpSliderGO.SetActive(true);
                    this.ArrowUpSlider.SetValue(1f - Mathf.Clamp(lerpValue - this.UpArrowOffset, 0.05f, 0.91f), 0.01f);
                    this.SetTimeString(timeToRange);
                } else {
                    this.ArrowDownSliderGO.SetActive(false);
                    this.ArrowUpSliderGO.SetActive(false);
                }
            } else if (velocity <= 0) {
                // When falling, the forecast is the time to drop through MinValue, measured over
                // the range MinValue down to MinValue − 10.
                float timeToRange = this.FluidEffect.GetTimeToRange(this.MinValue, this.MinValue - 10);
                if (timeToRange < 3600) {
                    this.ArrowUpSliderGO.SetActive(false);
                    this.ArrowDownSliderGO.SetActive(true);
                    this.ArrowDownSlider.value = Mathf.Clamp(lerpValue + this.DownArrowOffset, 0.05f, 0.85f);
                    this.SetTimeString(timeToRange);
                } else {
                    this.ArrowDownSliderGO.SetActive(false);
                    this.ArrowUpSliderGO.SetActive(false);
                }
            }
        } else {
            this.GoodSlider.SetValue(1, 0.01f);
            // Position inside the band: with a danger min of 50, a danger max of 100 and a value
            // of 75, this gives 0.5.
            float dangerLerpValue = (value - this._dangerMin) / (this._dangerMax - this._dangerMin);
            this.SecondarySlider.SetValue(dangerLerpValue, 0.01f);
            // Above the velocity threshold, the down arrow shows 9999, which SetTimeString renders
            // as the infinity symbol. Below it, the arrow shows the time to the range from the
            // danger minimum to MinValue. Exactly at the threshold, both arrows hide.
            if (velocity > this._slowestVelocity) {
                this.ArrowDownSliderGO.SetActive(true);
                this.ArrowUpSliderGO.SetActive(false);
                this.ArrowDownSlider.SetValue(Mathf.Clamp(dangerLerpValue + this.DownArrowOffset, 0.05f, 0.85f), 0.01f);
                this.SetTimeString(9999);
            } else if (velocity < this._slowestVelocity) {
                float timeToRange = this.FluidEffect.GetTimeToRange(this._dangerMin, this.MinValue);
                this.ArrowUpSliderGO.SetActive(false);
                this.ArrowDownSliderGO.SetActive(true);
                this.ArrowDownSlider.SetValue(Mathf.Clamp(dangerLerpValue + this.DownArrowOffset, 0.05f, 0.85f), 0.01f);
                this.SetTimeString(timeToRange);
            } else {
                this.ArrowDownSliderGO.SetActive(false);
                this.ArrowUpSliderGO.SetActive(false);
            }
        }

        // Toggles the flash every FlashRate seconds, fading out over FlashRate and back in over
        // half of it.
        if (this.FlashingIcon != null && this.NextFade <= Time.time) {
            FlashOn = !FlashOn;
            this.FlashingIcon.CrossFadeAlpha(!FlashOn ? 0 : 1, !FlashOn ? this.FlashRate : this.FlashRate / 2f, true);
            this.NextFade = Time.time + this.FlashRate;
        }
    }

    /// <summary>
    /// Rewrites the arrow text only when it would change. Under 100 s, that happens whenever the
    /// whole second changes; at 100 s or more, when the whole minute changes or on first crossing
    /// above 100. 45.3 gives "45s", and 125 gives "2m" because 125/60 is about 2.08. Values above
    /// 9998 show the infinity symbol.
    /// </summary>
    private void SetTimeString(float timeToRange) {
        if (timeToRange < 100 && (int)timeToRange != this.CurrentTimeValue || timeToRange >= 100 && (this.CurrentTimeValue >= 100 && (int)(timeToRange / 60f) != (int)(this.CurrentTimeValue / 60f) || this.CurrentTimeValue < 100) ) {
            string timeString;
            if (timeToRange > 9998) {
                timeString = NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol;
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
    /// A level below 1 stores the bar as hidden and stops. Otherwise the bar is un-hidden and
    /// SetIsOpen is invoked after 0.1 s. Levels 1–2 hide the secondary slider and do not flash,
    /// level 3 flashes, and level 4 or higher also shows the secondary slider with the main slider
    /// full.
    /// </summary>
    public override void ChangeAlertLevel(int newLevel, string alertString = "") {
        base.ChangeAlertLevel(newLevel, alertString);
        if (newLevel < 1) {
            Singleton<DisabledTransformStore>.Instance.SetStored(this.transform, true);
            return;
        }

        Singleton<DisabledTransformStore>.Instance.SetStored(this.transform, false);
        this.FlashingIcon = null;
        this.Invoke("SetIsOpen", 0.1f);
        if (newLevel == 1 || newLevel == 2) {
            this.SecondarySlider.gameObject.SetActive(false);
        } else if (newLevel == 3) {
            this.SecondarySlider.gameObject.SetActive(false);
            this.FlashingIcon = this.IconImage;
        } else {
            this.SecondarySlider.gameObject.SetActive(true);
            this.GoodSlider.SetValue(1, 0.01f);
            this.FlashingIcon = this.IconImage;
        }
    }

    public virtual bool IsVisible() {
        return this.CurrentAlertLevel > 0;
    }
}
