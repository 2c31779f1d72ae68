/*
 * Makes a random colour by interpolating hue, saturation, value and alpha each between its own min
 * and max, with a separate random.Float draw for each.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Color/Color Random HSV")]
public class MutatorGeneratorColorRandomHSV : IMutatorGenerator<Color>
{
    public float HueMin = 0.0f;
    public float HueMax = 1.0f;
    public float SaturationMin = 0;
    public float SaturationMax = 1f;
    public float ValueMin = 0;
    public float ValueMax = 1f;
    public float AlphaMin = 1f;
    public float AlphaMax = 1f;
    
    
    public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // Draws happen in the order hue, saturation, value, then alpha. Example: HueMin 0, HueMax
        // 0.5 and a draw of 0.4 give hue 0.2.
        var color = Color.HSVToRGB(
            Mathf.Lerp(HueMin, HueMax, random.Float()),
            Mathf.Lerp(SaturationMin, SaturationMax, random.Float()),
            Mathf.Lerp(ValueMin, ValueMax, random.Float()));
        // With the default AlphaMin and AlphaMax of 1, the result is opaque.
        color = color.WithAlpha(Mathf.Lerp(AlphaMin, AlphaMax, random.Float()));
        return color;
    }
}
