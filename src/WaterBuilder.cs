/*
 * At runtime, has HurtWaterAssetBuilder choose the water material again whenever graphics options
 * change. It also feeds biome fog values into the renderer before each render. Rebake copies
 * WaterMesh and keeps only the triangles not covered by level geometry, as judged by downward
 * raycasts against CastMask. It then merges vertices by position and assigns the result to the
 * MeshFilter and a MeshCollider. Headless builds skip both the options work and the fog work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SDKScript(Full = true)]
public class WaterBuilder : MonoBehaviour
{
    public bool         IsDebug;
    public LayerMask    CastMask;
    public Mesh         WaterMesh;
    public Material     WaterMaterial;

    Renderer _renderer;
    /// <summary>
    /// One block is shared by every instance. Each render overwrites all three fog values before
    /// applying it, so no values carry over from another object.
    /// </summary>
    static MaterialPropertyBlock _materialPropertyBlock;

    #region API
    public void Awake()
    {
	    _renderer = GetComponent<Renderer>();

	    // Headless builds cache the renderer but never subscribe to option changes.
	    if (GameManager.Instance.HeadlessBuild)
	    {
		    return;
	    }

	    OptionsManager.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
	    var currentOptions = OptionsManager.Instance.CurrentOptions;
	    // Applies the current options right away, so the material is set before any invalidation
	    // arrives.
	    OnOptionsInvalidated(currentOptions);
    }

    public void OnDestroy()
    {
	    // The options manager may already be gone during teardown, so the listener is removed only
	    // when it still exists.
	    if (OptionsManager.HasInstance())
	    {
		    OptionsManager.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
	    }
    }

    private void OnOptionsInvalidated(OptionsConfiguration currentOptions)
    {
	    HurtWaterAssetBuilder builder = RuntimeAssetManager.Instance.HurtWaterBuilderProxy;

	    if (builder != null)
	    {
		    // If any one of these options is on, the material that uses depth is chosen; otherwise
		    // the no-depth material is used.
		    bool hasDepthTexture = currentOptions.EyeAdaptation ||
		                           currentOptions.AtmosphericScattering || 
		                           currentOptions.RenderingPath == OptionsConfiguration.ERenderPath.Deferred ||
		                           currentOptions.ShadowQuality != OptionsConfiguration.EShadowQuality.Off ||
								   currentOptions.SSAOOn;

		    builder.Build(this, hasDepthTexture);
	    }
    }

    /// <summary>
    /// Called once for each camera that renders this object, so the fog values follow
    /// PostEffectManager's current biome fog.
    /// </summary>
    public void OnWillRenderObject()
    {
	    if (GameManager.Instance.HeadlessBuild || !PostEffectManager.HasInstance())
	    {
		    return;
	    }

	    if (_materialPropertyBlock == null)
	    {
		    _materialPropertyBlock = new MaterialPropertyBlock();
	    }

	    _materialPropertyBlock.SetColor("_FogColor", PostEffectManager.Instance.BiomeFogColor);
	    _materialPropertyBlock.SetFloat("_FogStart", PostEffectManager.Instance.BiomeFogStartDistance);
	    _materialPropertyBlock.SetFloat("_FogEnd", PostEffectManager.Instance.BiomeFogEndDistance);

	    _renderer.SetPropertyBlock(_materialPropertyBlock);
    }
    #endregion


    #region Building
    public void Rebake()
    {
        Mesh waterMesh = WaterMesh;
        if(waterMesh == null)
        {
            Debug.LogError("Water Mesh was null!", this);
            return;
        }

        transform.SetParent(this.transform);
        gameObject.layer = 4;

        var meshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();
        meshRenderer.material = WaterMaterial;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var mesh = gameObject.GetOrAddComponent<MeshFilter>();

        if(mesh.sharedMesh)
        {
        }
        
        List<Vector3> meshVerts = new List<Vector3>(waterMesh.vertices);

        int[] triangles = waterMesh.triangles;
        List<int> goodTriangles = new List<int>();
        // Keeps a triangle if any corner passes Check. Otherwise it falls back to sampling points
        // inside the triangle.
        for(int i = 0; i < triangles.Length; i += 3)
        {
            int a = triangles[i];
            int b = triangles[i+1];
            int c = triangles[i+2];
            
            Vector3 v1 = meshVerts[a], v2 = meshVerts[b], v3 = meshVerts[c];

            if( Check( v1 ) || Check( v2 ) || Check( v3 ) )
            {
                goodTriangles.Add(a);
                goodTriangles.Add(b);
                goodTriangles.Add(c);
            }
            else if( HeavyCheck(v1, v2, v3) )
            {
                goodTriangles.Add(a);
                goodTriangles.Add(b);
                goodTriangles.Add(c);
            }
        }

        // If nothing survives, the mesh filter and collider keep their current meshes.
        if(goodTriangles.Count == 0) return;

        triangles = goodTriangles.ToArray();

        //Remove excess vertices/normal/uvs for better performance
        Vector3[] verticesArr = meshVerts.ToArray();
        Vector2[] uvArr       = waterMesh.uv;
        Vector4[] tangentsArr = waterMesh.tangents;

        List<Vector3>  verticesPruned = new List<Vector3>();
        List<Vector2>  uvPruned       = new List<Vector2>();
        List<Vector4>  tangentPruned  = new List<Vector4>();
        // Merges vertices that share a position, keeping the first one's UV and tangent, and
        // remaps the indices. For example, indices [5,6,7,6,7,8] become [0,1,2,1,2,3]. The linear
        // search makes this quadratic in the number of kept indices.
        for(int i = 0; i < triangles.Length; i++)
        {
            int index = triangles[i];

            Vector3 v = verticesArr[index];
            Vector2 u = uvArr[index];
            Vector4 t = tangentsArr[index];

            int repeatIndex = -1;
            for(int v2 = 0; v2 < verticesPruned.Count; v2++)
            {
                if(v == verticesPruned[v2])
                {
                    repeatIndex = v2;
                    break;
                }
            }

            if(repeatIndex < 0)
            {                   
                repeatIndex = verticesPruned.Count;
                verticesPruned.Add(v);
                uvPruned.Add(u);
                tangentPruned.Add(t);
            }

            triangles[i] = repeatIndex;
        }

        Mesh bakedMesh = new Mesh();

        bakedMesh.SetVertices(verticesPruned);
        bakedMesh.SetTriangles(triangles.ToList(), 0);
        bakedMesh.SetUVs(0, uvPruned);            
        // Normals are recalculated rather than copied because the merged vertices may join faces
        // with different original normals.
        bakedMesh.RecalculateNormals();
        bakedMesh.RecalculateBounds();

        bakedMesh.SetTangents(tangentPruned);

        mesh.sharedMesh = bakedMesh;

        var collider = gameObject.GetOrAddComponent<MeshCollider>();
        collider.sharedMesh = bakedMesh;
    }

    /// <summary>
    /// Tests up to 100 random points spread uniformly over the triangle, using the square-root
    /// barycentric form, and stops at the first one that passes Check. Because the points are
    /// random, repeated bakes can keep different triangles.
    /// </summary>
    bool HeavyCheck(Vector3 v1p, Vector3 v2p, Vector3 v3p)
    {
        for (int i = 0; i < 100; i++)
        {
            float r = UnityEngine.Random.value;
            float s = UnityEngine.Random.value;

            Vector3 pointOnMesh = (1 - Mathf.Sqrt(r)) * v1p + Mathf.Sqrt(r) * (1 - s) * v2p + Mathf.Sqrt(r) * s * v3p;
            if(Check(pointOnMesh)) return true;
        }
        return false;
    }

    /// <summary>
    /// Casts down from 2000 units above the vertex for 2001 units, so the ray reaches 1 unit below
    /// it. A miss passes. A hit passes only if it lies within 1 unit of the vertex. With the vertex
    /// at y = 0, ground at y = 5 fails and ground at y = -0.5 passes.
    /// </summary>
    bool Check(Vector3 vert)
    {
        LayerMask levelGeometryMask = CastMask;
                    
        Vector3 worldVert = transform.TransformPoint(vert);

        Vector3 castPos = worldVert + Vector3.up * 2000f;
        RaycastHit hit;
        if(Physics.Raycast(castPos, Vector3.down, out hit, 2001f, levelGeometryMask))
        {
            if((hit.point - worldVert).magnitude > 1f)
            {
                if(IsDebug) Debug.Log("Raycast Succeeded but was beyond threshold: Cast Position " +  castPos);
                return false;
            }
            else
            {
                if(IsDebug)
                {
                    Debug.Log("Raycast Succeeded and was ok. CastPos: " +  castPos);
                    Debug.DrawLine(castPos, castPos + Vector3.down * 2000f, Color.green, 40);
                }
                return true;
            }
        }
        else
        {
            if(IsDebug)
            {
                Debug.Log("Raycast Failed: Cast Position " +  castPos);
                Debug.DrawLine(castPos, castPos + Vector3.down * 2000f, Color.red, 40);
            }
            return true;
        }
    }     

    public void OnDrawGizmos()
    {
        // Draws a 10-unit cube at every vertex of the baked mesh, and only in debug mode.
        if(!IsDebug) return;

        var mf = GetComponent<MeshFilter>();
        var mesh = mf.sharedMesh;
        var vertices = mesh.vertices;
        foreach(var vert in vertices)
        {
            var worldVert = transform.TransformPoint(vert);
            Gizmos.DrawCube(worldVert, Vector3.one * 10f);
        }     
    }
    #endregion
}
