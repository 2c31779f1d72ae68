/*
 * Copies meshes: Clone rebuilds a mesh with the same channels, bone data and sub-meshes, while
 * GetSubmeshAsMesh cuts one sub-mesh out into a standalone mesh with one sub-mesh. That mesh's
 * vertices are renumbered so unused ones are dropped, and its bounds are recomputed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh copies.
/// </summary>
public static class MeshExtensions
{
	/// <summary>
	/// A new mesh with the same vertex data and sub-meshes.
	/// </summary>
	public static Mesh Clone(this Mesh mesh)
	{
		Mesh copy = new Mesh();
		copy.name = mesh.name;
		copy.vertices = mesh.vertices;
		copy.normals = mesh.normals;
		copy.tangents = mesh.tangents;
		copy.uv = mesh.uv;
		copy.colors = mesh.colors;
		copy.boneWeights = mesh.boneWeights;
		copy.bindposes = mesh.bindposes;
		// The sub-mesh count must be set before SetTriangles can fill each index in the loop
		// below.
		copy.subMeshCount = mesh.subMeshCount;
		for (int i = 0; i < mesh.subMeshCount; i++)
		{
			copy.SetTriangles(mesh.GetTriangles(i), i);
		}
		copy.bounds = mesh.bounds;
		return copy;
	}

	/// <summary>
	/// One sub-mesh as a mesh of its own, holding only the vertices its triangles use.
	/// </summary>
	public static Mesh GetSubmeshAsMesh(this Mesh mesh, int submesh)
	{
		int[] triangles = mesh.GetTriangles(submesh);
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		Vector4[] tangents = mesh.tangents;
		Vector2[] uv = mesh.uv;
		Color[] colors = mesh.colors;

		// Maps an old vertex index to its index in the new arrays, so a vertex shared by several
		// triangles is copied once; for triangles 5,7,9,5,9,2 the new indices are 0,1,2,0,2,3 and
		// four vertices are kept.
		var remap = new Dictionary<int, int>();
		var newVertices = new List<Vector3>();
		var newNormals = new List<Vector3>();
		var newTangents = new List<Vector4>();
		var newUv = new List<Vector2>();
		var newColors = new List<Color>();
		int[] newTriangles = new int[triangles.Length];
		for (int i = 0; i < triangles.Length; i++)
		{
			int old = triangles[i];
			int index;
			if (!remap.TryGetValue(old, out index))
			{
				index = newVertices.Count;
				remap[old] = index;
				newVertices.Add(vertices[old]);
				// A channel is copied only when the source has one entry per vertex; otherwise its
				// list stays empty and the result has no such channel.
				if (normals.Length == vertices.Length) newNormals.Add(normals[old]);
				if (tangents.Length == vertices.Length) newTangents.Add(tangents[old]);
				if (uv.Length == vertices.Length) newUv.Add(uv[old]);
				if (colors.Length == vertices.Length) newColors.Add(colors[old]);
			}
			newTriangles[i] = index;
		}

		Mesh result = new Mesh();
		result.name = mesh.name + "_" + submesh;
		result.vertices = newVertices.ToArray();
		result.normals = newNormals.ToArray();
		result.tangents = newTangents.ToArray();
		result.uv = newUv.ToArray();
		result.colors = newColors.ToArray();
		result.triangles = newTriangles;
		result.RecalculateBounds();
		return result;
	}
}
