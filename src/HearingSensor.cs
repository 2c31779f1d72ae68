/*
 * A sensor that hears an event when its squared distance is below Sensitivity squared times
 * volume; Range always reports 100.
 */
using System;

using Hurtworld;

using UnityEngine;



public class HearingSensor : HurtMonoBehavior, ISensor
{
    public bool IsDebug;
    private const float _range = 100f;
    public float Sensitivity = 1f;
    public float DecibelLimit = 1f;

    // Properties
    public float Range
    {
        get
        {
            return _range;
        }
    }

    public void SetRotation(Quaternion rotation)
    {
    }

    public bool CanPerceive(Vector3 position, float volume)
    {
        float sqrMagnitude = Vector3.SqrMagnitude(this.transform.position - position);
        // With Sensitivity 10 and volume 1, an event is heard within 10 units. At volume 0.2 the
        // limit is 20 squared units, or about 4.5 units.
        if (sqrMagnitude < (this.Sensitivity * this.Sensitivity) * volume)
        {
            if (this.IsDebug)
            {
                Debug.DrawLine(this.transform.position, position, Color.magenta);
            }
            return true;
        }
        return false;
    }

    public void ResetInternal()
    {
    }
}
