using UnityEngine;
using uLink;

/// <summary>
/// Time extensions.
/// </summary>
public static class TimeExtensions
{
	/// <summary>
	/// transforms unity time to networked time
	/// </summary>
	/// <param name="unityTime">Unity time.</param>
	public static float ToNetworkTime(this float unityTime)
	{
		// Shifts by the current gap between server time and Time.time. With Time.time at 100 and
		// server time at 1000, local time 105 maps to 1005.
		return unityTime - Time.time + (float)NetworkTime.serverTime;
	}

	/// <summary>
	/// transforms networked time to unity time
	/// </summary>
	/// <param name="unityTime">Network time.</param>
	public static float ToUnityTime(this float unityTime)
	{
		// Inverse of ToNetworkTime: 1005 maps back to 105 while the gap is unchanged.
		return unityTime - (float)NetworkTime.serverTime + Time.time;
	}
}
