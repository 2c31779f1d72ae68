/*
 * Draws a four-line reticle whose lines spread apart with weapon inaccuracy and fade while aiming
 * down sights. UpdateCrosshair smooths the inaccuracy value and repositions the lines. It sets
 * their alpha from the sighted amount and the profile's hide flags, and scales mouse sensitivity.
 * Activate sizes and colors the lines from the profile and registers a field-of-view override with
 * WorldCamera, and Deactivate removes it. SetProfile must be called first, since every path reads
 * _profile.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class CrosshairReticle : HurtMonoBehavior, ICrosshair
{
    private CrosshairProfileReticle _profile;
    
    public Image Left;
    public Image Right;
    public Image Up;
    public Image Down;
    
    public float ChaseSpeed = 2f;
    private float _lastAlpha;
    private float _currentGrow;
    private float _lastGrowth;
    
    private double _lastSightedUpdate;
    
    public void UpdateCrosshair(EntityReferenceCache focusedPlayer)
    {
        // Moves the spread a fraction ChaseSpeed*deltaTime of the way toward the current
        // inaccuracy each frame. For example, a ChaseSpeed of 2 at 60 fps closes about 3.3% of the
        // gap per frame.
        _currentGrow = Mathf.Lerp(_currentGrow, focusedPlayer.PlayerCamera.RenderData.WeaponInacuracy, ChaseSpeed * Time.deltaTime);
        // The spread never goes below the profile's MinGrowth before GrowScale is applied.
        SetGrowth(Mathf.Max(_profile.MinGrowth, _currentGrow) * _profile.GrowScale);

        var sightAmount = focusedPlayer.Motor.State.SightedAmount;
        
        if ((focusedPlayer.Motor.GetPerspective() == EPerspective.FirstPerson && _profile.HideWhenSightedFPS)
        ||  (focusedPlayer.Motor.GetPerspective() == EPerspective.ThirdPerson && _profile.HideWhenSightedTPS))
        {
            // Maps sighting to an alpha that reaches 0 before full sight. A sight of 0 gives 1,
            // 0.5 gives 0.3, and about 0.714 gives 0.
            SetAlpha((1-sightAmount) * 1.4f - 0.4f);
        }
        else
        {
            SetAlpha(1f);
        }

        if (_profile.EnableSightedFoV)
        {
            focusedPlayer.InputController.SetSensitivityMultiplier(Mathf.Lerp(1f,_profile.SensitivityMultiplier, sightAmount));
        }
    }

    /// <summary>
    /// Scales the requested alpha by the profile color's own alpha and only repaints the lines when
    /// the result changes.
    /// </summary>
    private void SetAlpha(float newAlpha)
    {
        newAlpha *= _profile.Color.a;
        if (!Mathf.Approximately(_lastAlpha, newAlpha))
        {
            Left.color = _profile.Color.WithAlpha(newAlpha);
            Right.color = _profile.Color.WithAlpha(newAlpha);
            Up.color = _profile.Color.WithAlpha(newAlpha);
            Down.color = _profile.Color.WithAlpha(newAlpha);
            _lastAlpha = newAlpha;
        }
    }

    public void Activate(EntityReferenceCache focusedPlayer)
    {
        gameObject.SetActive(true);
        Left.rectTransform.sizeDelta = new Vector2(_profile.LineLengths.x, _profile.LineWidth);
        Right.rectTransform.sizeDelta = new Vector2(_profile.LineLengths.x, _profile.LineWidth);
        Up.rectTransform.sizeDelta = new Vector2(_profile.LineWidth,_profile.LineLengths.y);
        Down.rectTransform.sizeDelta = new Vector2(_profile.LineWidth,_profile.LineLengths.y);
        
        Left.color = _profile.Color;
        Right.color = _profile.Color;
        Up.color = _profile.Color;
        Down.color = _profile.Color;
        Singleton<WorldCamera>.Instance.OverrideFov(CalculateFov);
    }

    /// <summary>
    /// Blends the converted vertical FoV toward FoV times NormalizedSightedFoV as sighting
    /// increases, the same way the classic crosshair does.
    /// </summary>
    private float CalculateFov(EntityReferenceCache playerRefCache, float defaultFoV)
    {
        var cam = Singleton<WorldCamera>.Instance.Camera;
        var sightAmount = playerRefCache.PlayerCamera.GetSightedAmount();
        float convertedFieldOfView = WorldCamera.HorizontalToVerticalFoV(defaultFoV, cam);
        return Mathf.Lerp(convertedFieldOfView, convertedFieldOfView * _profile.NormalizedSightedFoV, sightAmount);
    }

    /// <summary>
    /// Places each line's center half its length plus amount from the center, so its inner end sits
    /// exactly amount away. For example, a length of 10 and an amount of 3 put the left line at -8.
    /// Repositioning is skipped when amount is unchanged.
    /// </summary>
    private void SetGrowth(float amount)
    {
        if (!Mathf.Approximately(amount, this._lastGrowth))
        {
            Left.rectTransform.anchoredPosition = Vector3.left * ((float) (_profile.LineLengths.x / 2.0) + amount);
            Right.rectTransform.anchoredPosition = Vector3.right * ((float) (_profile.LineLengths.x / 2.0) + amount);
            Up.rectTransform.anchoredPosition = Vector3.up * ((float) (_profile.LineLengths.y / 2.0) + amount);
            Down.rectTransform.anchoredPosition = Vector3.down * ((float) (_profile.LineLengths.y / 2.0) + amount);
            this._lastGrowth = amount;
        }
    }

    public void Deactivate(EntityReferenceCache focusedPlayer)
    {
        gameObject.SetActive(false);
        Singleton<WorldCamera>.Instance.ClearFovOverride();
    }

    public void SetProfile(CrosshairProfileReticle crosshairProfileReticle)
    {
        _profile = crosshairProfileReticle;
    }
}
