/*
 * Swaps a character for a ragdoll. GoRagdoll takes a ragdoll from the pool, copies the baked
 * character mesh onto it and places it at the character's root. It copies the pose bone by bone
 * with SyncTransformsRecursive, then moves TargetRoot 1000 units down in local space to hide the
 * character. Finally it activates the ragdoll and applies an impulse with ApplyImpactForce.
 * GoNormal and OnNetInstantiate put TargetRoot back at the local position saved in Awake.
 */
using UnityEngine;

using System;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using uLink;

public class RagdollManager : HurtMonoBehavior
{
    public GameObject RagdollPrefab;
    public Transform TargetRoot;
    public Transform TransformToMatchRagdollRoot;
    public MeshAttachmentManager MeshAttachmentManager;
    public float ImpactMultiplier = 20;
    /// <summary>
    /// Saved once in Awake; this is the position that GoNormal and OnNetInstantiate restore.
    /// </summary>
    private Vector3 MovedTransformOriginalPosition;

    public void Awake()
    {
        MovedTransformOriginalPosition = (TargetRoot == null) ? Vector3.zero : TargetRoot.transform.localPosition;
    }

    public virtual void OnNetInstantiate()
    {
        TargetRoot.gameObject.transform.localPosition = MovedTransformOriginalPosition;
    }

    public virtual GameObject GoRagdoll(Transform hitTransform, Vector3 ImpactVector)
    {
        if (TargetRoot == null)
        {
            Debug.Log("Ragdoll script not setup properly");
            return null;
        }

        GameObject newDoll = Singleton<GameObjectPool>.Instance.GetPooledObject(RagdollPrefab);

        RagdollMeshManager meshMgr = newDoll.GetComponent<RagdollMeshManager>();
        if (meshMgr != null)
        {
            meshMgr.CopyFromCharacter(MeshAttachmentManager.Baker);
        } else {
            Debug.LogError("Couldnt find ragdoll mesh manager on ragdoll", newDoll);
        }

        // When no match root is set, TargetRoot is written into the field, so later calls keep
        // using it.
        TransformToMatchRagdollRoot = (TransformToMatchRagdollRoot == null) ? TargetRoot : TransformToMatchRagdollRoot;

        // When the match root is inactive in the hierarchy, the ragdoll is placed at this object's
        // own transform instead.
        if (!TransformToMatchRagdollRoot.gameObject.activeInHierarchy)
        {
            newDoll.transform.position = transform.position;
            newDoll.transform.rotation = transform.rotation;
        }
        else
        {
            newDoll.transform.position = TransformToMatchRagdollRoot.transform.position;
            newDoll.transform.rotation = TransformToMatchRagdollRoot.transform.rotation;
        }

        // Copies the character root's world scale as the ragdoll's local scale.
        newDoll.transform.localScale = TargetRoot.lossyScale;

        SyncTransformsRecursive(TransformToMatchRagdollRoot, newDoll.transform, true);

        if (TargetRoot != null)
        {
            // Moving the root away, instead of disabling it, leaves its GameObject active. The
            // saved local position is what later brings it back.
            TargetRoot.localPosition = new Vector3(0, -1000, 0);
        }

        newDoll.SetActive(true);
        // The impulse is applied only after the ragdoll is active, so its rigidbodies exist in the
        // simulation.
        ApplyImpactForce(newDoll.transform, hitTransform, ImpactVector, ImpactMultiplier);

        return newDoll;
    }

    public static void ApplyImpactForce(Transform newDoll, Transform hitTransform, Vector3 ImpactVector, float impactMultiplier)
    {
        // Every rigidbody is set to rest first, so the impulse is the only motion the ragdoll
        // starts with.
        Rigidbody[] rigidbodies = newDoll.GetComponentsInChildren<Rigidbody>();

        for (int i = 0; i < rigidbodies.Length; i++)
        {
            rigidbodies[i].velocity = Vector3.zero;
            rigidbodies[i].angularVelocity = Vector3.zero;
        }

        // The threshold applies to the squared length, so only impacts longer than 1 push the
        // ragdoll. For example, (0.5, 0.5, 0.5) has a squared length of 0.75, so no force is
        // applied.
        if (ImpactVector.sqrMagnitude > 1.0f)
        {
            if (hitTransform != null)
            {
                // The limb is searched for by name through the whole ragdoll hierarchy, so a limb
                // nested deeper also gets the force.
                Transform hitLimb = newDoll.FindDeepChild(hitTransform.name);
                if (hitLimb != null && hitLimb.GetComponent<Rigidbody>() != null)
                {
                    // With the default multiplier of 20, an impact of (0, 0, 2) gives an impulse
                    // of (0, 0, 40) on the limb named like the hit transform. If that limb has no
                    // Rigidbody, no force is applied at all.
                    hitLimb.GetComponent<Rigidbody>().AddForce(ImpactVector * impactMultiplier, ForceMode.Impulse);
                }
            }
            else
            {
                for (int i = 0; i < rigidbodies.Length; i++)
                {
                    // With no hit transform, every body gets the impulse scaled by its own random
                    // factor between 0.5 and 1.5, which spreads the limbs apart.
                    rigidbodies[i].AddForce(ImpactVector * impactMultiplier * UnityEngine.Random.Range(0.5f, 1.5f), ForceMode.Impulse);
                }
            }
        }
    }

    public virtual void GoNormal()
    {
        if (TargetRoot == null)
        {
            Debug.Log("Ragdoll script not setup properly");
            return;
        }

        if (TargetRoot != null)
        {
            TargetRoot.gameObject.transform.localPosition = MovedTransformOriginalPosition;
        }
    }

    /// <summary>
    /// Walks the target hierarchy and copies world position and rotation from the source transform
    /// of the same name. If a target child has no direct source counterpart, the walk goes one
    /// source level deeper with foundMatch false, so the target itself is not moved. For example,
    /// target Hips/Spine and source Hips/Root/Spine: Find("Spine") fails on Hips, then the call
    /// with Root finds Spine there.
    /// </summary>
    public virtual void SyncTransformsRecursive(Transform source, Transform target, bool foundMatch)
    {
        if (foundMatch)
        {
            target.position = source.position;
            target.rotation = source.rotation;
        }

        int childCount = target.childCount;

        for (int i = 0; i < childCount; i++)
        {
            Transform t = target.GetChild(i);
            // Children that carry a skinned mesh are not bones and keep their own placement.
            if (t.GetComponent<SkinnedMeshRenderer>() != null) // ignore skinned meshes
            {
                continue;
            }

            Transform child = target.GetChild(i);
            string name = child.name;
            Transform sourceChild = source.Find(name);

            int sourcechildCount = source.childCount;

            if (sourceChild != null)
            {
                SyncTransformsRecursive(sourceChild, child, true);
            }

            if (sourceChild == null)
            {
                for (int j = 0; j < sourcechildCount; j++)
                {
                    Transform newSourceChild = source.GetChild(j);
                    SyncTransformsRecursive(newSourceChild, target, false);
                }
            }
        }
    }
}
