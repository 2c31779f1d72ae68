/*
 * Reports the SDK version and the oldest version it is still compatible with; both are the same
 * version.
 */
using UnityEngine;

[SDKScript(Full=true)]
public static class HurtworldSDK
{
	public static System.Version Version
	{
		get {
			return new System.Version("0.2.0.0");
		}
	}
	
	public static System.Version LastCompatibleVersion
	{
		get {
			return new System.Version("0.2.0.0");
		}
	}
}
