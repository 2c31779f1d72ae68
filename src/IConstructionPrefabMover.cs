/*
 * Moves a construction ghost to attachment points: it updates ghost data from eye position and
 * direction, snaps to a position and rotation, and tracks byte attachment indices.
 */
using UnityEngine;

public interface IConstructionPrefabMover
{
    void MoveToAttachmentPoint( Vector3 position, Quaternion rotation, bool useSpring );
    void UpdateGhostData( Vector3 eyePosition, Vector3 direction, float castLengthDelta );
    AttachmentPoint GetTargetAttachmentPoint();
    void ResetInternal();
    byte GetCurrentLocalAttachmentIndex();
    byte GetAttachmentIndex();
    /// <summary>
    /// The local attachment index can be stepped one at a time or set directly.
    /// </summary>
    void IncrementLocalAttachmentPoint();
    void SetAttachmentIndex( byte localAttachmentIndex );
    void InvalidateServer();
    GameObject GetGameObject();
}
