using UnityEngine;

/// <summary>
/// Server side of a usable redirect: a transform that stands in for another object's usable
/// device. Looked up by transform through RefTrackedBehavior, and converts to the target's
/// BaseUsableDevice (null when there is none), so lookups land on the real device.
/// </summary>
public class UsableRedirectServer : RefTrackedBehavior<UsableRedirectServer>
{
	public GameObject Target;

	public BaseUsableDevice GetRedirectTarget()
	{
		if (Target == null)
		{
			return null;
		}
		BaseUsableDevice device = RefTrackedBehavior<BaseUsableDevice>.GetByTransform(Target.transform);
		if (device == null)
		{
			device = Target.GetComponent<BaseUsableDevice>();
		}
		return device;
	}

	public static implicit operator BaseUsableDevice(UsableRedirectServer redirect)
	{
		return redirect == null ? null : redirect.GetRedirectTarget();
	}
}
