/*
 * Enables the listed components only while the camera is within Distance of this object. Each slow
 * update checks the range and applies a change only when the in-range state flips. When the object
 * is network-destroyed, every listed component is enabled again.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableComponentOnDistanceToCamera : SlowUpdater
{
    public float Distance = 500;
    public List<MonoBehaviour> Components = new List<MonoBehaviour>();

    private bool _state = false;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _state = GetState();
        ChangeState();
    }

    private void ChangeState()
    {
        for (int i = 0; i < Components.Count; i++)
        {
            if (Components[i] == null)
            {
                continue;
            }
            Components[i].enabled = _state;
        }
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();
        _state = true;
        for (int i = 0; i < Components.Count; i++)
        {
            if (Components[i] == null)
            {
                continue;
            }
            Components[i].enabled = true;
        }
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Returns 3 after a flip and 1 otherwise; the value goes back to SlowUpdater.
        bool lastState = _state;
        _state = GetState();
        if (_state != lastState)
        {
            ChangeState();
            return 3f;
        }
        return 1f;
    }

    private bool GetState()
    {
        // Comparing squared distances avoids a square root: with Distance 500 the camera must be
        // closer than 250000 in squared units.
        return (CameraManager.Instance.transform.position - transform.position).sqrMagnitude < (Distance * Distance);
    }
}
