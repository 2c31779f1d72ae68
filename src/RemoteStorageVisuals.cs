/*
 * Animates a remote storage unit on clients. The open and close RPCs set a target angle and play
 * particles and sounds, and Update eases one shelf toward that angle, plus an optional left shelf
 * that is mirrored.
 */
using UnityEngine;
using uLink;

#pragma warning disable CS0067

[UsedImplicitly]
public class RemoteStorageVisuals : HurtMonoBehavior {
    public Transform RotationShelf;

    public Transform RotationShelfLeft;

    public ParticleSystem OpenPuff;

    private float _targetRotation;

    public float _closedRotation;

    private float _currentRotation;

    public float RotationSpeed;

    public float _openRotation = 60f;

    public ImpulseSoundConfig OpeningSoundConfig;

    public ImpulseSoundConfig ClosingSoundConfig;

    public Vector3 RotationVector;

    public void OnNetInstantiate() {
        _currentRotation = 0f;
        _targetRotation = 0f;
    }

    public void Update() {
        // Update does nothing once the shelf has settled at its target.
        if (Mathf.Approximately(_currentRotation, _targetRotation)) {
            return;
        }

        // The shelf moves RotationSpeed degrees per second; at a speed of 120, opening from 0 to
        // the default 60 takes 0.5 seconds.
        _currentRotation = Mathf.MoveTowards(_currentRotation, _targetRotation, RotationSpeed * Time.deltaTime);
        RotationShelf.localRotation = Quaternion.AngleAxis(_currentRotation, RotationVector);
        if (RotationShelfLeft) {
            // The negated angle makes the left shelf swing opposite to the right one.
            RotationShelfLeft.localRotation = Quaternion.AngleAxis(-_currentRotation, RotationVector);
        }
    }

    [uLink.RPC]
    public void StartUseClientVisual() {
        _targetRotation = _openRotation;
        OpenPuff.Play();
        Singleton<AudioManager>.Instance.Play(OpeningSoundConfig, transform.position);
    }

    [uLink.RPC]
    public void EndUseClientVisual() {
        _targetRotation = _closedRotation;
        Singleton<AudioManager>.Instance.PlayScheduled(ClosingSoundConfig, transform.position, 0.35f);
    }
}
