/*
 * Tilts this transform's local pitch with the altitude of the CharacterMotorAerialSimple found in
 * its ancestors: altitude clamped to 0–10 maps linearly to 0–60 degrees, so an altitude of 5 gives
 * 30 degrees.
 */
using UnityEngine;


public class RafagaSensorAdjuster : MonoBehaviour
{
    private Transform _transform;

    private CharacterMotorAerialSimple _motor;

    private void Start()
    {
        _transform = base.transform;
        _motor = GameObjectExtensions.GetComponentInAncestors<CharacterMotorAerialSimple>(_transform);
    }

    private void Update()
    {
        float altitudeNormalized = Mathf.Clamp(_motor.CurrentAltitude, 0f, 10f) / 10f;
        _transform.localEulerAngles = new Vector3(altitudeNormalized * 60f, 0f, 0f);
    }
}
