/*
 * Keeps a box-shaped audio trigger volume on clients only: Awake destroys the component anywhere
 * uLink does not report a client. In the editor, it draws its bounds rotated with the transform.
 * When destroyed, it returns any pooled AudioSource it holds.
 */
using UnityEngine;

using System;

[SDKScript(Full = true), StripComponentOnServer]
public class AudioVolume : MonoBehaviour
{
    public enum PlayerCollisionMode
    {
        Bounds,
        Camera
    }

    public enum SoundPlayMode
    {
        PlayOnEnter,
        PlayInBounds,
        PlayOnExit,
        PlayOnMovement,
    }

    public PlayerCollisionMode CollisionMode = PlayerCollisionMode.Bounds;
    public SoundPlayMode PlayMode;

    public Bounds Bounds;

    private GameObject _player;
    private AudioSource _audioSource;
    private bool _playerInBounds = false;
    private Vector3 _lastPlayerPosition;
    public void OnDrawGizmosSelected()
    {
        Vector3 trans = this.transform.position;
        Quaternion rot = this.transform.rotation;
        // The local bounds center is rotated by the transform rotation before being offset from
        // the position, so the drawn box turns with the object; extents are half-sizes.
        GizmoExtensions.DrawWireCube(trans + rot * Bounds.center, Bounds.extents, rot, Color.white);
    }

    public void Awake()
    {
        if (!uLink.Network.isClient)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
    }

    private void ReleaseAudioSource()
    {
        if (this._audioSource != null)
        {
            // The reference is cleared after the object goes back to the pool, so a second call
            // does nothing.
            Singleton<GameObjectPool>.Instance.ReturnObject(this._audioSource.gameObject);
            this._audioSource = null;
        }
    }

    private void SetupAudioSource()
    {
    }
    public void OnDestroy()
    {
        this.ReleaseAudioSource();
    }
}
