/*
 * Holds mesh data in plain lists and writes it into a Unity Mesh. Each entry of Tris is the index
 * list for one submesh. Normals, Tangents and UVs must each be empty or the same length as Verts.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class SimpleStaticMeshData
{
 
    public List<Vector3> Verts = new List<Vector3>();
    public List<Vector3> Normals = new List<Vector3>();
    public List<Vector4> Tangents = new List<Vector4>();
    public List<Vector2> UVs = new List<Vector2>();
    public List<List<int>> Tris = new List<List<int>>();

    public void ToMesh(Mesh mesh)
    {
        // Clearing first removes old triangles, so they cannot point past a shorter new vertex
        // array.
        mesh.Clear();
		mesh.vertices = Verts.ToArray();
		mesh.normals = Normals.ToArray();
        mesh.tangents = Tangents.ToArray();
		mesh.uv = UVs.ToArray();
        mesh.subMeshCount = Tris.Count;
        for (int i = 0; i < Tris.Count; i++)
        {
            // Submesh i gets Tris[i], so the submesh order follows the list order.
            mesh.SetTriangles(Tris[i], i);
        }
		mesh.RecalculateBounds();
    }
}
