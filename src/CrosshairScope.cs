/*
 * Shows a scope overlay once sighting passes the profile's threshold, and below that defers to the
 * shared reticle, configured with the profile's UnscopedProfile. Crossing the threshold switches
 * between ActivateScope and DeActivateScope. These swap the reticle, world FoV override, weapon
 * camera visibility and sensitivity. While scoped, a small sine/cosine sway is added to the aim
 * each frame. Zoom and sway reduction are read from the equip session's NodeCanvas blackboard.
 */
using DarkTonic.MasterAudio;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.UI;

public class CrosshairScope : HurtMonoBehavior, ICrosshair
{
    public AnimationCurve SwayReductionCurve;
    public Image Crosshair;
    
    private CanvasGroup _canvasGroup;
    private CrosshairProfileScoped _profile;
    private RectTransform _rectTransform;

    public void Awake()
    {
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        // The overlay starts hidden until a scoped state is reached.
        _canvasGroup.alpha = 0f;
        
        _rectTransform = GetComponent<RectTransform>();
    }

    public void UpdateCrosshair(EntityReferenceCache focusedPlayer)
    {
        var equipSession = focusedPlayer.EquipHandlerSim.EquipSession;
        // The scope only shows while the equip session is running idle. Otherwise the overlay is
        // hidden and nothing else updates.
        if (equipSession == null || equipSession.State != EEquipSessionState.RunningIdle)
        {
            _canvasGroup.alpha = 0f;
            return;
        }

        var reticle = Singleton<CrosshairManager>.Instance.Reticle;
            
        var sightAmount = focusedPlayer.Motor.State.SightedAmount;

        if (sightAmount < _profile.SightedThreshold)
        {
            // A hidden reticle means the scope was engaged, so dropping below the threshold
            // switches back to the reticle.
            if (!reticle.gameObject.activeSelf)
            {
                DeActivateScope(focusedPlayer, reticle);
            }
                
            reticle.UpdateCrosshair(focusedPlayer);
        }
        else
        {
            // A reticle still showing means the scope has not yet been engaged for this sighting.
            if (reticle.gameObject.activeInHierarchy)
            {
                ActivateScope(focusedPlayer, reticle);
            }
            _canvasGroup.alpha = 1f;

            var swayAmountAdjustment = 1f;
            
            var swayReductionGraphVariable = equipSession.Blackboard.GetVariable<float>("SwayReduction");
            if (swayReductionGraphVariable != null)
            {
                // Maps the graph's SwayReduction value through the curve to scale the sway.
                // Without that variable the scale stays 1.
                swayAmountAdjustment = SwayReductionCurve.Evaluate(swayReductionGraphVariable.GetValue());
            }

            // Sway is scaled per frame. The different frequencies of 0.75 and 1 on the two axes
            // keep the motion from repeating as a straight line.
            float swayAmount = Time.deltaTime * 0.5f * swayAmountAdjustment;
            focusedPlayer.InputController.PushPermutationToDirectionVector(
                new Vector2(Mathf.Sin(Time.time * 0.75f) * swayAmount, Mathf.Cos(Time.time) * swayAmount));
        }
    }

    private void DeActivateScope(EntityReferenceCache focusedPlayer, CrosshairReticle fallbackReticle)
    {
        _canvasGroup.alpha = 0f;
        fallbackReticle.SetProfile(_profile.UnscopedProfile);
        fallbackReticle.Activate(focusedPlayer);
        Singleton<WorldCamera>.Instance.ClearFovOverride();
        Singleton<WeaponCamera>.Instance.Show();
        focusedPlayer.InputController.SetSensitivityMultiplier(1f);
    }
    
    private void ActivateScope(EntityReferenceCache focusedPlayer, CrosshairReticle fallbackReticle)
    {
        fallbackReticle.Deactivate(focusedPlayer);
        var zoomAmount = GetZoomAmount(focusedPlayer);
        // Sensitivity falls with zoom. For example, a zoom of 4 gives 0.25.
        focusedPlayer.InputController.SetSensitivityMultiplier(1 / zoomAmount);
        
        Singleton<WorldCamera>.Instance.OverrideFov(CalculateFov);
        Singleton<WeaponCamera>.Instance.Hide();
    }
    
    /// <summary>
    /// Divides the converted vertical FoV by the zoom, so 60 at a zoom of 4 gives 15. It also
    /// resizes the overlay to ScreenScopeFill times the screen height and sets the crosshair sprite
    /// each time it is called.
    /// </summary>
    private float CalculateFov(EntityReferenceCache playerRefCache, float defaultFoV)
    {
        var zoomAmount = 1/GetZoomAmount(playerRefCache);
        _rectTransform.sizeDelta = Vector2.one * Screen.height * _profile.ScreenScopeFill;
        Crosshair.sprite = _profile.CrosshairSprite;
        var cam = Singleton<WorldCamera>.Instance.Camera;
        float convertedFieldOfView = WorldCamera.HorizontalToVerticalFoV(defaultFoV, cam);
        return convertedFieldOfView * zoomAmount;
    }

    /// <summary>
    /// Uses 1, which means no zoom, when the blackboard has no ZoomAmount.
    /// </summary>
    private float GetZoomAmount(EntityReferenceCache playerRefCache)
    {
        var equipSession = playerRefCache.EquipHandlerSim.EquipSession;
        var zoomAmountVar = equipSession.Blackboard.GetVariable<float>("ZoomAmount");
        if (zoomAmountVar != null)
        {
            return zoomAmountVar.GetValue();
        }
        return 1;
    }

    public void Activate(EntityReferenceCache focusedPlayer)
    {
        gameObject.SetActive(true);
        // Starts in the unscoped state with the reticle showing.
        DeActivateScope(focusedPlayer, Singleton<CrosshairManager>.Instance.Reticle);
    }

    public void Deactivate(EntityReferenceCache focusedPlayer)
    {
        Singleton<WeaponCamera>.Instance.Show();
        Singleton<WorldCamera>.Instance.ClearFovOverride();
        // The focused player can be null when called from CrosshairManager.HideEverything.
        if (focusedPlayer != null)
        {
            focusedPlayer.InputController.SetSensitivityMultiplier(1f);
        }
        gameObject.SetActive(false);
    }

    public void SetProfile(CrosshairProfileScoped crosshairProfileReticle)
    {
        _profile = crosshairProfileReticle;
    }
}
