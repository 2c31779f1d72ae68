/*
 * Drives a first-person rig from the focused player's camera data. Entering the client-playing
 * state caches the focused player's reference cache. After that, LateUpdate turns this object to
 * the camera rotation and places the child animator according to the sighted amount.
 */
using UnityEngine;

[SDKScript]
public class FirstPersonManager : LevelSingleton<FirstPersonManager>
{
    private EntityReferenceCache _focusedPlayerRefCache;

    public Animator Animator;

    public Vector3 SightedOffset;
    public Vector3 SightedRotationOffset;

    public void Awake()
    {
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
        Animator = GetComponentInChildren<Animator>();
    }

    void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPlaying)
        {
            _focusedPlayerRefCache = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<EntityReferenceCache>();
        }
        else if (_focusedPlayerRefCache != null && _focusedPlayerRefCache.RenderManager.AnimationInputs != null)
        {
            _focusedPlayerRefCache = null;
        }
    }

    void LateUpdate()
    {
        // Unity's implicit bool check on the cache also treats a destroyed component as missing,
        // so the rig stops following a player that is gone.
        if (!Animator.isActiveAndEnabled || !_focusedPlayerRefCache)
            return;

        var shapeShifter = _focusedPlayerRefCache.PlayerCamera.RenderData;
        transform.rotation = shapeShifter.CamRotationWorldSpace;

        {
            Animator.transform.localPosition = SightedOffset * shapeShifter.SightedAmount;
            // Undoing the camera rotation puts the aim rotation in this object's local space; the
            // Euler offset is then scaled by SightedAmount, so at 0 it adds no rotation.
            Animator.transform.localRotation = Quaternion.Inverse(shapeShifter.CamRotationWorldSpace) *
                                               shapeShifter.AimCamRotationWorldSpace *
                                               Quaternion.Euler(shapeShifter.SightedAmount * SightedRotationOffset);
        }
    }
}
