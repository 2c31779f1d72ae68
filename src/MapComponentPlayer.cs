/*
 * Draws the local player's position and facing on the map each frame. Both markers sit at the
 * player's map position and cancel the map zoom; the player marker follows the aim or vehicle
 * heading, while the vision marker appears only when the camera looks more than five degrees away
 * from it.
 */
using UnityEngine;

[SDKScript]
public class MapComponentPlayer : MonoBehaviour
{
    public MapWindow Window;
    public Transform PlayerMarker;
    public Transform VisionMarker;

    private CanvasGroup _playerMarkerCanvasGroup;
    private CanvasGroup _visionMarkerCanvasGroup;
    private CharacterMotorSimple _playerMotor;
    private PlayerStatManager _playerStatManager;

    public void Awake()
    {
        _playerMarkerCanvasGroup = PlayerMarker.gameObject.GetOrAddComponent<CanvasGroup>();
        _visionMarkerCanvasGroup = VisionMarker.gameObject.GetOrAddComponent<CanvasGroup>();
    }

    public void Update()
    {
        // Both lookups are retried each frame, since the player may appear after this component.
        if (_playerStatManager == null)
        {
            _playerStatManager = GameManagerUtilities.PlayerComponent<PlayerStatManager>();
        }

        if (_playerMotor == null)
        {
            _playerMotor = GameManagerUtilities.PlayerComponent<CharacterMotorSimple>();
        }

        if (_playerMotor == null || _playerStatManager == null)
        {
            _playerMotor = GameManagerUtilities.PlayerComponent<CharacterMotorSimple>();
            // Both markers stay hidden until both player components exist.
            _visionMarkerCanvasGroup.alpha = 0;
            _playerMarkerCanvasGroup.alpha = 0;
            return;
        }

        // A dead player's marker is drawn at half opacity.
        _playerMarkerCanvasGroup.alpha = !_playerStatManager.Dead ? 1 : 0.5f;

        Vector2 position = Window.MapContainer.WorldPosToViewportPos(_playerMotor.transform.position);
        VisionMarker.position = position;
        PlayerMarker.position = position;
        // Inside a vehicle, the body's rotation is used instead of the aim camera.
        var aimRot = _playerMotor.InsideVehicle != null
            ? _playerMotor.transform.rotation
            : _playerMotor.RefCache.PlayerCamera.SimData.AimCamRotationWorldSpace;
        var cameraRot = _playerMotor.RefCache.PlayerCamera.SimData.CamRotationWorldSpace;

        float diff = Quaternion.Angle(aimRot, cameraRot);

        // Only a camera turned more than 5 degrees from the aim shows the vision marker; it is
        // placed first among its siblings so it draws beneath the player marker, which is moved
        // last.
        if (diff > 5)
        {
            _visionMarkerCanvasGroup.alpha = !_playerStatManager.Dead ? 1 : 0.5f;
            VisionMarker.rotation = Window.WorldToMapRot(cameraRot);
            VisionMarker.SetAsFirstSibling();
            VisionMarker.localScale = Vector3.one*(1/Window.MapContainer.RectTransform.localScale.x);
        }
        else
        {
            _visionMarkerCanvasGroup.alpha = 0;
        }

        PlayerMarker.rotation = Window.WorldToMapRot(aimRot);
        PlayerMarker.localScale = Vector3.one*(1/Window.MapContainer.RectTransform.localScale.x);
        PlayerMarker.SetAsLastSibling();
    }
}
