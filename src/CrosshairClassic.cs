/*
 * Draws the classic crosshair as one image and lets aiming down sights shape both the view and the
 * image. On Activate it registers its own field-of-view function with WorldCamera, and Deactivate
 * clears it. Each UpdateCrosshair call scales mouse sensitivity by the sighted amount and fades
 * the image unless the profile or the perspective keeps it visible. SetProfile must be called
 * before Activate or UpdateCrosshair, since both read _profile.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class CrosshairClassic : HurtMonoBehavior, ICrosshair
{
    public Image StraightImage;
    public Vector2 FirstPersonPosition;
    
    private RectTransform _transform;
    private CrosshairProfileClassic _profile;

    public void Start()
    {
        _transform = GetComponent<RectTransform>();
        // Centers the crosshair in its parent.
        _transform.anchoredPosition = Vector2.zero;
    }

    public void UpdateCrosshair(EntityReferenceCache focusedPlayer)
    {
        if (focusedPlayer == null)
        {
            Debug.LogError("Attempting to update crosshair with null FocusedPlayer");
            return;
        }

        if (focusedPlayer.Motor == null)
        {
            Debug.LogError("Attempting to update crosshair with null FocusedPlayer.Motor");
            return;
        }
        
        var sightAmount         = focusedPlayer.Motor.State.SightedAmount;

        if (_profile.EnableSightedFoV)
        {
            // Blends sensitivity from 1 to the profile multiplier as sighting goes from 0 to 1.
            // For example, a multiplier of 0.5 at half-sighted gives 0.75.
            focusedPlayer.InputController.SetSensitivityMultiplier(Mathf.Lerp(1f,_profile.SensitivityMultiplier, sightAmount));
        }
        
        var perspective = focusedPlayer.Motor.GetPerspective();
        // Third person, and first person with FPSShowWhenSighted set, keep the image opaque.
        // Otherwise opacity is 1 - sightAmount, so the image disappears when fully sighted.
        if (perspective == EPerspective.ThirdPerson)
        {
            StraightImage.color = StraightImage.color.WithAlpha(1);
        }
        else if (_profile.FPSShowWhenSighted)
        {
            StraightImage.color = StraightImage.color.WithAlpha(1);
        }
        else
        {
            StraightImage.color = StraightImage.color.WithAlpha(1f - sightAmount);
        }
    }
    
    public void Activate(EntityReferenceCache focusedPlayer)
    {
        Singleton<WorldCamera>.Instance.OverrideFov(CalculateFov);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by WorldCamera with a horizontal FoV. It converts that to vertical and blends toward
    /// the vertical FoV times NormalizedSightedFoV. For example, 60 vertical with a factor of 0.5
    /// at full sight gives 30.
    /// </summary>
    private float CalculateFov(EntityReferenceCache playerRefCache, float defaultFoV)
    {
        var cam = Singleton<WorldCamera>.Instance.Camera;
        var sightAmount = playerRefCache.PlayerCamera.GetSightedAmount();
        float convertedFieldOfView = WorldCamera.HorizontalToVerticalFoV(defaultFoV, cam);
        return Mathf.Lerp(convertedFieldOfView, convertedFieldOfView * _profile.NormalizedSightedFoV, sightAmount);
    }
    
    public void Deactivate(EntityReferenceCache focusedPlayer)
    {
        Singleton<WorldCamera>.Instance.ClearFovOverride();
        gameObject.SetActive(false);
    }

    public void SetProfile(CrosshairProfileClassic crosshairProfileClassic)
    {
        _profile = crosshairProfileClassic;
    }
}
