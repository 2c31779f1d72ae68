/*
 * Sets the shader's vibration amount and a per-instance offset on its renderer just before it is
 * drawn; vibration is on only while powered.
 */
using System;
using UnityEngine;

public class MachineComponentVertexColorVibration : HurtMonoBehavior, IClientMachineComponent
{
    /// <summary>
    /// One block is shared by every instance. Each instance overwrites both values before applying
    /// the block to its own renderer.
    /// </summary>
    public static MaterialPropertyBlock PropertyBlock;

    public Renderer Renderer;

    public float VibrationMultiplier = 1f;

    private bool _powered;

    private float _timeOffset;

    public void Awake()
    {
        if (this.Renderer == null)
        {
            this.Renderer = base.GetComponent<Renderer>();
        }
        if (MachineComponentVertexColorVibration.PropertyBlock == null)
        {
            MachineComponentVertexColorVibration.PropertyBlock = new MaterialPropertyBlock();
        }
    }

    public void OnEnable()
    {
        // A random offset between 0 and 100 gives each instance its own phase.
        this._timeOffset = UnityEngine.Random.value * 100f;
        this.SetPowered(false);
    }

    public void SetPowered(bool powered)
    {
        this._powered = powered;
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }

    public void OnWillRenderObject()
    {
        MachineComponentVertexColorVibration.PropertyBlock.SetFloat("_VibrationAmount", (!this._powered ? 0f : this.VibrationMultiplier));
        MachineComponentVertexColorVibration.PropertyBlock.SetFloat("_VibrationOffset", this._timeOffset);
        this.Renderer.SetPropertyBlock(MachineComponentVertexColorVibration.PropertyBlock);
    }
}
