// Stand-in for Time of Day (TOD, sky package) camera effects: image effects that keep their enabled state; nothing is drawn.
using UnityEngine;

public class TOD_Rays : MonoBehaviour
{
}

public class TOD_Scattering : MonoBehaviour
{
}
