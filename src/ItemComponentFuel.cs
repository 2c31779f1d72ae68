/*
 * Holds an item's burn speed and burn temperature as plain configuration values. Clone and CopyTo
 * copy both floats, Reset zeroes them, and the stream methods are empty, so this component sends
 * neither value over the network.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Name("Properties/Fuel"), Serializable]
public class ItemComponentFuel : ItemComponentBase
{
    public float BurnSpeed;
    public float BurnTemperature;

    public ItemComponentFuel() { }

    public override ItemComponentBase Clone()
    {
        ItemComponentFuel clone = new ItemComponentFuel();
        clone.BurnSpeed = this.BurnSpeed;
        clone.BurnTemperature = this.BurnTemperature;
        return clone;
    }

    public void CopyTo(ItemComponentFuel target)
    {
        // A null target logs an error and copies nothing.
        ItemComponentFuel tg = target as ItemComponentFuel;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentFuel");
            return;
        }
        tg.BurnSpeed = this.BurnSpeed;
        tg.BurnTemperature = this.BurnTemperature;
    }

    public override void Reset()
    {
        this.BurnSpeed = default(float);
        this.BurnTemperature = default(float);
    }

    public override void WriteFrequent(BitStream stream)
    {
    }

    public override void ReadFrequent(BitStream stream)
    {
    }

    public override void WriteFull(BitStream stream)
    {
    }

    public override void ReadFull(BitStream stream)
    {
    }
}
