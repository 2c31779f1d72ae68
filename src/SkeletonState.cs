/*
 * Stores a serializable pose as a list of bone names with local TRS matrices and applies it by
 * name to a transform hierarchy. StateInternal turns the list into a name-to-matrix lookup on
 * first use and keeps that lookup. As a result, Apply and IsCompatibleWith see States as it was at
 * that first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable, SDKScript(Full = true)]
public class SkeletonState
{
    [Serializable]
    public class BoneState
    {
        public string BoneName;
        public Matrix4x4 TRS;
    }

    public List<BoneState> States = new List<BoneState>();

    private Dictionary<string, Matrix4x4> __stateInternal;
    private Dictionary<string, Matrix4x4> StateInternal
    {
        get
        {
            if (__stateInternal == null)
            {
                __stateInternal = new Dictionary<string, Matrix4x4>();
                for (int i = 0; i < States.Count; i++)
                {
                    // Later entries with the same bone name overwrite earlier ones.
                    __stateInternal[States[i].BoneName] = States[i].TRS;
                }
            }
            return __stateInternal;
        }
    }

    public void Apply(Transform root)
    {
        // Only the root's descendants are matched; the root itself is never posed.
        foreach (Transform transform in root)
        {
            ApplyRecursive(transform);
        }
    }

    private void ApplyRecursive(Transform transform)
    {
        Matrix4x4 trs;
        if (StateInternal.TryGetValue(transform.name, out trs))
        {
            Vector3 newPosition = trs.GetPosition();
            Quaternion newRotation = trs.GetRotation();
            Vector3 newScale = trs.GetScale();

            // Each component is written only when it differs from the current local value.
            if (newPosition != transform.localPosition)
            {
                transform.localPosition = newPosition;
            }

            if (newRotation != transform.localRotation)
            {
                transform.localRotation = trs.GetRotation();
            }

            if (newScale != transform.localScale)
            {
                transform.localScale = trs.GetScale();
            }
        }
        // Recursion continues below unmatched bones, so matches anywhere in the subtree are found.
        foreach (Transform childTransform in transform)
        {
            ApplyRecursive(childTransform);
        }
    }

    public bool IsCompatibleWith(Skeleton skeleton)
    {
        // Every skeleton bone needs an entry. Extra entries are allowed, and an empty Bones array
        // yields true.
        for (int i = 0; i < skeleton.Bones.Length; i++)
        {
            if (!StateInternal.ContainsKey(skeleton.Bones[i].Name))
            {
                return false;
            }
        }
        return true;
    }
}
