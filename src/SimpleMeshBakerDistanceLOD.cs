/*
 * Each frame, picks a LOD level for the MeshAttachmentBaker on the same object from its distance
 * to the camera position cached by CameraManager. If no baker is found in Awake, the component
 * destroys itself.
 */
using UnityEngine;

[SDKScript()]
public class SimpleMeshBakerDistanceLOD : MonoBehaviour
{
    public float MediumLODDistance = 15f;
    public float LowLODDistance = 50f;
    public float CullDistance = 100f;

    private MeshAttachmentBaker _baker;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
        _baker = GetComponent<MeshAttachmentBaker>();
        if (_baker == null)
        {
            Debug.LogWarning(
                $"{nameof(SimpleMeshBakerDistanceLOD)} on {name} couldn't find a {nameof(MeshAttachmentBaker)} so it will destroy itself",
                this);
            Destroy(this);
        }
    }

    void Update()
    {
        // Skips the frame while no CameraManager instance exists.
        if (!CameraManager.HasInstance())
        {
            return;
        }

        Vector3 position = CameraManager.Instance.PositionCache;

        // Comparing squared distances avoids a square root. With the defaults, 10 gives High, 30
        // Medium, 70 Low, and 100 or more Off. The bands are checked in order, so the thresholds
        // need to ascend for every band to be reachable.
        float distanceSqr = (_transform.position - position).sqrMagnitude;
        if (distanceSqr < MediumLODDistance * MediumLODDistance)
        {
            _baker.SetLOD(ELODState.High);
        }
        else if (distanceSqr < LowLODDistance * LowLODDistance)
        {
            _baker.SetLOD(ELODState.Medium);
        }
        else if (distanceSqr < CullDistance * CullDistance)
        {
            _baker.SetLOD(ELODState.Low);
        }
        else
        {
            _baker.SetLOD(ELODState.Off);
        }
    }
}
