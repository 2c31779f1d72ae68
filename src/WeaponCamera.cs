/*
 * Lazily caches its Camera. Hide renders no layers, and Show renders only layer 26.
 */
using UnityEngine;

public class WeaponCamera : Singleton<WeaponCamera>
{
    private Camera _camera;

    public Camera Camera
    {
        get { return _camera ?? (_camera = GetComponent<Camera>()); }
    }

    public void Hide()
    {
        Camera.cullingMask = 0;
    }

    public void Show()
    {
        Camera.cullingMask = 1 << 26;
    }
}
