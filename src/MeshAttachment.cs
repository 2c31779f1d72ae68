/*
 * Stores raw mesh arrays for an attachment: vertices, two UV sets, normals, tangents and
 * triangles.
 */
using UnityEngine;

[SDKScript(Full = true)]
public abstract class MeshAttachment : ScriptableObject {
    public Vector3[] Verts;
    public Vector2[] UVs;
    public Vector2[] CustomisationUVs;
    public Vector3[] Normals;
    public Vector4[] Tangents;
    public int[] Triangles;
}
