/*
 * Holds equipment recoil, drift, inaccuracy and forced-first-person values. SetValuesFrom copies
 * all six fields from another instance, and Reset zeroes them and clears the flag.
 */
using UnityEngine;

public class EquiptmentRewindDependantState
{
    public Vector2 RecoilAmount;
    public Vector2 RecoilVelocity;
    public int HorizontalDrift;
    public float RecoilIndex;

    public float Inaccuracy;
    public bool IsForceFirstPerson;

    public void SetValuesFrom(EquiptmentRewindDependantState state)
    {
        this.RecoilAmount = state.RecoilAmount;
        this.HorizontalDrift = state.HorizontalDrift;
        this.RecoilVelocity = state.RecoilVelocity;
        this.RecoilIndex = state.RecoilIndex;
        this.Inaccuracy = state.Inaccuracy;
        this.IsForceFirstPerson = state.IsForceFirstPerson;
    }

    internal void Reset()
    {
        this.RecoilAmount = Vector2.zero;
        this.HorizontalDrift = 0;
        this.RecoilVelocity = Vector2.zero;
        this.RecoilIndex = 0f;
        this.Inaccuracy = 0f;
        this.IsForceFirstPerson = false;
    }
}
