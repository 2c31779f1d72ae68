/*
 * Builds a fluid entity effect from inspector fields in Awake and applies it once to the object's
 * EntityStats after a delay. The delay is scheduled when OnNetInstantiate runs.
 */
using UnityEngine;

#pragma warning disable 649

public class ApplyFluidEffectInTime : HurtMonoBehavior
{
	public float Time = 600;
	public Vector2 RandomTime;

	public bool ApplyPositive = true;
	public bool ApplyNegative = true;

	private EntityStats _stats;
	private IEntityEffect _effect;

	public EntityFluidEffectKey Effect;
	public EEntityEffectFluidModifierType ModifierType;

	public float FirstValue;
	public float SecondValue;

	public bool Compounding;

	private void Awake()
	{
		_stats = GetComponent<EntityStats>();
		_effect = new EntityEffectFluid(Effect, ModifierType, FirstValue, SecondValue, Compounding, ApplyPositive, ApplyNegative, float.MinValue, float.MaxValue);
	}

	private void OnNetInstantiate()
	{
		// Cancelling first keeps a repeated network instantiation from queuing a second Apply.
		CancelInvoke();
		// A zero RandomTime uses the fixed Time, which defaults to 600 seconds; otherwise the
		// delay is random between its x and y.
		Invoke("Apply", RandomTime == Vector2.zero ? Time : Random.Range(RandomTime.x, RandomTime.y));
	}

	void Apply()
	{
		_effect.Apply(_stats, EHitboxItem.None, 1f);
	}
}
