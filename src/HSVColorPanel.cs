/*
 * A colour picker panel with hue, saturation, value and alpha sliders, a hex field and a preview.
 * Slider moves and hex input both end in OnColorPicked. That method writes the colour back to
 * every slider, label and gradient material, then raises OnColorChange, so all the controls agree
 * whichever one was edited.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class HSVColorPanel : MonoBehaviour
{
    public bool ClampAlphaToOne;

    [Header("Sliders")]
    public Slider HueSlider;
    public Slider SaturationSlider;
    public Slider ValueSlider;
    public Slider AlphaSlider;

    [Header("Output Fields")]
    public InputField HexField;
    public ColorButtonBordered ColorPreview;

    [Header("Labels")]
    public Text HueLabel;
    public Text SaturationLabel;
    public Text ValueLabel;
    public Text AlphaLabel;

    [Header("Slider Mateials")]
    public Material SaturationMaterial;
    public Material ValueMaterial;
    public Material AlphaMaterial;

    public ColorEvent OnColorChange;

    public void OnColorPicked(Color color)
    {
        if (ClampAlphaToOne)
        {
            color.a = 1f;
        }

        float hue, sat, val;
        // Hue, saturation and value come out in the 0–1 range that OnSliderUpdate feeds back into
        // HSVToRGB.
        Color.RGBToHSV(color, out hue, out sat, out val);

        HueSlider.SetValue(hue, 0.01f);
        SaturationSlider.SetValue(sat, 0.01f);
        ValueSlider.SetValue(val, 0.01f);
        AlphaSlider.SetValue(color.a, 0.01f);
        HexField.text = color.GetHexCode();

        ColorPreview.SetColor(color);

        HueLabel.text = hue.ToString("F2");
        // Values are shown as whole percentages: a saturation of 0.456 reads 46%.
        SaturationLabel.text = string.Format("{0}%", Mathf.Round(sat * 100f));
        ValueLabel.text = string.Format("{0}%", Mathf.Round(val * 100f));
        AlphaLabel.text = string.Format("{0}%", Mathf.Round(color.a * 100f));

        // The gradient materials use the current hue at full saturation and value, so a hue of 0
        // gives pure red whatever the picked colour's shading.
        Color fullSaturatedColor = Color.HSVToRGB(hue, 1f, 1f);
        SaturationMaterial.SetColor("_Color1", fullSaturatedColor);
        ValueMaterial.SetColor("_Color1", fullSaturatedColor);
        AlphaMaterial.SetColor("_Color", fullSaturatedColor);

        OnColorChange.SafeInvoke(color);
    }

    public void TrySetHexColor(string hexcode)
    {
        Color32 newColor;
        // The colour is applied only when the text parses, so invalid or partial text leaves the
        // current colour and the typed text alone.
        if (HexColorField.HexToColor(hexcode, out newColor))
        {
            OnColorPicked(newColor);
        }
    }

    public void OnSliderUpdate()
    {
        var color = Color.HSVToRGB(HueSlider.value, SaturationSlider.value, ValueSlider.value);
        // With ClampAlphaToOne set, the alpha slider is ignored.
        color.a = ClampAlphaToOne ? 1f : AlphaSlider.value;
        OnColorPicked(color);
    }
}
