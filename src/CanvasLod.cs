/*
 * Shows the canvas only while the world camera is within LodDistance of it, checked on each
 * slow-update tick.
 */
using UnityEngine;

public class CanvasLod : SlowUpdater
{
    private Canvas _canvas;
    private Camera _camera;
    public float LodDistance = 100f;

    public void Awake()
    {
        _canvas = GetComponent<Canvas>();
        _camera = Singleton<WorldCamera>.Instance.Camera;
        _canvas.worldCamera = _camera;
    }

    public override float SlowUpdate(float tickSizes)
    {
        var distance = (_camera.transform.position - transform.position).sqrMagnitude;
        // Squared values are compared to avoid a square root; e.g. 100 gives a limit of 10000.
        _canvas.enabled = distance <= LodDistance*LodDistance;
        return 1f;
    }
}
