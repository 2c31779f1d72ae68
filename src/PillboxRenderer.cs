/*
 * Drives the door's rendering. Each frame it picks a moving or static material from the camera's
 * rendering path and the object's height. Before each render it feeds the shader a _YLevel derived
 * from that height. On headless builds both materials are destroyed once proxies resolve.
 */
using UnityEngine;

public class PillboxRenderer : HurtMonoBehavior, IPostProxyResolutionCallback
{
    private Camera _camera;
    public Material MovingMaterial;
    public Material ForwardStaticMaterial;
    public float YLevel;
    /// <summary>
    /// Static, so every instance shares one block created by the first Awake; each render writes
    /// its own value into it before applying it.
    /// </summary>
    private static MaterialPropertyBlock _materialPropertyBlock;
    private MeshRenderer _renderer;
    private DoorPillboxClient _doorPillboxClient;

    public void Awake()
    {
        _camera = Singleton<WorldCamera>.Instance.Camera;
        _renderer = GetComponent<MeshRenderer>();
        this._doorPillboxClient = this.GetComponentInParent<DoorPillboxClient>();
        if (_materialPropertyBlock == null)
        {
            _materialPropertyBlock = new MaterialPropertyBlock();
        }
    }

    public void OnWillRenderObject()
    {
        // Height as a fraction of the open height, clamped: with OpenPosition.y of 2, a local y of
        // 1 gives 0.5 and a local y of 0 gives 0.3.
        this.YLevel = Mathf.Clamp(this.transform.localPosition.y / this._doorPillboxClient.OpenPosition.y, 0.3f, 0.7f);
        _materialPropertyBlock.SetFloat("_YLevel", YLevel);
        _renderer.SetPropertyBlock(_materialPropertyBlock);
    }

    private void Update()
    {
            //If the camera has deferred shading, always render the moving material
        if (_camera.actualRenderingPath == RenderingPath.DeferredShading)
        {
            _renderer.sharedMaterial = MovingMaterial;
        }
        else //If the camera is on forward rendering, either render the moving material, or, when the door is closed/not moving, render a static material
        {
            if (this.transform.localPosition.y > 0.2f)
            {
                _renderer.sharedMaterial = MovingMaterial;
            }
            else
            {
                _renderer.sharedMaterial = ForwardStaticMaterial;
            }
        }
    }

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            MovingMaterial.TryDestroyImmediate();
            ForwardStaticMaterial.TryDestroyImmediate();
        }
    }
}
