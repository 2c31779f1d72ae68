/*
 * Client-side singleton that plays particle and sound effects at world positions. Many of its
 * methods are RPC targets named by EffectManagerServer. Each effect moves a single shared emitter,
 * or that emitter's parent, to the target spot before emitting. A per-frame budget, counted by
 * AccumEffect and reset in Update, limits most particle effects. The same Update also clears the
 * per-event overlap counts used by CheckEffectSaturation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using uLink;
using UnityEngine.Audio;

public class EffectManager : Singleton<EffectManager>
{
	public static int LargeDistance = 900;

	public GameObject ImpactFlashGameobject;

	public GameObject NakedRagdollPrefab;

	public ParticleSystem ExplodeParticles;

	/// <summary>
	/// With the default of 5, AccumEffect allows four effects per frame, because the fifth call
	/// makes the count 5, which is not less than 5.
	/// </summary>
	public int EffectsPerFrame = 5;

	public ParticleSystem TreePuff;

	public ParticleSystem RockPuff;

	public ParticleSystem WaterSplash;
	
	public MeshEmitterParticleSystem[] BuildPuffItems;

	public int EffectAccum;

	public AudioMixerGroup SFXMixerGroup;

	/// <summary>
	/// Counts how often each event hash was seen during the current frame.
	/// </summary>
	private readonly Dictionary<int, int> _overlapEventCount = new Dictionary<int, int>();
	/// <summary>
	/// One live instance per one-shot prefab, created on first use and reused after that.
	/// </summary>
	private readonly Dictionary<OneShotParticleEffect, OneShotParticleEffect> _oneShotRuntimeInstances = new Dictionary<OneShotParticleEffect, OneShotParticleEffect>();
	/// <summary>
	/// Caches the material found for a hit component. Unlike the overlap counts, it persists across
	/// frames.
	/// </summary>
	private readonly Dictionary<Component, EMaterialType> _materialCache = new Dictionary<Component, EMaterialType>();

	//an accummulator of impact event for a frame
	public static bool AccumEffect()
	{
		// The counter also grows on refused calls, so once the limit is reached every later call
		// in that frame is refused.
		Singleton<EffectManager>.Instance.EffectAccum++;
		return Singleton<EffectManager>.Instance.EffectAccum < Singleton<EffectManager>.Instance.EffectsPerFrame;
	}
	public void Update()
	{
		// Resetting here opens a fresh budget each frame.
		EffectAccum = 0;
		_overlapEventCount.Clear();
	}

	public static void Explode(Vector3 position, Vector3 normal, float strength = 1f)
	{
		if (!AccumEffect())
		{
			return;
		}
		// The parent is moved and turned to face the normal before emitting, so particles spawn
		// there.
		Singleton<EffectManager>.Instance.ExplodeParticles.transform.parent.position = position;
		Singleton<EffectManager>.Instance.ExplodeParticles.transform.parent.rotation = Quaternion.LookRotation(normal);
		Singleton<EffectManager>.Instance.ExplodeParticles.Emit(1000);
	}

	public void PuffTree(Vector3 position, Quaternion rotation)
	{
		if (!AccumEffect())
		{
			return;
		}
		Singleton<EffectManager>.Instance.TreePuff.transform.parent.rotation = rotation;
		Singleton<EffectManager>.Instance.TreePuff.transform.parent.position = position;
		Singleton<EffectManager>.Instance.TreePuff.Emit(50);
		if (Singleton<AudioClipManager>.HasInstance())
		{
			// Sound plays only if an AudioClipManager exists, at half volume.
			Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.TreeGroundImpact), position, 0.5f, SFXMixerGroup);
		}
	}

	public void PuffRock(Vector3 position)
	{
		// Checked before AccumEffect, so a missing emitter does not use up budget.
		if (!Singleton<EffectManager>.Instance.RockPuff)
		{
			return;
		}
		if (!AccumEffect())
		{
			return;
		}
		Singleton<EffectManager>.Instance.RockPuff.transform.parent.position = position;
		Singleton<EffectManager>.Instance.RockPuff.Emit(50);
		if (Singleton<AudioClipManager>.HasInstance())
		{
			Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.RockCrumble), position, 1f, SFXMixerGroup);
		}
	}

	/// <summary>
	/// EffectManagerServer.ExplodeServer sends an RPC by this name. It forwards with strength 1.
	/// </summary>
	public void RPCExplode(Vector3 position, Vector3 normal, uLink.NetworkMessageInfo info)
	{
		Explode(position, normal, 1f);
	}

	[uLink.RPC]
	public void TakeDamage(Vector3 fromDirection, float amount)
	{
		// The server skips this, so only clients show hit feedback on the focused player.
		if (uLink.Network.isServer)
		{
			return;
		}

		// Drives the damage overlay, then a hit animation, then a camera kick.
		Singleton<DamageEffect>.Instance.TakeDamage(fromDirection, amount);
		Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.RenderManager.AnimationInputs.ImpactHit(fromDirection);
		Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCamera.ApplyForceToCamera(Vector3.up * 2f, fromDirection);
	}

	[uLink.RPC]
	public void PlaySoundFromGroup(Vector3 position, ESoundGroupType type, float volume)
	{
		if (uLink.Network.isServer)
		{
			return;
		}

		if (Singleton<AudioClipManager>.HasInstance())
		{
			Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(type), position, volume,SFXMixerGroup);
		}		
	}

	/// <summary>
	/// Target of RPC calls by this name and forwards to PuffTree.
	/// </summary>
	public void RPCPuffTree(Vector3 position, Quaternion normal, uLink.NetworkMessageInfo info)
	{
		PuffTree(position, normal);
	}

	public static void PuffWater(Vector3 position, Quaternion normal)
	{
		if (!AccumEffect())
		{
			return;
		}
		// Unlike the other puffs, this moves the emitter's own transform rather than its parent's.
		Singleton<EffectManager>.Instance.WaterSplash.transform.position = position;
		Singleton<EffectManager>.Instance.WaterSplash.transform.rotation = normal;
		Singleton<EffectManager>.Instance.WaterSplash.Emit(2);
	}

	public void BuildPuffClient(Vector3 position, Quaternion rotation, Vector3 scale, Mesh mesh)
	{
		// A single budget slot covers the whole loop, and every mesh emitter receives the same
		// placement.
		if (AccumEffect())
		{
			for (int i = 0; i < BuildPuffItems.Length; i++)
			{
				var emitter = BuildPuffItems[i];
				emitter.transform.parent.position = position;
				emitter.transform.parent.rotation = rotation;
				emitter.transform.parent.localScale = scale;
				emitter.EmitFromMesh(mesh);
			}
		}
	}

	public void BuildSoundClient(Vector3 position)
	{
		if(Singleton<AudioClipManager>.HasInstance())
		{
			// No budget check applies here. The sound goes through the priority pool with no mixer
			// group.
			Singleton<AudioClipManager>.Instance.PlayClipFromPoolPriority(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.BuildPlacement), position, 1f, null);
		}

	}

	[uLink.RPC]
	public void CarImpact(Vector3 position, Quaternion normal, float scale, uLink.NetworkMessageInfo info)
	{
		// Not budgeted. scale also serves as the sound volume, so an impact of 0.5 plays quietly
		// and emits no particles.
		if(scale > 0.6) //only play mesh effects for large enough impacts.
		{
			for (int i = 0; i < BuildPuffItems.Length; i++)
			{
				var emitter = BuildPuffItems[i];
				emitter.transform.parent.position = position;
				emitter.EmitFromPoint(position);
			}
		}
		if (Singleton<AudioClipManager>.HasInstance())
		{
			Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.VehicleImpact), position, scale, null);
		}
	}

	[uLink.RPC]
	private void NakedRagdoll(Vector3 position, Vector3 forwardDirection, Vector3 force)
	{
		if (NakedRagdollPrefab == null)
		{
			return;
		}

		// The pooled object is placed and activated before the force is applied.
		var ragdollObject = Singleton<GameObjectPool>.Instance.GetPooledObject(NakedRagdollPrefab);
		ragdollObject.transform.position = position;
		ragdollObject.transform.rotation = Quaternion.LookRotation(forwardDirection);
		ragdollObject.SetActive(true);
		RagdollManager.ApplyImpactForce(ragdollObject.transform, null, force, 1);
	}

	[uLink.RPC]
	private void Destruction(Vector3 position, byte materialType)
	{
		if (uLink.Network.isServer)
			return;

		// The byte is cast back to EMaterialType, matching the cast in DestructionServer.
		Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetDestroySound((EMaterialType)materialType), position, 1f, SFXMixerGroup);
	}

	//check with set if current event has more effect->image overlap
	public bool CheckEffectSaturation(int eventHash, int max)
	{
		int count = 0;
		_overlapEventCount.TryGetValue(eventHash, out count);
		//see if this event already has an effect this frame
		count++;
		_overlapEventCount[eventHash] = count;
		// With max 2, calls for one hash return true, true, then false until Update clears the
		// counts.
		return count <= max;
	}

	/// <summary>
	/// Resolves a hit's material in this order: terrain at the hit point, then structure attachment
	/// prefab, then cached value, then nearest ancestor MaterialConfig, then Dirt. Only the last
	/// two results are cached, the Dirt fallback included.
	/// </summary>
	public EMaterialType GetMaterial(HitInfo hit)
	{
		TerrainSettingsManager terrainSettings = RefTrackedBehavior<TerrainSettingsManager>.GetByTransform(hit.Transform);
		if (terrainSettings != null)
		{
			return terrainSettings.GetMaterialTypeAt(hit.Point);
		}

		AttachmentData data = StructureManager.GetAttachment(hit);
		if (data != null)
		{
			return data.Prefab.GetMaterialType();
		}

		//ok we hit somethng that will be found in the ancestors material
		if (_materialCache.TryGetValue(hit.Transform, out var cachedMaterial))
		{
			return cachedMaterial;
		}

		MaterialConfig materialConfig = hit.Transform.transform.GetComponentInAncestors<MaterialConfig>();
		if (materialConfig != null)
		{
			_materialCache[hit.Transform] = materialConfig.Material;
			return materialConfig.Material;
		}

		_materialCache[hit.Transform] = EMaterialType.Dirt;
		return EMaterialType.Dirt;
	}

	[RPC]
	public void SetCrosshairWipe(float value, float alpha, float velocity)
	{
		Singleton<CrosshairWipe>.Instance.SetVelocity(velocity);
		Singleton<CrosshairWipe>.Instance.SetAlpha(alpha);
		Singleton<CrosshairWipe>.Instance.SetValue(value);
		// Each call restarts the four-second timeout.
		Singleton<CrosshairWipe>.Instance.SetTimeout( 4f);
	}

	[RPC]
	public void TriggerImpulseEffect(uLink.BitStream stream)
	{
		// The read order must match the writer in EffectManagerServer: UInt16 asset index, then
		// context, then the SourceLocal flag.
		var type = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceFromIndex<ImpulseEffectAsset>(stream.ReadUInt16());
		if (type == null)
		{
			// On a missing asset, the rest of the stream is left unread.
			Debug.LogError("Couldn't find effect asset");
			return;
		}

		var context = new ImpulseEffectContext();
		context.ReadFromStream(stream);
		context.SourceLocal = stream.ReadBoolean();

		type.Trigger(context);
	}

	public void TriggerOneShot(OneShotParticleEffect EffectPrefab, Vector3 position, Vector3 normal)
	{
		// The instance is rebuilt if it was never created or now compares equal to null, as a
		// destroyed Unity object does.
		if (!_oneShotRuntimeInstances.TryGetValue(EffectPrefab, out var oneShotInstance) || oneShotInstance == null)
		{
			oneShotInstance = ((GameObject)UnityEngine.Object.Instantiate(EffectPrefab.gameObject)).GetComponent<OneShotParticleEffect>();
			_oneShotRuntimeInstances[EffectPrefab] = oneShotInstance;
		}
		oneShotInstance.Trigger(position, Quaternion.LookRotation(normal));

	}
}
