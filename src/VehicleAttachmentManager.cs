/*
 * Groups child vehicle attachments by key so they can be shown or hidden together, and maps wheel
 * slots to indices. It forwards mesh and light requests to the MeshAttachmentManager and
 * VehicleProxyBase found in Awake. It also subscribes to item updates: on a client, the updated
 * item's colors and mask are applied to its mesh attachment groups and passed down through nested
 * items, while on the server a change to the chassis item copies its mask to the other stored
 * items. Bone overrides recorded at subscription are looked up by item id during these updates and
 * dropped on unsubscribe or destruction.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class VehicleAttachmentManager : HurtMonoBehavior, IItemUpdateSubscriber
{
	private readonly Dictionary<KeyObject,List<VehicleAttachment>> _attachments;
	private bool _hasInitialised;
	private bool _init;

	public int[] WheelSlotMappings;

	public MeshAttachmentManager MeshManager;

	public VehicleProxyBase VehicleClient;

	private readonly Dictionary<int, int> _boneOverrideLookup;
	
	/// <summary>
	/// The lookup tables are created here so they exist before Awake calls Initialize.
	/// </summary>
	public VehicleAttachmentManager()
	{
		_attachments = new Dictionary<KeyObject, List<VehicleAttachment>>();
		_boneOverrideLookup = new Dictionary<int, int>();
	}

	public void Awake()
	{
		Initialize();
		MeshManager = GetComponent<MeshAttachmentManager>();
		VehicleClient = GetComponent<VehicleProxyBase>();
	}

	public void Initialize()
	{
		// The guard keeps attachments from being registered twice, which would add duplicate
		// entries under their key.
		if(!_init)
		{
			var attachments = GetComponentsInChildren<VehicleAttachment>();
			foreach(var a in attachments)
			{
				a.Register(this);
			}
			_init = true;
		}
	}

	public void OnNetInstantiate()
	{
		
	}

	/// <summary>
	/// Several attachments may share one key, and each is appended to that key's list.
	/// </summary>
	public void RegisterAttachment(VehicleAttachment attachment)
	{
		List<VehicleAttachment> keyAttachments;
		if (!_attachments.TryGetValue(attachment.AttachmentKey, out keyAttachments))
		{
			keyAttachments = new List<VehicleAttachment>();
			_attachments.Add(attachment.AttachmentKey, keyAttachments);
		}
		keyAttachments.Add(attachment);
	}

	public void SetAttachmentVisible(KeyObject attachmentKey, bool visible)
	{
		List<VehicleAttachment> keyAttachments;
		// An unknown key is ignored.
		if (_attachments.TryGetValue(attachmentKey, out keyAttachments))
		{
			for (int i = 0; i < keyAttachments.Count; i++)
			{
				keyAttachments[i].SetActive.Invoke(visible);
			}
		}
	}

	/// <summary>
	/// Returns the position of the first matching entry: with mappings {4,5,6,7}, slot 6 gives 2,
	/// and an unlisted slot gives -1.
	/// </summary>
	public int GetWheelIndexMap(int slot)
	{
		for (int i = 0; i < WheelSlotMappings.Length; i++)
		{
			if (slot == WheelSlotMappings[i])
			{
				return i;
			}
		}
		return -1;
	}

	public void EquipMeshAttachmentGroup(MeshAttachmentConfigGroup attachment, MeshAttachmentMask mask = null, int boneOverride = -1)
	{
		MeshManager.AddMeshConfigGroup(attachment, mask, boneOverride);
	}

	public void RemoveMeshAttachmentGroup(MeshAttachmentConfigGroup attachment, int boneOverride = -1)
	{
		MeshManager.RemoveMeshConfigGroup(attachment, boneOverride);
	}

	public void EquipMeshAttachmentGroupAsDefault(MeshAttachmentConfigGroup group, MeshAttachmentMask mask, EDefaultMeshTypes defaultType, int linkedItemId)
	{
		// Each config in the group is registered separately as a default of the given type, linked
		// to the item id.
		for (int i = 0; i < group.Configs.Length; i++)
		{
			SkinnedMeshAttachmentConfiguration config = group.Configs[i];
			MeshManager.AddAsDefaultWithItemLink(defaultType, config, linkedItemId);
		}
	}

	public void RemoveMeshAttachmentGroupAsDefault(MeshAttachmentConfigGroup group, EDefaultMeshTypes defaultType, int boneOverride = -1)
	{
		for (int i = 0; i < group.Configs.Length; i++)
		{
			SkinnedMeshAttachmentConfiguration config = group.Configs[i];
			MeshManager.RemoveAsDefault(defaultType, config);
		}
	}

	public void SetupLight(BoneReference bone, Color emissionColor, float emissionLevel, bool isBrake, bool disableRendererUnpowered)
	{
		VehicleClient.SetupLight(bone, emissionColor, emissionLevel, isBrake, disableRendererUnpowered);
	}

	public void RemoveLight(BoneReference bone)
	{
		VehicleClient.RemoveLight(bone);
	}

	public void SetMeshAttachmentConfigGroupColor(MeshAttachmentConfigGroup group, Color a, Color b, Color c, int boneOverride = -1)
	{
		MeshManager.SetMeshAttachmentConfigGroupColors(group, a, b, c, boneOverride);
	}

	public void SetMeshAttachmentConfigGroupMask(MeshAttachmentConfigGroup group, MeshAttachmentMask mask, int boneOverride = -1)
	{
		MeshManager.SetMeshAttachmentConfigGroupMask(group, mask, boneOverride);
	}

	#region ColorPaintUpdating
	
	public void ItemUpdated(ItemObject item)
	{
		// The server only propagates chassis masks, and clients do the actual recoloring.
		if (uLink.Network.isServer)
		{
			ItemUpdatedServer(item);
		}
		else
		{
			ItemUpdatedClient(item);
		}
	}
	
	private void ItemUpdatedServer(ItemObject item)
	{
		EntityReferenceCache refCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(transform);
		if (refCache == null)
			return;
		if(refCache.Storage == null)
			return;
		// Only an update to the item currently in the chassis slot is acted on.
		ItemObject chassis = refCache.Storage.GetSlot(RuntimeAssetManager.Instance.RefList.VehicleChassisSlotKey);
		if (chassis != null && chassis == item)
			OnChassisUpdate(chassis);
	}
	
	/// <summary>
	/// One static list is reused by every instance and cleared before each use, so no list is
	/// allocated on each update.
	/// </summary>
	private static List<ItemComponentMeshAttachmentsBase> _attachmentComponentCache = new List<ItemComponentMeshAttachmentsBase>();
	private void ItemUpdatedClient(ItemObject item)
	{
		//Find all attachments
		_attachmentComponentCache.Clear();
		item.GetComponents(_attachmentComponentCache);
		
		//Paint color component
		ItemComponentCustomColors colorComponent = item.GetComponent<ItemComponentCustomColors>(false);
		//Mask component
		ItemComponentMaskStorage maskComponent = item.GetComponent<ItemComponentMaskStorage>(false);
		
		//Bone Override
		int boneOverride;
		// Items updated without a prior SubscribeToColorUpdates fall back to -1 with a warning.
		if (!_boneOverrideLookup.TryGetValue(item.ItemId, out boneOverride))
		{
			Debug.LogWarning($"couldn't find bone override for item: {item}, this shouldn't happen\ndefaulting to -1");
			boneOverride = -1;
		}
		
		// Every mesh group of every attachment component gets the item's colors and mask, each
		// only if that component exists.
		foreach (var attachmentComponent in _attachmentComponentCache)
		{
			for (int i = 0; i < attachmentComponent.MeshAttachmentGroups.Count; i++)
			{
				if (colorComponent != null)
				{
					MeshManager.SetMeshAttachmentConfigGroupColors(attachmentComponent.MeshAttachmentGroups[i], colorComponent.Color1, colorComponent.Color2, colorComponent.Color3, boneOverride);
				}
				if (maskComponent != null)
				{
					MeshManager.SetMeshAttachmentConfigGroupMask(attachmentComponent.MeshAttachmentGroups[i], maskComponent.Mask, boneOverride);
				}
			}
		}
		
		ItemComponentItemStorage storageComponent = item.GetComponent<ItemComponentItemStorage>(false);
		if (storageComponent != null)
		{
			// Empty nested slots are skipped, and filled ones are handled recursively with this
			// item as parent.
			for (int i = 0; i < storageComponent.NestedItems.Length; i++)
			{
				ItemObject nestedItem = storageComponent.NestedItems[i];
				if (nestedItem != null)
				{
					NestedItemUpdate(nestedItem, item);
				}
			}
		}
	}
	
	public void OnChassisUpdate(ItemObject chassis)
	{
		ItemComponentMaskStorage mask = chassis.GetComponent<ItemComponentMaskStorage>(false);
		EntityReferenceCache refCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(transform);
		Inventory storage = refCache.Storage;
		// Walks every slot up to capacity, skipping empty slots and the chassis itself, and
		// overwrites each item's mask with the chassis mask before invalidating it.
		for (int i = 0; i < storage.Capacity; i++)
		{
			ItemObject item = storage.GetSlot(i);
			if (item == null || item == chassis)
				continue;
			ItemComponentMaskStorage itemMask = item.GetComponent<ItemComponentMaskStorage>(false);
			if (itemMask != null)
			{
				itemMask.Mask = mask.Mask;
				itemMask.Invalidate(item, false);
			}
		}
	}
	
	public void NestedItemUpdate(ItemObject item, ItemObject parent)
	{
		ItemComponentMeshAttachmentsBase attachmentComponent = item.GetComponent<ItemComponentMeshAttachmentsBase>(false);
		
		// Colors and mask come from the parent, not the nested item, so nested parts take on the
		// appearance of the item directly holding them.
		ItemComponentCustomColors colorComponent = parent.GetComponent<ItemComponentCustomColors>(false);
		ItemComponentMaskStorage maskComponent = parent.GetComponent<ItemComponentMaskStorage>(false);
		
		//Bone Override
		int boneOverride;
		if (!_boneOverrideLookup.TryGetValue(item.ItemId, out boneOverride))
		{
			Debug.LogWarning($"couldn't find bone override for item: {item}, this shouldn't happen\ndefaulting to -1");
			boneOverride = -1;
		}
		
		for(int i = 0; i < attachmentComponent.MeshAttachmentGroups.Count; i++)
		{
			if (colorComponent != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupColors(attachmentComponent.MeshAttachmentGroups[i], colorComponent.Color1, colorComponent.Color2, colorComponent.Color3, boneOverride);
			}
			if (maskComponent != null)
			{
				MeshManager.SetMeshAttachmentConfigGroupMask(attachmentComponent.MeshAttachmentGroups[i], maskComponent.Mask, boneOverride);
			}
		}
		
		ItemComponentItemStorage storageComponent = item.GetComponent<ItemComponentItemStorage>(false);
		if (storageComponent != null)
		{
			for (int i = 0; i < storageComponent.NestedItems.Length; i++)
			{
				ItemObject nestedItem = storageComponent.NestedItems[i];
				if (nestedItem != null)
				{
					// Recursion continues down the nesting, with each level's item becoming the
					// parent of the next.
					NestedItemUpdate(nestedItem, item);
				}
			}
		}
	}
	
	public void ItemDestroyed(ItemObject item)
	{
		// Dropping the entry on destruction keeps stale ids out of the lookup.
		_boneOverrideLookup.Remove(item.ItemId);
	}

	public void SubscribeToColorUpdates(ItemObject item, int boneOverride = -1)
	{
		GlobalItemManager.Instance.SubscribeToItem(this, item);
		// Indexing overwrites any earlier entry, so subscribing again updates the bone override.
		_boneOverrideLookup[item.ItemId] = boneOverride;
	}

	public void UnsubscribeFromColorUpdates(ItemObject item)
	{
		GlobalItemManager.Instance.UnSubscribeToItem(this, item);
		// Removing an id that is not present is harmless, as Dictionary.Remove just returns false.
		_boneOverrideLookup.Remove(item.ItemId);
	}
	#endregion
}
