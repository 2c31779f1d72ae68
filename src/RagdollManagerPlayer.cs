/*
 * Player version of the ragdoll swap. Its root is the high-detail animator transform taken from
 * EntityReferenceCache, and the ragdoll mesh is copied from the render manager's baker.
 * OnNetInstantiate must run before GoRagdoll or GoNormal; until then the root is null and both
 * methods log and return. GoRagdoll returns the ragdoll's camera focus when there is one,
 * otherwise the ragdoll itself.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using uLink;

public class RagdollManagerPlayer : RagdollManager
{
    Transform _targetRoot;
    private EntityReferenceCache _refCache;
    public string standardString = string.Empty;
    public string lodString = string.Empty;

    private static readonly Dictionary<string, string> _boneLookup = new Dictionary<string, string>();

    private static string GetBoneLookup(string bone)
    {
        string alternative;
        if (!_boneLookup.TryGetValue(bone, out alternative))
        {
            alternative = bone.Replace("Player:LOD:", "Player:");
        }
        return alternative;
    }

    /// <summary>
    /// Does not call the base method. TargetRoot and the position saved in Awake are not used here,
    /// and the player root always rests at the local origin.
    /// </summary>
    public override void OnNetInstantiate()
    {
        _targetRoot = GetComponent<EntityReferenceCache>().RenderManager.AnimationInputs.HighAnimator.transform;
        _targetRoot.gameObject.transform.localPosition = Vector3.zero;
        _refCache = GetComponent<EntityReferenceCache>();
    }


    /// <summary>
    /// Unlike the base version, this does not copy scale or fill TransformToMatchRagdollRoot. The
    /// pose is matched directly against the animator root.
    /// </summary>
    public override GameObject GoRagdoll(Transform hitTransform, Vector3 ImpactVector)
    {
        if (_targetRoot == null)
        {
            Debug.Log("Ragdoll script not setup properly");
            return null;
        }

        GameObject newDoll = Singleton<GameObjectPool>.Instance.GetPooledObject(RagdollPrefab);

        RagdollMeshManager meshMgr = newDoll.GetComponent<RagdollMeshManager>();
        if (meshMgr != null)
        {
            meshMgr.CopyFromCharacter(_refCache.RenderManager.MeshManager.Baker);
        }
        else
        {
            Debug.LogError("Couldnt find ragdoll mesh manager");
        }

        if (!_targetRoot.gameObject.activeInHierarchy)
        {
            newDoll.transform.position = transform.position;
            newDoll.transform.rotation = transform.rotation;
        }
        else
        {
            newDoll.transform.position = _targetRoot.transform.position;
            newDoll.transform.rotation = _targetRoot.transform.rotation;
        }

        SyncTransformsRecursive(_targetRoot, newDoll.transform, true);

        // Hides the character by moving it 1000 units down locally. GoNormal puts it back at zero.
        _targetRoot.gameObject.transform.localPosition = new Vector3(0, -1000, 0);

        newDoll.SetActive(true);
        ApplyImpactForce(newDoll.transform, hitTransform, ImpactVector, ImpactMultiplier);

        // Callers receive the object to follow: the camera focus transform's GameObject if the
        // mesh manager has one, otherwise the ragdoll root.
        return meshMgr == null || meshMgr.CameraFocus == null ? newDoll : meshMgr.CameraFocus.gameObject;
    }

    public override void GoNormal()
    {
        if (_targetRoot == null)
        {
            Debug.Log("Ragdoll script not setup properly");
            return;
        }

        _targetRoot.gameObject.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Same name-matching walk as the base class. Skinned mesh children are skipped, and a missing
    /// direct match makes the walk look one source level deeper.
    /// </summary>
    public override void SyncTransformsRecursive(Transform source, Transform target, bool foundMatch)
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
