/*
 * Drives a material's _EmissionColor. While powered, it pulses between the minimum and maximum
 * emission colours. On a power change, it fades to or from the off colour along
 * PowerTransitionCurve over PowerTransitionTime seconds.
 */
using UnityEngine;

[SDKScript(Full = true)]
public class MachineComponentEmissionColor : HurtMonoBehavior, IClientMachineComponent, IOnChildRenderReceiver
{
    [ColorUsage(false, true, 0f, 10f, 0f, 3f)]
    public Color EmissionOnMaximum;

    [ColorUsage(false, true, 0f, 10f, 0f, 3f)]
    public Color EmissionOnMinimum;

    [ColorUsage(false, true, 0f, 10f, 0f, 3f)]
    public Color EmissionOffColor;

    public AnimationCurve PowerTransitionCurve;

    public float PowerTransitionTime = 0.5f;

    public float PulseCoEfficient = 1f;

    private float _powerSwitchTime;

    private bool _powered;

    public void SetPowered(bool powered)
    {
        // Ignoring repeated values keeps the fade start time from restarting.
        if (this._powered == powered)
        {
            return;
        }
        this._powered = powered;
        this._powerSwitchTime = Time.time;
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }

    public void ProcessBlock(MaterialPropertyBlock block)
    {
        float time = Time.time;
        // The sine is mapped from -1..1 to 0..1, so the colour swings fully between minimum and
        // maximum; PulseCoEfficient scales the rate.
        Color color = Color.Lerp(this.EmissionOnMinimum, this.EmissionOnMaximum, (Mathf.Sin(time * this.PulseCoEfficient) + 1f) / 2f);
        block.SetColor("_EmissionColor", Color.Lerp(this.EmissionOffColor, color, this.GetPowerWeight(time)));
    }

    private float GetPowerWeight(float time)
    {
        // Progress runs from 0 to 1 across the transition window. Example: a switch at 10s with a
        // 0.5s transition gives 0.5 at 10.25s before the curve is applied. When unpowered, the
        // weight is inverted so the colour fades out.
        float weight = this.PowerTransitionCurve.Evaluate(Mathf.InverseLerp(this._powerSwitchTime, this._powerSwitchTime + this.PowerTransitionTime, time));
        if (!this._powered)
        {
            weight = 1f - weight;
        }
        return weight;
    }
}
