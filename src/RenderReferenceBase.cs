/*
 * Abstract target for a bake result: Set receives the mesh and its materials, and GetGameObject
 * exposes the host object.
 */
using UnityEngine;

[SDKScript(true)]
public abstract class RenderReferenceBase
{
    public abstract void Set(Mesh mesh, Material[] materials);

    public abstract GameObject GetGameObject();
}
