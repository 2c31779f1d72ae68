/*
 * Plain serializable settings for one explosion: ExplosiveDynamicServer hands the whole object to
 * ExplosionServer.SetData, draws ExplosionRadius as its editor gizmo and rotates ExplosionOffset
 * by its own rotation to place the blast.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript(Full=true)]
public class ExplosionConfiguration
{
	public float ExplosionRadius;

	public Vector3 ExplosionOffset;

	public float ImpactDampenAmount;

	public bool UseSimpleScan;

	public bool AddHeatEffect;

	public bool AutoMiningCollection;

	public AnimationCurve DamageFalloff = new AnimationCurve();

	[Header("Structures")]
	public float StructureDamage;

	public float StructureArmorPiercing;

	[Header("Entities")]
	public float EntityDamage;

	public float PlayerDamageScaling = 1f;

	public float MiningDamage;

	[Header("RigidBodies")]
	public float ExplosionRigidBodyForce;

	[Header("NoBuild Options")]
	public bool LeaveNoBuildZone;

	public float NoBuildTimer;
}
