/*
 * Base for triggers that turn a float value into an entity-effect event group. InitialiseBase runs
 * once: it lets the subclass's Initialise set up its fields, then forces the add-value modifier
 * types to Continuous. GetUpdatedEvent marks the cached event as apply or remove and relies on a
 * subclass Calculate to fill GroupContainer for the given value.
 */
using System;
using Candlelight.UI;
using UnityEngine;

namespace Lansatia.Game.Stats
{
	[SDKScript]
	[AOTClone(PublicOnly = true, RecursiveClone = true, DoCopy = false)]
	public abstract class FluidDerivativeTriggerDefinition
	{
		public EntityFluidEffectKey EffectKey;

		[NonSerialized, HideInInspector]
		public bool IsActive;
		private bool _initialised;

		public bool ApplyPositive = true;
		public bool ApplyNegative = true;
		public float EffectRangeMin = Single.MinValue;
		public float EffectRangeMax = Single.MaxValue;

		protected EntityEffectFluid EntityEffect;
		protected EntityEventGroup GroupContainer;
		protected EntityEventDataEntityEffect CachedEvent;

		public void InitialiseBase()
		{
			if (_initialised)
			{
				return;
			}
			_initialised = true;
			// Initialise must assign EntityEffect, because the next check reads its ModifierType.
			Initialise();

			if (EntityEffect.ModifierType == EEntityEffectFluidModifierType.AddValuePure
				|| EntityEffect.ModifierType == EEntityEffectFluidModifierType.AddValueWithMods)
			{
				Debug.LogError(EffectKey.name
					+ " fluid derivative trigger is setup with "
					+ EntityEffect.ModifierType.ToString()
					+ " as its modifier type. This will cause unexpected behavior. Defaulting to continuous.");
				EntityEffect.ModifierType = EEntityEffectFluidModifierType.Continuous;
			}
		}

		protected abstract void Initialise();
		public abstract bool SatisifedBy(float value);

		/// <summary>
		/// Reuses one CachedEvent instance across calls, so each call overwrites the Type set by
		/// the previous call.
		/// </summary>
		public virtual EntityEventGroup GetUpdatedEvent(float value, bool remove)
		{
			if (CachedEvent == null)
			{
				CachedEvent = new EntityEventDataEntityEffect();
			}
			CachedEvent.Type = remove ? EEntityFluidEventType.RemoveEntityEffect : EEntityFluidEventType.ApplyEntityEffect;
			Calculate(value);
			return GroupContainer;
		}

		public virtual void Calculate(float value)
		{
			throw new NotImplementedException("Incorrect FluidDeriviative!");
		}
	}
}
