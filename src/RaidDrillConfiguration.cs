/*
 * Asset that holds the tuning a raid drill reads: how its RPM and heat behave, how fast it burns
 * fuel, how likely it is to jam, how much structure damage it does, how it checks its attachment,
 * what it drops and how far AI can hear it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Machines/Raid Drill Configuration")]
[SDKScript(Full = true)]
public class RaidDrillConfiguration : ScriptableObject
{
    /// <summary>
    /// Layer mask that selects only layer 22 for the drill's raycasts.
    /// </summary>
    public const int CastMask = 1 << 22;
    public const float CastDistance = 0.5f;

    public AnimationCurve RPMHeatCurve;

    [Header("Fuel")]
    public float FuelBurnMultiplier = 100;

    /// <summary>
    /// The server uses x as the per-second step when spinning up and y in the other branch.
    /// </summary>
    public Vector2 RPMChaseSpeed = new Vector2(1, 0.1f);
    /// <summary>
    /// The server clamps requested RPM into this range and starts at its midpoint; the defaults
    /// give 10 + 90 / 2 = 55.
    /// </summary>
    public Vector2 RPMRange = new Vector2(10, 100);
    public float RPMHeatMultiplier = 500;
    public float BaseHeatChaseSpeed = 5;
    public float MaxTemperature = 1500;
    public float JamChanceMultiplier = 0.1f;
    /// <summary>
    /// Lower bound on the jam-curve value before JamChanceMultiplier and tick time are applied.
    /// </summary>
    public float JamChanceMinimum = 0.3f;
    [Header("Jamming")]
    public AnimationCurve JamChance;
    /// <summary>
    /// x is how fast jam heat rises per second while jammed and powered; y is how fast it falls at
    /// all other times.
    /// </summary>
    public Vector2 JammedHeatChaseSpeed = new Vector2(1.0f, 1.0f);
    public float MinimumJamGap = 30.0f;

    public AnimationCurve DamageOutput;
    [Header("Damage")]
    public float TimePerImpact = 10;
    public float ArmorMultiplier = 0.1f;
    /// <summary>
    /// Damage rate runs from x at 0% to y at 100%, so 0.1 to 5.
    /// </summary>
    public Vector2 DamageRange = new Vector2(0.1f, 5);

    public Vector3 DrillDir = new Vector3(1, 0, 0);
    [Header("Attachment")]
    public Vector3 DrillPoint;
    public float Radius;
    public List<Vector3> IntegrityCasts;
    public Vector3 IntegrityCastVector = new Vector3(0, 0, -1);
    public float IntegrityCastDistance = 0.25f;

    [Header("Loot")]
    public Vector3 BaseDropOffset;
    public ItemGeneratorAsset DrillItem;

    [Header("Stats")]
    public EntityFluidEffectKey RPMKey;
    public EntityFluidEffectKey HeatKey;
    public EntityFluidEffectKey StructureDamageKey;
    public EntityFluidEffectKey FrictionHeatKey;

    [Header("AI")]
    public float AudibleRange;
    public AnimationCurve AudibleFalloff;
}
