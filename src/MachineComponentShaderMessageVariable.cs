/*
 * Maps a numeric machine message, such as temperature, to a 0..1 amount. The amount eases toward
 * its target over time and is written to a shader property, scaled by Coefficient.
 */
using System;
using UnityEngine;

[SDKScript(InheritOveride="HurtMonoBehavior")]
public class MachineComponentShaderMessageVariable : HurtMonoBehavior, IClientMachineComponent, IOnChildRenderReceiver
{
    public string ShaderProperty = "_EmissionPower";

    public EMachineMessage MessageType = EMachineMessage.Temperature;

    public float ChaseSpeed = 0.01f;

    public float Coefficient = 1f;

    public Vector2 Range = new Vector2(100f, 500f);

    private float _amount;

    private float _targetAmount;

    public void OnEnable()
    {
        // Only the current amount resets; the target keeps its last value.
        this._amount = 0f;
    }

    public void SetPowered(bool powered)
    {
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
        if (message == this.MessageType)
        {
            if (!(param is float))
            {
                Debug.LogError("Param must be a float value");
                return;
            }
            float single = (float)param;
            // Example: with Range 100..500, a value of 300 becomes 0.5; values outside the range
            // clamp to 0 or 1.
            single = (single - this.Range.x) / (this.Range.y - this.Range.x);
            this._targetAmount = Mathf.Clamp(single, 0f, 1f);
        }
    }

    public void Update()
    {
        // Moves at ChaseSpeed per second, so the default of 0.01 takes 100 seconds to go from 0 to
        // 1.
        this._amount = Mathf.MoveTowards(this._amount, this._targetAmount, this.ChaseSpeed * Time.deltaTime);
    }

    public void ProcessBlock(MaterialPropertyBlock block)
    {
        block.SetFloat(this.ShaderProperty, this._amount * this.Coefficient);
    }
}
