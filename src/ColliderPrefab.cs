/*
 * Empty marker component by which a builder finds the instantiated collider object among an item's
 * children.
 */
using UnityEngine;

[SDKScript]
public class ColliderPrefab : MonoBehaviour
{
    
}
