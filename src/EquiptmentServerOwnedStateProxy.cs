/*
 * Animation-only snapshot that the proxy buffers per tick. SetValuesFrom ignores null, and Reset
 * restores speed 1 with the rest zeroed.
 */
using UnityEngine;

public class EquiptmentServerOwnedStateProxy
{
	public void SetValuesFrom(EquiptmentServerOwnedStateProxy state)
	{
        if (state == null)
        {
            return;
        }
	    this.AnimationState = state.AnimationState;
	    this.AnimationNormalizedTime = state.AnimationNormalizedTime;
	    this.AnimLoop = state.AnimLoop;
	    this.AnimationSpeed = state.AnimationSpeed;
	}
	    
    public void Reset()
	{
	    this.AnimationSpeed = 1f;
	    this.AnimLoop = 0;
	    this.AnimationNormalizedTime = 0f;
	    this.AnimationState = 0;
    }

	public float AnimationNormalizedTime;

	public int AnimationState;

    /// <summary>
    /// Compared between ticks to detect a restart of the same state.
    /// </summary>
    public byte AnimLoop;

    public float AnimationSpeed;
}
