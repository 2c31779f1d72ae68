/*
 * Wraps a SkinnedMeshRenderer on a given object, adding one if missing, and feeds it bones, meshes
 * and materials.
 */
using UnityEngine;

public class SkinnedRenderReference : RenderReferenceBase
{
    private readonly SkinnedMeshRenderer _renderer;
    /// <summary>
    /// Once SetBounds is called, later Set calls keep those bounds instead of taking the mesh's.
    /// </summary>
    private bool _overrideBounds;
    
    public SkinnedRenderReference(GameObject go, Transform[] bones)
    {
        _renderer = go.GetOrAddComponent<SkinnedMeshRenderer>();
        _renderer.bones = bones;
    }

    public SkinnedMeshRenderer Renderer
    {
        get { return _renderer; }
    }

    public void SetBounds(Bounds bounds)
    {
        _renderer.localBounds = bounds;
        _overrideBounds = true;
    }

    public override void Set(Mesh mesh, Material[] materials)
    {
        _renderer.sharedMesh = mesh;
        _renderer.sharedMaterials = materials;
        if (!_overrideBounds && mesh != null)
        {
            _renderer.localBounds = mesh.bounds;
        }
    }

    /// <summary>
    /// Disables the renderer and drops its mesh; materials and bones stay assigned.
    /// </summary>
    public void Clear()
    {
        _renderer.enabled = false;
        _renderer.sharedMesh = null;
    }

    public override string ToString()
    {
        return _renderer.name;
    }

    public override GameObject GetGameObject()
    {
        return _renderer.gameObject;
    }
}
