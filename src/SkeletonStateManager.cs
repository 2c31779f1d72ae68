/*
 * Applies a SkeletonState to bones under this GameObject and can undo it. Initialise builds a
 * name-to-transform table once. SetSkeletonState first reverts the previous state, then records
 * each listed bone's current local TRS in _inverseDelta before applying the new matrix. Revert
 * later uses those records to restore the bones.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkeletonStateManager : MonoBehaviour
{
    private Dictionary<string, Transform> _localBoneNameMapping;
    private Dictionary<Transform, Matrix4x4> _inverseDelta =
        new Dictionary<Transform, Matrix4x4>();

    private void Initialise()
    {
        // The table is built only once, so transforms added later are not mapped.
        if (_localBoneNameMapping != null) { return; }

        // Pre-generate Bone lookup table
        Transform[] localBones = gameObject.GetComponentsInChildren<Transform>();
        _localBoneNameMapping = new Dictionary<string, Transform>();
        for (int i = 0; i < localBones.Length; i++)
        {
            Transform localBone = localBones[i];

            // Keep only the first bone found for each name
            if (_localBoneNameMapping.ContainsKey(localBone.name))
            {
                continue;
            }

            _localBoneNameMapping.Add(localBone.name, localBone);
        }
    }

    public void SetSkeletonState(SkeletonState skeletonState)
    {
        Initialise();

        // Reverting first means the recorded matrices are the pose from before any state was
        // applied. It also empties _inverseDelta, so Add does not meet keys left from the previous
        // call.
        Revert();

        for (int i = 0; i < skeletonState.States.Count; i++)
        {
            SkeletonState.BoneState currentState = skeletonState.States[i];
            string boneName = currentState.BoneName;
            Matrix4x4 trs = currentState.TRS;

            // Throws KeyNotFoundException when a bone name is not found below this object. The Add
            // below throws if States lists the same bone twice.
            Transform localBone = _localBoneNameMapping[boneName];

            Matrix4x4 inverse = Matrix4x4.TRS(
                localBone.localPosition,
                localBone.localRotation,
                localBone.localScale
            );

            _inverseDelta.Add(localBone, inverse);

            localBone.ApplyLocalTRSMatrix(trs);
        }
    }

    private void Revert()
    {
        foreach (KeyValuePair<Transform, Matrix4x4> keyPair in _inverseDelta)
        {
            keyPair.Key.ApplyLocalTRSMatrix(keyPair.Value);
        }
        _inverseDelta.Clear();
    }
}
