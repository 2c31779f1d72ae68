/*
 * Snapshot of server-owned equipment state: selected slot, ammo counts, state number and progress,
 * and animation data. SetValuesFrom copies all twelve fields and ignores a null source. Reset
 * restores the defaults: slot -1, speed 1 and transition time 0.1, with the rest zeroed.
 */
using UnityEngine;

public class EquiptmentServerOwnedState
{
	public void SetValuesFrom(EquiptmentServerOwnedState state)
	{
        if (state == null)
        {
            return;
        }
	    this.ItemParityByte = state.ItemParityByte;
	    this.SlotNumber = state.SlotNumber;
	    this.WeaponAmmoCount = state.WeaponAmmoCount;
	    this.StorageAmmoCount = state.StorageAmmoCount;
	    this.StateProgress = state.StateProgress;
	    this.StateNumber = state.StateNumber;
	    this.AnimationState = state.AnimationState;
	    this.AnimationNormalizedTime = state.AnimationNormalizedTime;
	    this.AnimLoop = state.AnimLoop;
	    this.AnimationSpeed = state.AnimationSpeed;
	    this.AnimationStartNormalizedTime = state.AnimationStartNormalizedTime;
	    this.TransitionTime = state.TransitionTime;
	}
	    
    public void Reset()
    {
	    this.SlotNumber = -1;
	    this.ItemParityByte = 0;
	    this.WeaponAmmoCount = 0;
	    this.StorageAmmoCount = 0;
	    this.StateProgress = 0f;
	    this.StateNumber = 0;
	    this.AnimationSpeed = 1f;
	    this.AnimLoop = 0;
	    this.AnimationNormalizedTime = 0f;
	    this.AnimationState = 0;
	    this.AnimationStartNormalizedTime = 0f;
	    this.TransitionTime = 0.1f;
	}

	public int SlotNumber;

	public byte ItemParityByte;

	public int WeaponAmmoCount;

	public int StorageAmmoCount;

	public float AnimationNormalizedTime;

	public float AnimationStartNormalizedTime;
	public int AnimationState;

	public float StateProgress;

	/// <summary>
	/// WriteOwnerUpdate sends this in the five bits above the slot, so values stay within 0–31.
	/// </summary>
	public byte StateNumber;

    public byte AnimLoop;

    public float AnimationSpeed;

    public float TransitionTime;
}
