/*
 * Delivers a baked mesh to a MeshCollider on the given GameObject, adding the collider if it is
 * missing. The materials passed to Set are ignored, and Clear only disables the collider.
 */
using UnityEngine;

public class MeshColliderReference : RenderReferenceBase
{
    public MeshCollider Collider;

    public MeshColliderReference(GameObject go)
    {
        Collider = go.GetOrAddComponent<MeshCollider>();
    }

    public override void Set(Mesh mesh, Material[] materials)
    {
        Collider.sharedMesh = mesh;
    }

    public override GameObject GetGameObject()
    {
        return Collider.gameObject;
    }

    public void Clear()
    {
        Collider.enabled = false;
    }

    public override string ToString()
    {
        return Collider.name;
    }
}
