/*
 * On the server, applies a set of entity effects to every entity within Range of an offset point,
 * each weighted by FalloffCurve, and removes them once the entity leaves or the zone loses power.
 * Awake gathers the effect list from sibling IEffectZoneBuilder components and builds one shared
 * source record. Each SlowUpdate swaps two hash sets so the previous tick's entities can be
 * compared with the new ones. The single UnmappedObject entity receives EffectsUnmapped instead of
 * Effects, and SetWeight pushes amounts into the fluid effects of both lists.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[SDKScript(Full = true, NoMethods = false)]
public class DistanceFalloffEffectorZone : SlowUpdater {
    public EntityStats UnmappedObject;
	public Vector3 EffectLocationOffset = Vector3.zero;
	
	public AnimationCurve FalloffCurve;
	public float Range;
	public List<EffectZoneConfiguration> Effects = new List<EffectZoneConfiguration>();
    public List<EffectZoneConfiguration> EffectsUnmapped = new List<EffectZoneConfiguration>();
    public AnimationCurve TemperatureMapping = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(10000.0f, 10000.0f));

    public bool StartPowered = false;
    public bool IsPowered = false;

    /// <summary>
    /// Holds the entities given effects on the latest tick; it trades places with _lastAffected at
    /// the start of each SlowUpdate.
    /// </summary>
    private HashSet<EntityStats> _currentlyAffected = new HashSet<EntityStats>();
	private HashSet<EntityStats> _lastAffected = new HashSet<EntityStats>();

    private EntityEffectSourceData _sourceData;

    [SDKIgnoreMethod]
    public void OnDrawGizmosSelected() {
		float sampleRate = 0.1f;
		// Plots the falloff curve in 0.1 steps along the forward axis, drawing each segment back
		// to the previous sample; the first segment starts from an evaluation at -0.1.
		for (float f = 0f; f < 1f; f += sampleRate) {
			float dY = FalloffCurve.Evaluate(f) * Range;
			float lastDY = FalloffCurve.Evaluate(f - sampleRate) * Range;
			
			Gizmos.DrawLine(transform.position + Vector3.up * dY + Vector3.forward * f * Range, transform.position + Vector3.up * lastDY + Vector3.forward * (f - sampleRate) * Range);
		}

        Gizmos.DrawWireSphere(transform.position + EffectLocationOffset, Range);
        Gizmos.DrawSphere(transform.position + EffectLocationOffset, 0.15f);
	}
	
	public void Awake() {
        // Rebuilds Effects from the builder components on this object, replacing whatever list was
        // serialized.
        Component[] components = this.GetComponentsByInterface<IEffectZoneBuilder>();
        Effects = new List<EffectZoneConfiguration>();

        for (int i = 0; i < components.Length; i++) {
            IEffectZoneBuilder builder = (IEffectZoneBuilder)components[i];
            Effects.Add(builder.GetEffect());
        }

        // Location is captured once here, so moving the object later does not move the reported
        // source point.
        _sourceData = new EntityEffectSourceData() {
            EntitySource = gameObject,
            HasLocation = true,
            Location = transform.position + this.EffectLocationOffset,
            Normal = Vector3.up,
            Value = 1f,
            Velocity = Vector3.up
        };

        IsPowered = StartPowered;
    }

	public override float SlowUpdate(float tickSizes) {
        if (uLink.Network.isServer == false) {
            return 0f;
        }

        // The return value starts at 0.01 and adds 0.05 per entity applied or removed; three
        // entities in range and one leaving give 0.01 + 4 × 0.05 = 0.21.
        float deltaTime = 0.01f;
		// After the swap, _lastAffected holds last tick's entities and the set cleared next
		// collects this tick's.
		SwapBuffers();
		
		_currentlyAffected.Clear();
		
		// When unpowered nothing is collected, so every entity from the last tick is removed
		// further down.
		if (IsPowered) {
            float rangeSqr = Range * Range;
            List<ITrackedObject> hits = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(transform.position + EffectLocationOffset, Range);
			for (int i = 0; i < hits.Count; i++) {
				EntityStats stats = hits[i].ReferenceCache.Stats;
				
				if (stats == null) {
					continue;
				}
				
				float dist = Vector3.SqrMagnitude(stats.transform.position - (transform.position + EffectLocationOffset));
				if (dist < rangeSqr) {
					_lastAffected.Remove(stats); // prevent negation in loop below
					
					deltaTime += 0.05f;
					
					// dist is a squared distance, so the curve is sampled at (d / Range)²: an
					// entity at half the range evaluates the curve at 0.25.
					float lerpPosition = dist / rangeSqr;
					
					float weight = FalloffCurve.Evaluate(lerpPosition);
					
					ApplyAll(stats, weight);

                    _currentlyAffected.Add(stats);
				}
			}
		}
		
		if (_currentlyAffected.Count == 0 && _lastAffected.Count == 0) {
			return deltaTime;
		}
		
		// Whatever is left in _lastAffected was affected last tick but not this one, so its
		// effects come off; the set is cleared when it becomes the current buffer at the next
		// swap.
		foreach (var stats in _lastAffected) {
			if (stats != null) {
				RemoveAll(stats);
				deltaTime += 0.05f;
			}
		}

        return deltaTime;
    }

	private void ApplyAll(EntityStats stats, float weight) {

        List<EffectZoneConfiguration> effects = Effects;

        // Only the entity assigned as UnmappedObject gets EffectsUnmapped; every other entity gets
        // Effects.
        if (UnmappedObject == stats && UnmappedObject != null) {
            effects = EffectsUnmapped;
        }

        for (int i = 0; i < effects.Count; i++) {
			effects[i].Effect.Apply(stats, _sourceData, EHitboxItem.None, weight);
		}
	}

	private void RemoveAll(EntityStats stats) {

        // Picks the list the same way ApplyAll does, so an entity loses the same effects it was
        // given.
        List<EffectZoneConfiguration> effects = Effects;

        if (UnmappedObject == stats && UnmappedObject != null) {
            effects = EffectsUnmapped;
        }

        for (int i = 0; i < effects.Count; i++) {
            effects[i].Effect.Remove(stats, _sourceData, EHitboxItem.None);
		}
	}
	
	private void SwapBuffers() {
		var k = _currentlyAffected;
        _currentlyAffected = _lastAffected;
        _lastAffected = k;
	}
	
	public override void OnNetDestroy() {
        // Removes effects from the entities touched on the latest tick, then empties both buffers
        // so a later tick has nothing left to remove.
        foreach (var stats in _currentlyAffected) {
            if (stats != null) {
                RemoveAll(stats);
            }
        }

        _currentlyAffected.Clear();
        _lastAffected.Clear();

        OnDestroy();
    }

    /// <summary>
    /// Unmapped fluid effects take weight unchanged, while mapped ones take
    /// TemperatureMapping(weight); the default curve maps 0 to 0 and 10000 to 10000 at its ends.
    /// </summary>
    public void SetWeight(float weight) {
        if (EffectsUnmapped != null) {
            for (int i = 0; i < EffectsUnmapped.Count; i++) {
                EntityEffectFluid fluidEffect = EffectsUnmapped[i].Effect as EntityEffectFluid;
                if (fluidEffect != null) {
                    fluidEffect.SetAmount(weight);
                }
            }
        }

        float effectedWeight = TemperatureMapping.Evaluate(weight);

        for (int i = 0; i < Effects.Count; i++) {
            EntityEffectFluid fluidEffect = Effects[i].Effect as EntityEffectFluid;
            if (fluidEffect != null) {
                fluidEffect.SetAmount(effectedWeight);
            }
        }
    }

    /// <summary>
    /// Takes hold on the next SlowUpdate, which then applies or removes effects to match.
    /// </summary>
    public void SetPowered(bool powered) {
        IsPowered = powered;
    }
}
