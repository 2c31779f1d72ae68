using UnityEngine;

public class WorldCamera : Singleton<WorldCamera>
{
    /// <summary>
    /// Returns the vertical FoV to apply; its result goes straight to Camera.fieldOfView.
    /// </summary>
    public delegate float FovCalculation(EntityReferenceCache playerRefCache, float defaultFoV);

    // Allows us to modify the FoV of a particular character
    public FovCalculation OverridenFoV;

    public float BaseFoV
    {
        get;
        private set;
    }

    private Camera _camera;

    public override void Awake()
    {
        // Set before base.Awake so BaseFoV is 60 until options arrive.
        BaseFoV = 60;
        base.Awake();

        // Unlike CameraManager this does not check HasInstance, so an OptionsManager must exist.
        Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
    }

    void OnOptionsInvalidated(OptionsConfiguration options)
    {
        BaseFoV = options.FoV;
    }

    /// <summary>
    /// Sets the FOV for the camera calculation method for the HFOV setting
    /// </summary>
    public void OverrideFov(FovCalculation fov)
    {
        OverridenFoV = fov;
    }

    /// <summary>
    /// Clears a method set by OverrideFov
    /// </summary>
    public void ClearFovOverride()
    {
        OverridenFoV = null;
    }

    public Camera Camera
    {
        get { return _camera ?? (_camera = GetComponent<Camera>()); }
    }

    public void OnPreCull()
    {
        // Player returns null
        if(OverridenFoV != null && Singleton<GameManager>.Instance.FocusedPlayerReferenceCache != null)
        {
            // An override bypasses the horizontal-to-vertical conversion and must return a
            // vertical FoV itself.
            Camera.fieldOfView = OverridenFoV.Invoke(Singleton<GameManager>.Instance.FocusedPlayerReferenceCache, BaseFoV);
        }
        else
        {
            Camera.fieldOfView = HorizontalToVerticalFoV(BaseFoV, Camera);
        }
    }

    /// <summary>
    /// Convert horizontal field of view to vertical fov (so we can set horizontal instead)
    /// </summary>
    public static float HorizontalToVerticalFoV(float horizontalFoV, Camera cameraRef)
    {
        if(cameraRef == null)
        {
            Debug.LogError("null camera sent to HorizontalToVerticalFoV()");
            return horizontalFoV;
        }

        float horz = horizontalFoV * Mathf.Deg2Rad;
        // vertical = 2 atan(tan(h/2) / aspect); e.g. 90 degrees horizontal at 16:9 gives about
        // 58.7 vertical.
        float vert = Mathf.Tan(horz * 0.5f) / cameraRef.aspect;
        float angle = Mathf.Atan(vert) * 2;
        return angle * Mathf.Rad2Deg;
    }
}
