/*
 * Builds and drives a player's visible body from a pooled renderer prefab. Awake takes the pooled
 * instance, wires up the animation inputs, mesh attachment manager, name renderer and hitboxes,
 * and keeps the instance hidden until OnNetInstantiate places and shows it. The owning client with
 * a first-person manager also gets an FPS mesh manager and loses the body hitboxes. The equip,
 * remove, colour and mask methods apply their change to both mesh managers. Items subscribed
 * through SubscribeToColorUpdates record a bone override per item id, and ItemUpdated and
 * NestedItemUpdated use it when applying colours and masks again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class PlayerRenderManager : HurtMonoBehavior, IItemUpdateSubscriber
{
	public GameObject RendererInstance { get; private set; }

	/// <summary>
	/// Drives Update's renderer switching and AnimationInputs.Init; the first-person setup in Awake
	/// checks networkView.isOwner instead.
	/// </summary>
	public bool IsOwner;
	public GameObject RendererPrefab;

	[NonSerialized]
	public DisplayProxyNameRenderer NameRenderer;
	[NonSerialized]
	public CharacterAnimationInputs AnimationInputs;
	[NonSerialized]
	public MeshAttachmentManager MeshManager;
	/// <summary>
	/// Stays null except on a non-server owning client with a FirstPersonManager; every mirrored
	/// call checks it for null.
	/// </summary>
	[NonSerialized]
	public MeshAttachmentManager FPSMeshManager;
	[NonSerialized]
	public Transform RendererTransform;

	public List<Animator> Animators { get; private set; }

	private EntityReferenceCache _refCache;
	/// <summary>
	/// Maps item id to bone override; the first subscription wins, and the entry is removed on
	/// unsubscribe or item destruction.
	/// </summary>
	private Dictionary<int, int> _boneOverrideLookup;

	public void Awake()
	{
		_refCache = GetComponent<EntityReferenceCache>();
		// The pool's OnPoolInstantiate and OnPoolDestroy messages are passed on to this instance
		// below.
		RendererInstance = Singleton<GameObjectPool>.Instance.GetPooledObject(RendererPrefab);
		Animators = new List<Animator>(RendererInstance.GetComponentsInChildren<Animator>(true));
		RendererTransform = RendererInstance.transform;

		// Publishes the renderer's PrefabAttachmentManager through the shared reference cache.
		_refCache.PrefabAttachmentManager = RendererTransform.GetComponent<PrefabAttachmentManager>();

		AnimationInputs = RendererInstance.GetComponent<CharacterAnimationInputs>();
		// With either required component missing, an error is logged and the rest of Awake is
		// skipped.
		if (AnimationInputs == null)
		{
			Debug.LogError("Failed to find CharacterAnimationInputs on " + RendererInstance.name, RendererInstance);
			return;
		}

		MeshManager = RendererInstance.GetComponent<MeshAttachmentManager>();
		if (MeshManager == null)
		{
			Debug.LogError("Failed to find MeshAttachmentManager on " + RendererInstance.name, RendererInstance);
			return;
		}

		AnimationInputs.Init(IsOwner);

		NameRenderer = RendererInstance.GetComponent<DisplayProxyNameRenderer>();

		var motor = _refCache.Motor;
		motor.OnJump += AnimationInputs.OnJump;

		// Kept inactive until OnNetInstantiate moves it into place and activates it.
		RendererInstance.SetActive(false);

		// First-person mode: the owning client, in a level with a FirstPersonManager, not running
		// as server.
		var renderFPSTrue = networkView.isOwner && LevelSingleton<FirstPersonManager>.LevelInstance != null && !uLink.Network.isServer;
		if (renderFPSTrue)
		{
			FPSMeshManager = LevelSingleton<FirstPersonManager>.LevelInstance.GetComponent<MeshAttachmentManager>();
			NameRenderer.CanvasContainter.SetActive(false);
		}

		// In first-person mode the owner's own body hitboxes, with their rigidbodies and
		// colliders, are destroyed; otherwise each hitbox is tied to this network view and stats
		// so hits reach this entity.
		var hitboxes = AnimationInputs.HighAnimator.GetComponentsInChildren<HitboxIdentifier>(true);
		foreach (var hitbox in hitboxes)
		{
			if (renderFPSTrue)
			{
				Destroy(hitbox.GetComponent<Rigidbody>());
				Destroy(hitbox.GetComponent<Collider>());
				Destroy(hitbox);
			}
			else
			{
				hitbox.NetworkView = networkView;
				hitbox.Stats = _refCache.Stats;
			}
		}

		var renderFootsteps = AnimationInputs.HighAnimator.GetComponent<PlayerAnimationEventSoundManager>();
		if(renderFootsteps != null)
		{
			renderFootsteps.AudioManager = GetComponent<PlayerAudioManager>();
		}
		
		_boneOverrideLookup = new Dictionary<int, int>();
	}

	public void OnPoolInstantiate()
	{
		RendererInstance.SendMessage("OnPoolInstantiate", SendMessageOptions.DontRequireReceiver);
	}

	public void OnPoolDestroy()
	{
		RendererInstance.SendMessage("OnPoolDestroy", SendMessageOptions.DontRequireReceiver);
	}

	public void Update()
	{
		// Only the owner hides its third-person body while in first person and shows it otherwise.
		if (!IsOwner) return;
		if (_refCache.Motor.GetPerspective() == EPerspective.FirstPerson)
			MeshManager.DisableRenderers();
		else
			MeshManager.EnableRenderers();
	}
	public void OnNetInstantiate()
	{
		// Moved before activation so the instance appears at the player's position, not wherever
		// the pooled object last was.
		RendererInstance.transform.position = transform.position;
		RendererInstance.SetActive(true);
		RendererInstance.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);

		if (FPSMeshManager != null)
			FPSMeshManager.OnNetInstantiate();
	}

	/// <summary>
	/// Copies the motor's render output onto the renderer transform and the animation parameters.
	/// </summary>
	public void UpdateMovementRendererData(PlayerMovementRenderOutputs output)
	{
		RendererTransform.position = output.Position;
		RendererTransform.rotation = output.RenderFacingDirection;

		AnimationInputs.RotationToLook = output.RenderFacingDirection;
		AnimationInputs.AimUpdownValue = output.RenderUpDownRotation;
		AnimationInputs.SetCrouchHeight(output.CrouchHeight);
		AnimationInputs.SetSightedAmount(output.SightedAmount);
		AnimationInputs.SetVelocity(output.Velocity);
		AnimationInputs.SetIsGrounded(output.IsGrounded, output.IsJump);
		AnimationInputs.SetIsInWater(output.IsInWater);
		AnimationInputs.SetSprintAmount(output.SprintAmount);
	}

	public void OnNetDestroy()
	{
		RendererInstance.SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);
		RendererInstance.SetActive(false);
	}

	/// <summary>
	/// Each change is mirrored to the first-person mesh manager when one exists.
	/// </summary>
	public void EquipMeshAttachmentGroup(MeshAttachmentConfigGroup group, MeshAttachmentMask mask, int boneOverride = -1)
	{
		MeshManager.AddMeshConfigGroup(group, mask, boneOverride);
		if (FPSMeshManager != null)
		{
			FPSMeshManager.AddMeshConfigGroup(group, mask, boneOverride);
		}
	}

	public void RemoveMeshAttachmentGroup(MeshAttachmentConfigGroup group, int boneOverride = -1)
	{
		MeshManager.RemoveMeshConfigGroup(group, boneOverride);
		if (FPSMeshManager != null)
		{
			FPSMeshManager.RemoveMeshConfigGroup(group, boneOverride);
		}
	}

	public void SetMeshAttachmentConfigGroupColor(MeshAttachmentConfigGroup group, Color a, Color b, Color c, int boneOverride = -1)
	{
		MeshManager.SetMeshAttachmentConfigGroupColors(group, a, b, c, boneOverride);
		if (FPSMeshManager != null)
		{
			FPSMeshManager.SetMeshAttachmentConfigGroupColors(group, a, b, c, boneOverride);
		}
	}

	public void SetMeshAttachmentConfigGroupMask(MeshAttachmentConfigGroup group, MeshAttachmentMask mask, int boneOverride = -1)
	{
		MeshManager.SetMeshAttachmentConfigGroupMask(group, mask, boneOverride);
		if (FPSMeshManager != null)
		{
			FPSMeshManager.SetMeshAttachmentConfigGroupMask(group, mask, boneOverride);
		}
	}

	/// <summary>
	/// Applies the item's own colours and masks to each of its mesh attachment groups with the
	/// stored bone override, using -1 and a warning if none was recorded, then passes them to
	/// nested items; an item with no mesh attachments skips all of this, nested items included.
	/// </summary>
	public void ItemUpdated(ItemObject item)
	{
		var meshAttachments = item.GetComponent<ItemComponentMeshAttachmentsBase>(false);
		var colors = item.GetComponent<ItemComponentCustomColors>(false);
		var masks = item.GetComponent<ItemComponentMaskStorage>(false);

		if (meshAttachments == null)
			return;

		if (!_boneOverrideLookup.TryGetValue(item.ItemId, out var boneOverride))
		{
			Debug.LogWarning($"couldn't find bone override for item: {item}, this shouldn't happen\ndefaulting to -1");
			boneOverride = -1;
		}

		for (int i = 0; i < meshAttachments.MeshAttachmentGroups.Count; i++)
		{
			if (colors != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupColors(meshAttachments.MeshAttachmentGroups[i], colors.Color1, colors.Color2, colors.Color3, boneOverride);
			}

			if (masks != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupMask(meshAttachments.MeshAttachmentGroups[i], masks.Mask, boneOverride);
			}

			// The first-person copy gets the same colours and masks.
			if (FPSMeshManager != null)
			{
				if (colors != null)
				{
					FPSMeshManager.SetMeshAttachmentConfigGroupColors(
						meshAttachments.MeshAttachmentGroups[i], colors.Color1, colors.Color2, colors.Color3,
						boneOverride);
				}

				if (masks != null)
				{
					FPSMeshManager.SetMeshAttachmentConfigGroupMask(meshAttachments.MeshAttachmentGroups[i],
						masks.Mask, boneOverride);
				}
			}
		}

		// nested
		var itemStorage = item.GetComponent<ItemComponentItemStorage>(false);
		// Each non-null nested item is updated with this item as its parent.
		if (itemStorage != null)
		{
			for (var i = 0; i < itemStorage.NestedItems.Length; i++)
			{
				if (itemStorage.NestedItems[i] != null)
				{
					NestedItemUpdated(itemStorage.NestedItems[i], item);
				}
			}
		}
	}

	/// <summary>
	/// Colours and masks come from the parent, while the bone override comes from the nested item's
	/// own id. The recursion passes the same parent down, so in a chain A holds B holds C, C takes
	/// A's colours.
	/// </summary>
	public void NestedItemUpdated(ItemObject item, ItemObject parent)
	{
		var meshAttachments = item.GetComponent<ItemComponentMeshAttachmentsBase>(false);

		if (meshAttachments == null)
			return;

		var colors = parent.GetComponent<ItemComponentCustomColors>(false);
		var masks = parent.GetComponent<ItemComponentMaskStorage>(false);

		if (!_boneOverrideLookup.TryGetValue(item.ItemId, out var boneOverride))
		{
			Debug.LogWarning($"couldn't find bone override for item: {item}, this shouldn't happen\ndefaulting to -1");
			boneOverride = -1;
		}

		for (int i = 0; i < meshAttachments.MeshAttachmentGroups.Count; i++)
		{
			if (colors != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupColors(meshAttachments.MeshAttachmentGroups[i], colors.Color1, colors.Color2, colors.Color3, boneOverride);

				if (FPSMeshManager != null)
				{
					FPSMeshManager.SetMeshAttachmentConfigGroupColors(
						meshAttachments.MeshAttachmentGroups[i], colors.Color1, colors.Color2, colors.Color3,
						boneOverride);
				}
			}

			if (masks != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupMask(meshAttachments.MeshAttachmentGroups[i], masks.Mask, boneOverride);

				if (FPSMeshManager != null)
				{
					FPSMeshManager.SetMeshAttachmentConfigGroupMask(meshAttachments.MeshAttachmentGroups[i],
						masks.Mask, boneOverride);
				}
			}
		}

		// nested
		var itemStorage = item.GetComponent<ItemComponentItemStorage>(false);
		if (itemStorage != null)
		{
			for (var i = 0; i < itemStorage.NestedItems.Length; i++)
			{
				var nestedItemObject = itemStorage.NestedItems[i];
				if (nestedItemObject != null)
				{
					NestedItemUpdated(nestedItemObject, parent);
				}
			}
		}
	}

	/// <summary>
	/// Drops only the bone override; the item manager subscription is not touched here.
	/// </summary>
	public void ItemDestroyed(ItemObject item)
	{
		_boneOverrideLookup.Remove(item.ItemId);
	}

	/// <summary>
	/// Example: subscribing item id 7 with override 3 and then again with 5 keeps 3.
	/// </summary>
	public void SubscribeToColorUpdates(ItemObject item, int boneOverride = -1)
	{
		Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, item);
		
		//Only first instance counts.
		if (!_boneOverrideLookup.ContainsKey(item.ItemId))
			_boneOverrideLookup.Add(item.ItemId, boneOverride);
	}

	public void UnsubscribeFromColorUpdates(ItemObject item)
	{
		Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, item);
		_boneOverrideLookup.Remove(item.ItemId);
	}
}
