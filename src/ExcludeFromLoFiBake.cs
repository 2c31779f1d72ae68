using UnityEngine;

/// <summary>
/// Put on a mesh to leave it out of the low-detail static bake.
/// </summary>
public class ExcludeFromLoFiBake : MonoBehaviour
{
}
