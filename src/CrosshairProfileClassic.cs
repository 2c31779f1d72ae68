/*
 * Settings for the classic crosshair: sighted field of view, visibility per camera when sighted or
 * hip-firing, and a sensitivity multiplier. Activating hands this profile to the manager's Classic
 * crosshair before making that crosshair the active one.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CrosshairProfileClassic", menuName = "Items/Crosshair Profiles/Classic")]
public class CrosshairProfileClassic : CrosshairProfile
{
	[Header("FoV")]
	//FoV
	public bool EnableSightedFoV = true;
	public float NormalizedSightedFoV = 1.0f;

	//Visibility handling
	public bool TPSShowWhenSighted = true;
	public bool TPSShowWhenHipfire = true;
	public bool FPSShowWhenSighted = true;
	public bool FPSShowWhenHipfire = true;
	
	//Sens
	[TOD_Range( 0, 1 )]
	public float SensitivityMultiplier = 0.6f;

	public override void Activate()
	{
		Singleton<CrosshairManager>.Instance.Classic.SetProfile( this );
		Singleton<CrosshairManager>.Instance.SetActiveCrosshair( Singleton<CrosshairManager>.Instance.Classic );
	}
}
