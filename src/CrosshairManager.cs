/*
 * Keeps track of which crosshair is shown for the focused player and drives it every frame. The
 * focused player is looked up lazily and cached. SetActiveCrosshair hides all three crosshairs
 * before activating the chosen one, so at most one is active at a time.
 */
using UnityEngine;

public class CrosshairManager : Singleton<CrosshairManager>
{
    private EntityReferenceCache _focusedPlayer;
    
    private EntityReferenceCache FocusedPlayer
    {
        get
        {
            // Keeps trying on each access until the GameManager reports a focused player. After
            // that, the found cache is kept.
            if (_focusedPlayer == null)
            {
                var localPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
                if (localPlayer != null)
                {
                    _focusedPlayer = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(localPlayer.transform);
                }
            }

            return _focusedPlayer;
        }
    }
    
    public CrosshairClassic Classic;
    public CrosshairReticle Reticle;
    public CrosshairScope   Scope;
    
    public ICrosshair ActiveCrosshair;

    private void Update()
    {
        // Without a focused player, no crosshair updates.
        if (FocusedPlayer == null)
        {
            return;
        }
        if (ActiveCrosshair != null)
        {
            ActiveCrosshair.UpdateCrosshair(FocusedPlayer);
        }
    }

    public void HideEverything()
    {
        // Deactivates every crosshair, whatever is currently active. FocusedPlayer may be null
        // here.
        Classic.Deactivate(FocusedPlayer);
        Reticle.Deactivate(FocusedPlayer);
        Scope.Deactivate(FocusedPlayer);
        ActiveCrosshair = null;
    }

    public void SetActiveCrosshair(ICrosshair crosshair)
    {
        HideEverything();
        // With no focused player, the method returns after hiding everything, so no crosshair is
        // active.
        if (FocusedPlayer == null)
        {
            return;
        }
        
        if (ActiveCrosshair != null)
        {
            ActiveCrosshair.Deactivate(FocusedPlayer);
        }
        
        ActiveCrosshair = crosshair;
        ActiveCrosshair.Activate(FocusedPlayer);
    }

    public void ResetToDefault()
    {
        // Does nothing if no default profile is configured.
        var profile = Singleton<RuntimeAssetManager>.Instance.RefList.DefaultCrosshairProfile;
        if (profile != null)
            profile.Activate();
    }
}
