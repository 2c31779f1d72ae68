/*
 * Shows a damage overlay after TakeDamage. A directionless layer always shows, and a directional
 * indicator turns toward the hit when the direction vector is long enough. TakeDamage sets the
 * base-class fade to a level of 2 and a target of 0, so the overlay starts full and fades out
 * through OnUpdateLevelFade. It is not registered with the ambient manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageEffect : SmoothFadeAmbientEffect<DamageEffect>, IAmbientEffect
{
    public CanvasRenderer DirectionalDamage;
    public CanvasRenderer DirectionlessDamage;
    
    private RectTransform _overlayTransform;

    private CharacterMotorSimple _focusedPlayer;
    
    private float _directionalOffset;
    private bool _hasDirection;

    public void Start()
    {
        _overlayTransform = DirectionalDamage.GetComponent<RectTransform>();
        gameObject.SetActive(false);
        
        DirectionalDamage.SetAlpha(0f);
        DirectionlessDamage.SetAlpha(0f);
    }

    protected override void OnUpdateLevelFade(float level)
    {
        if (_hasDirection)
        {
            DirectionalDamage.SetAlpha(level);

            float focusedPlayerYRotation = _focusedPlayer.AimRotationEulerCache.y;
            
            // The indicator's angle is the player's aim yaw minus the hit yaw, so it stays pointed
            // at the source as the player turns. For example, aim 90 and hit 30 gives 60 degrees
            // about the screen Z axis.
            _overlayTransform.rotation = Quaternion.Euler(0f, 0f, focusedPlayerYRotation - _directionalOffset);
        }
        else
        {
            DirectionalDamage.SetAlpha(0f);
        }
        
        DirectionlessDamage.SetAlpha(level);
    }

    protected override void OnLevelDisable()
    {
        _overlayTransform.gameObject.SetActive(false);
        DirectionlessDamage.gameObject.SetActive(false);
    }

    protected override void OnLevelEnable()
    {
        _overlayTransform.gameObject.SetActive(true);
        DirectionlessDamage.gameObject.SetActive(true);
    }

    public void TakeDamage(Vector3 direction, float amount)
    {
        // The direction is tested before normalizing. A squared length above 0.1 means a length
        // above about 0.316; anything shorter counts as having no direction.
        _hasDirection = direction.sqrMagnitude > .1f;
        direction = direction.normalized;
        
        _focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.Motor;

        if (_hasDirection)
        {
            // The yaw is taken from the reversed direction vector. It is kept so the indicator can
            // be re-angled every frame.
            _directionalOffset = Quaternion.LookRotation(-direction).eulerAngles.y;
        }
        
        // SetLevel(1) runs OnLevelEnable if the effect was disabled and 1 differs from the stored
        // target. The direct writes after it then restart the fade from 2 down to 0.
        SetLevel(1f);
        _level = 2f;
        _targetLevel = 0;
    }
}
