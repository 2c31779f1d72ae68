/*
 * Behaviour with a thinks-per-second rate, updated through SlowUpdate, which returns a float.
 */
using UnityEngine;

[SDKScript]
public interface ISlowUpdatable
{
	float GetThinksPerSecond();

	float SlowUpdate(float tickSizes);

	MonoBehaviour GetBehavior();
}
