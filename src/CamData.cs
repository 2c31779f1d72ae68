/*
 * Holds one snapshot of world-space camera, aim, fire and root poses, plus weapon inaccuracy, a
 * first-person flag and a sighted amount, with no behaviour of its own.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class CamData
{
    /// <summary>
    /// Rotations start at identity because a default Unity quaternion is all zeros and is not a
    /// usable rotation.
    /// </summary>
    public Quaternion CamRotationWorldSpace = Quaternion.identity;
    public Vector3 CamPivotWorldSpace;
    public Vector3 CamPositionWorldSpace;
    public Quaternion AimCamRotationWorldSpace = Quaternion.identity;
    public Vector3 AimCamPositionWorldSpace;
    public Vector3 FirePositionWorldSpace;
    public Vector3 FireDirectionWorldSpace;
    public Quaternion FireRotationWorldSpace = Quaternion.identity;
    public Vector3 RootPosition;
    public Quaternion RootRotation = Quaternion.identity;
    public float WeaponInacuracy;
    public bool IsFPS;
    public float SightedAmount;
}
