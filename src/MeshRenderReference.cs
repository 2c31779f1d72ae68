/*
 * Delivers a baked mesh and its materials to a MeshFilter and MeshRenderer pair on one GameObject.
 * The renderer stays disabled from construction until Set supplies content, and Clear hides it
 * again and drops the mesh.
 */
using UnityEngine;

public class MeshRenderReference : RenderReferenceBase
{
    public MeshFilter Filter;
    public MeshRenderer Renderer;

    public MeshRenderReference(GameObject go)
    {
        Renderer = go.GetOrAddComponent<MeshRenderer>();
        Renderer.enabled = false;

        Filter = go.GetOrAddComponent<MeshFilter>();
    }

    public override void Set(Mesh mesh, Material[] materials)
    {
        Renderer.enabled = true;
        Renderer.sharedMaterials = materials;
        Filter.sharedMesh = mesh;
    }

    public void Clear()
    {
        Renderer.enabled = false;
        Filter.sharedMesh = null;
    }

    public override string ToString()
    {
        return Renderer.name;
    }

    public override GameObject GetGameObject()
    {
        return Renderer.gameObject;
    }
}
