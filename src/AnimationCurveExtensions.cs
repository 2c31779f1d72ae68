using UnityEngine;

[SDKScript(Full=true)]
public static class AnimationCurveExtensions
{
    public static float Extrapolate(this AnimationCurve curve, float time)
    {
		// at least two keys required
	    if (curve.length == 0)
		    return 0f;

	    if (curve.length == 1)
		    return curve.Evaluate(time);
		
		// how many cycles to past or future
		var start = curve.keys[0];
		var end = curve.keys[curve.length - 1];
		var keyTimeDelta = end.time - start.time;
		
		// Each whole cycle shifts the curve by end minus start value; keys (0,0) and (2,1) at time
		// 5 give 2 plus the curve at 1.
		var cycles = (time - start.time) / keyTimeDelta;
		var valueDelta = end.value - start.value;

		// current loop / cycle * delta
		var curveOffsetValue = Mathf.Floor(cycles) * valueDelta;
		
		// check which direction
		int dir = 1;
		var cyclesFrac = Mathfx.Frac(cycles);
		if (cyclesFrac < 0f)
		{
			dir = -1;
			cyclesFrac = (keyTimeDelta + cyclesFrac * keyTimeDelta) / keyTimeDelta;
		}
		
		// lerp curve from the beginning
		var curveValue = curve.Evaluate(start.time + cyclesFrac * keyTimeDelta) - start.value;
		
		// calculated curve value
		curveValue *= dir;
		curveValue += curveOffsetValue;
		
		return curveValue;
    }
}
