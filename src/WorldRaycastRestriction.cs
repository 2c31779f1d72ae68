/*
 * Serializable ray settings: local origin, direction defaulting to forward, length, collision and
 * valid layer masks, and a required flag.
 */
using System;
using UnityEngine;

[Serializable, SDKScript]
public class WorldRaycastRestriction
{
    public LayerMask CollisionMask;
    public LayerMask ValidMask;
    public Vector3 LocalPosition;
    public bool Required = true;
    public Vector3 Direction = new Vector3(0, 0, 1);
    public float Length = 1;
}
