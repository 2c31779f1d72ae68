/*
 * Writes one emission value into a material property block based on power and broken state. The
 * first matching rule wins: on when powered, on when unpowered, or on when powered and broken,
 * optionally flashing. Both emission strength and gain get the same value.
 */
using UnityEngine;

[SDKScript(InheritOveride="HurtMonoBehavior")]
public class MachineComponentLuminance : HurtMonoBehavior, IClientMachineComponent, IOnChildRenderReceiver
{
    public float FlashWhenBrokenSpeed = 5f;

    public float Luminance = 3f;

    public bool OnWhenBroken;

    public bool FlashWhenBroken;

    public bool OnWhenPowered;

    public bool OnWhenUnpowered;

    private bool _broken;

    private bool _powered;

    public void OnEnable()
    {
        // State resets on enable, so a re-enabled object shows as unpowered and not broken until
        // told otherwise.
        this._broken = false;
        this._powered = false;
    }

    public void SetPowered(bool powered)
    {
        this._powered = powered;
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
        switch (message)
        {
            case EMachineMessage.Broken:
                this._broken = true;
                break;
            case EMachineMessage.Fixed:
                this._broken = false;
                break;
        }
    }

    public void ProcessBlock(MaterialPropertyBlock block)
    {
        float single = 0f;
        if (this.OnWhenPowered && this._powered)
        {
            single = this.Luminance;
        }
        else if (this.OnWhenUnpowered && !this._powered)
        {
            single = this.Luminance;
        }
        else if (this.OnWhenBroken && this._powered && this._broken)
        {
            single = this.Luminance;
            if (this.FlashWhenBroken)
            {
                // Clamp01 removes the negative half of the sine, so the light is dark for half of
                // each cycle; FlashWhenBrokenSpeed sets the cycle rate.
                single = this.Luminance * Mathf.Clamp01(Mathf.Sin(Time.time * this.FlashWhenBrokenSpeed));
            }
        }
        block.SetFloat("_EmissionStrength", single);
        block.SetFloat("_EmissionGain", single);
    }
}
