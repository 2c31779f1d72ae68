// Stand-in for Sonic Ether natural bloom and DeluxeEyeAdaptation (camera image effects): MonoBehaviours whose
// enabled state is kept; nothing is drawn.
using UnityEngine;

public class SENaturalBloomAndDirtyLens : MonoBehaviour
{
}

public class DeluxeEyeAdaptation : MonoBehaviour
{
}
