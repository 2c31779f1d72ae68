/*
 * Each frame shows a stat's name and current value, and for non-velocity stats its rate of change
 * with an up or down arrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatReadout : HurtMonoBehavior
{
    public StandardEntityFluidEffect FluidEffect;
    public Text TitleText;
    public Text ValueText;
    public Text VelocityText;

    private void Update()
    {
        // With no effect assigned, the texts keep what they last showed.
        if (FluidEffect == null || FluidEffect.Equals(null))
        {
            return;
        }

        TitleText.text = FluidEffect.FriendlyName;
        
        float actualValue = FluidEffect.GetValue(true);
        ValueText.text = actualValue.ToString("F");

        if (FluidEffect.IsVelocityStat())
        {
            VelocityText.text = string.Empty;
            return;
        }

        float delta = FluidEffect.GetVelocity(true);
        // Near-zero rates show nothing. Other rates show their absolute value in "##.##" format,
        // so -0.5 becomes ".5  ↓".
        if (Mathf.Approximately(delta, 0f))
        {
            VelocityText.text = string.Empty;
        }
        else if (delta < 0)
        {
            VelocityText.text = $"{Mathf.Abs(delta).ToString("##.##")}  ↓";
        }
        else if (delta > 0)
        {
            VelocityText.text = $"{Mathf.Abs(delta).ToString("##.##")}  ↑";
        }
    }
}
