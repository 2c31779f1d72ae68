/*
 * Settings for the scope crosshair: a linked unscoped reticle profile, the scope sprite, and fill
 * and sighted-threshold fractions. Activating installs it on the manager's Scope crosshair. After
 * proxy resolution, headless builds destroy the sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CrosshairProfileReticle", menuName = "Items/Crosshair Profiles/Scoped")]
public class CrosshairProfileScoped : CrosshairProfile, IPostProxyResolutionCallback
{
	public CrosshairProfileReticle UnscopedProfile;
	//Sprite
	public Sprite CrosshairSprite;
	[TOD_Range( 0, 1 )]
	public float ScreenScopeFill = 0.75f;
	[TOD_Range( 0, 1 )]
	public float SightedThreshold = 90 / 100f;

	public override void Activate()
	{
		Singleton<CrosshairManager>.Instance.Scope.SetProfile( this );
		Singleton<CrosshairManager>.Instance.SetActiveCrosshair( Singleton<CrosshairManager>.Instance.Scope );
	}

	public void OnPostProxyResolution()
	{
		if( Singleton<GameManager>.Instance.HeadlessBuild )
		{
			CrosshairSprite.TryDestroyImmediate();
		}
	}
}
