using UnityEngine;

[CreateAssetMenu(fileName = "CrosshairProfileReticle", menuName = "Items/Crosshair Profiles/Reticle")]
public class CrosshairProfileReticle : CrosshairProfile
{
	[Header("Appearance")]
	//Lines If positive sight, negative indicates a circle around the "dot" that scales with bloom
	//x goes left -> right, y is up.
	public Vector2 LineLengths;
	public float LineWidth;
	//Color and size
	public Color Color;
	//Hidden?
	public bool HideWhenSightedTPS;

	[Header("FoV")]
	//FoV
	public bool EnableSightedFoV = true;
	/// <summary>
	/// Two thirds of normal field of view when sighted.
	/// </summary>
	public float NormalizedSightedFoV = 0.6666667f;
	//Growth
	public float GrowScale = 5;
	public float MinGrowth = 10;
	public bool HideWhenSightedFPS = true;

	//Sens
	[TOD_Range( 0, 1 )]
	public float SensitivityMultiplier = 0.6f;

	public override void Activate()
	{
		Singleton<CrosshairManager>.Instance.Reticle.SetProfile( this );
		Singleton<CrosshairManager>.Instance.SetActiveCrosshair( Singleton<CrosshairManager>.Instance.Reticle );
	}
}
