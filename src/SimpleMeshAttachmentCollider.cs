/*
 * On Awake, combines the listed static attachment configurations at the ColliderLod level into one
 * mesh through a MeshCombiner job. The result goes to a MeshCollider on this object. A null or
 * empty list skips baking.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class SimpleMeshAttachmentCollider : HurtMonoBehavior
{
    public List<StaticMeshAttachmentConfiguration> Configs = new List<StaticMeshAttachmentConfiguration>();
    public ELODState ColliderLod = ELODState.Low;

    public void Awake()
    {
        Invalidate();
    }

    public void Invalidate()
    {
        if (Configs.IsNullOrEmpty())
        {
            return;
        }

        MeshColliderReference baker = new MeshColliderReference(gameObject);
        BakeJob c = MeshCombiner.CreateJob(baker, ColliderLod, new Mesh());
        for (int i = 0; i < Configs.Count; i++)
        {
            c.AddToJob(Configs[i]);
        }

        MeshCombiner.SubmitJob(c);
    }
}
