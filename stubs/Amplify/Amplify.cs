// Stand-in for Amplify Color/Motion/Occlusion (camera image effects): MonoBehaviours that keep their settings;
// nothing is drawn.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public float BlendAmount;
}

public class AmplifyMotionEffect : MonoBehaviour
{
}

public class AmplifyMotionObject : MonoBehaviour
{
}

public class AmplifyOcclusionBase : MonoBehaviour
{
	public enum ApplicationMethod
	{
		PostEffect,
		Deferred,
		Debug,
	}

	public enum PerPixelNormalSource
	{
		None,
		Camera,
		GBuffer,
		GBufferOctaEncoded,
	}

	public ApplicationMethod ApplyMethod = ApplicationMethod.PostEffect;
	public PerPixelNormalSource PerPixelNormals = PerPixelNormalSource.Camera;
}

public class AmplifyOcclusionEffect : AmplifyOcclusionBase
{
}
