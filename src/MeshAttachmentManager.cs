/*
 * Tracks which skinned mesh attachments are on a character and forwards every attach, detach,
 * color and mask change to a MeshAttachmentBaker on the same GameObject. Attachments come from
 * three sources: config groups added by callers, per-type defaults registered at runtime, and a
 * MeshAttachmentDefaults asset with per-type and bone-keyed defaults. A group can list default
 * types to suppress. Those types stay masked until no remaining group under the same bone key
 * lists them, and then their defaults are reattached. Sets keyed by bone index, with -1 for no
 * override, record what is attached, so adds reach the baker once per key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class MeshAttachmentManager : MonoBehaviour
{
	/// <summary>
	/// Fetched lazily, adding the component when the GameObject has none; methods go through this
	/// property rather than the field so the baker exists before first use.
	/// </summary>
	public MeshAttachmentBaker Baker
	{
		get
		{
			if (this.__baker == null)
			{
				this.__baker = base.gameObject.GetOrAddComponent<MeshAttachmentBaker>();
			}
			return this.__baker;
		}
	}

	/// <summary>
	/// Empties tracked state and the baker but keeps the dictionary keys, so the -1 entries created
	/// by the constructor stay present for the [-1] indexer lookups elsewhere. Runtime default
	/// lists are emptied too, so defaults registered through AddAsDefault must be registered again
	/// afterwards.
	/// </summary>
	public void Clear()
	{
		this.Baker.Clear(false);
		this._activeMasks.Clear();
		this._defaultItemLinks.Clear();
		foreach (HashSet<SkinnedMeshAttachmentConfiguration> hashSet in this._activeConfigs.Values)
		{
			hashSet.Clear();
		}
		foreach (HashSet<MeshAttachmentConfigGroup> groupSet in this._activeConfigGroups.Values)
		{
			groupSet.Clear();
		}
		this.ClearDefaults();
	}

	/// <summary>
	/// Resets a reused or network-spawned instance in this order: clear first so nothing stale
	/// stays attached, hand the skeleton to the baker when the character has one, then attach the
	/// defaults.
	/// </summary>
	public void OnNetInstantiate()
	{
		this.Clear();
		if (this.Character && this.Character.Skeleton)
		{
			this.Baker.SetSkeleton(this.Character.Skeleton, false);
		}
		this.InitDefaults();
	}

	public void OnPoolInstantiate()
	{
		this.OnNetInstantiate();
	}

	/// <summary>
	/// Attaches every default whose type is not currently masked, first from DefaultConfig and then
	/// from the runtime lists. Bone defaults for a key bone are attached only when nothing is
	/// attached under that bone key, so a group added with that bone override keeps them off.
	/// </summary>
	private void InitDefaults()
	{
		if (this.DefaultConfig != null)
		{
			MeshAttachmentDefaults.RuntimeData runtimeData = this.DefaultConfig.GetRuntimeData();
			foreach (KeyValuePair<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>> keyValuePair in runtimeData)
			{
				if (!this._activeMasks.Contains(keyValuePair.Key))
				{
					this.TryAttachAll(keyValuePair.Value, -1);
				}
			}
			MeshAttachmentDefaults.RuntimeBoneDefaults runtimeBoneDefaults = this.DefaultConfig.GetRuntimeBoneDefaults();
			foreach (KeyValuePair<int, List<MeshAttachmentDefaults.BoneBasedDefault>> keyValuePair in runtimeBoneDefaults)
			{
				List<MeshAttachmentDefaults.BoneBasedDefault> value = keyValuePair.Value;
				HashSet<SkinnedMeshAttachmentConfiguration> hashSet;
				if (!this._activeConfigs.TryGetValue(keyValuePair.Key, out hashSet))
				{
					hashSet = new HashSet<SkinnedMeshAttachmentConfiguration>();
					this._activeConfigs.Add(keyValuePair.Key, hashSet);
				}
				// An empty set means nothing occupies this bone; each default is then registered
				// under its own AttachBoneIndex, which may differ from the key, reusing the
				// hashSet variable for that lookup.
				if (hashSet.Count == 0)
				{
					for (int i = 0; i < value.Count; i++)
					{
						if (!this._activeConfigs.TryGetValue(value[i].AttachBoneIndex, out hashSet))
						{
							hashSet = new HashSet<SkinnedMeshAttachmentConfiguration>();
							this._activeConfigs.Add(value[i].AttachBoneIndex, hashSet);
						}
						if (hashSet.Add(value[i].Config))
						{
							this.Baker.AddAttachment(value[i].Config, 0, value[i].AttachBoneIndex);
						}
					}
				}
			}
		}
		foreach (KeyValuePair<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>> keyValuePair in this._defaults)
		{
			if (!this._activeMasks.Contains(keyValuePair.Key))
			{
				this.TryAttachAll(keyValuePair.Value, -1);
			}
		}
	}

	/// <summary>
	/// Registers each config under boneIndex and passes it to the baker with mask index 0 only if
	/// it was not already registered, so repeated calls attach no duplicates; the baker always gets
	/// bone -1, the only value callers here pass.
	/// </summary>
	private void TryAttachAll(List<SkinnedMeshAttachmentConfiguration> attachments, int boneIndex = -1)
	{
		for (int i = 0; i < attachments.Count; i++)
		{
			HashSet<SkinnedMeshAttachmentConfiguration> hashSet;
			if (!this._activeConfigs.TryGetValue(boneIndex, out hashSet))
			{
				hashSet = new HashSet<SkinnedMeshAttachmentConfiguration>();
				this._activeConfigs.Add(boneIndex, hashSet);
			}
			if (hashSet.Add(attachments[i]))
			{
				this.Baker.AddAttachment(attachments[i], 0, -1);
			}
		}
	}

	private void ClearDefaults()
	{
		foreach (List<SkinnedMeshAttachmentConfiguration> configs in this._defaults.Values)
		{
			configs.Clear();
		}
	}

	/// <summary>
	/// Snapshots every active group first, because RemoveMeshConfigGroup mutates the sets being
	/// enumerated and would invalidate a live enumerator. Each removal uses bone key -1 and is
	/// wrapped so that one failing group is logged and the rest are still removed.
	/// </summary>
	public void ClearAttachments()
	{
		List<MeshAttachmentConfigGroup> groups = new List<MeshAttachmentConfigGroup>();
		foreach (HashSet<MeshAttachmentConfigGroup> hashSet in this._activeConfigGroups.Values)
		{
			foreach (MeshAttachmentConfigGroup item in hashSet)
			{
				groups.Add(item);
			}
		}
		for (int i = 0; i < groups.Count; i++)
		{
			MeshAttachmentConfigGroup configGroup = groups[i];
			try
			{
				this.RemoveMeshConfigGroup(configGroup, -1);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	/// <summary>
	/// Attaches a group's configs, optionally under a bone override, after suppressing the defaults
	/// it disables; returns without changes on a null group or empty Configs.
	/// </summary>
	public void AddMeshConfigGroup(MeshAttachmentConfigGroup configGroup, MeshAttachmentMask mask = null, int boneOverride = -1)
	{
		if (configGroup == null)
		{
			return;
		}
		if (configGroup.Configs.IsNullOrEmpty<SkinnedMeshAttachmentConfiguration>())
		{
			return;
		}
		for (int i = 0; i < configGroup.DisableDefaultTypes.Length; i++)
		{
			// AlwaysShow is never masked. HashSet.Add returns false when the type is already
			// masked, and that type's defaults were detached at that time, so only a newly masked
			// type triggers removal from both default sources.
			if (configGroup.DisableDefaultTypes[i] != EDefaultMeshTypes.AlwaysShow && this._activeMasks.Add(configGroup.DisableDefaultTypes[i]))
			{
				List<SkinnedMeshAttachmentConfiguration> typeDefaults;
				if (this._defaults != null && this._defaults.TryGetValue(configGroup.DisableDefaultTypes[i], out typeDefaults))
				{
					for (int j = 0; j < typeDefaults.Count; j++)
					{
						if (this._activeConfigs[-1].Remove(typeDefaults[j]))
						{
							this.Baker.RemoveAttachment(typeDefaults[j], -1);
						}
					}
				}
				if (this.DefaultConfig != null && this.DefaultConfig.GetRuntimeData().TryGetValue(configGroup.DisableDefaultTypes[i], out typeDefaults))
				{
					for (int k = 0; k < typeDefaults.Count; k++)
					{
						if (this._activeConfigs[-1].Remove(typeDefaults[k]))
						{
							this.Baker.RemoveAttachment(typeDefaults[k], -1);
						}
					}
				}
			}
		}
		List<MeshAttachmentDefaults.BoneBasedDefault> boneDefaults;
		// Bone defaults keyed by this bone override are detached from wherever they were attached,
		// freeing the slot that the group's configs take.
		if (this.DefaultConfig != null && this.DefaultConfig.GetRuntimeBoneDefaults().TryGetValue(boneOverride, out boneDefaults))
		{
			for (int l = 0; l < boneDefaults.Count; l++)
			{
				HashSet<SkinnedMeshAttachmentConfiguration> hashSet;
				if (this._activeConfigs.TryGetValue(boneDefaults[l].AttachBoneIndex, out hashSet) && hashSet.Remove(boneDefaults[l].Config))
				{
					this.Baker.RemoveAttachment(boneDefaults[l].Config, boneDefaults[l].AttachBoneIndex);
				}
			}
		}
		for (int m = 0; m < configGroup.Configs.Length; m++)
		{
			// A null entry is logged with the group name and its index.
			if (configGroup.Configs[m] == null)
			{
				Debug.LogError(string.Format("ConfigGroup:{0} has null config @ index:{1}", configGroup.name, m));
				return;
			}
			HashSet<SkinnedMeshAttachmentConfiguration> configSet;
			if (!this._activeConfigs.TryGetValue(boneOverride, out configSet))
			{
				configSet = new HashSet<SkinnedMeshAttachmentConfiguration>();
				this._activeConfigs.Add(boneOverride, configSet);
			}
			// Configs incompatible with Character are skipped, and a config already attached under
			// this key is not attached twice; the mask is turned into the config's own index.
			// Example: the same config in two groups at bone -1 reaches the baker once.
			if (configGroup.Configs[m].IsCompatible(this.Character) && configSet.Add(configGroup.Configs[m]))
			{
				int maskIndex = configGroup.Configs[m].GetMaskIndex(mask);
				this.Baker.AddAttachment(configGroup.Configs[m], maskIndex, boneOverride);
			}
		}
		HashSet<MeshAttachmentConfigGroup> groupSet;
		if (!this._activeConfigGroups.TryGetValue(boneOverride, out groupSet))
		{
			groupSet = new HashSet<MeshAttachmentConfigGroup>();
			this._activeConfigGroups.Add(boneOverride, groupSet);
		}
		// Recorded so RemoveMeshConfigGroup and ClearAttachments can find the group later.
		groupSet.Add(configGroup);
	}

	/// <summary>
	/// Undoes AddMeshConfigGroup for a group recorded under boneOverride; a group not recorded
	/// there changes nothing. Steps run in order: restore defaults the group suppressed, detach its
	/// configs, then restore bone defaults once the bone key is empty.
	/// </summary>
	public void RemoveMeshConfigGroup(MeshAttachmentConfigGroup configGroup, int boneOverride = -1)
	{
		HashSet<MeshAttachmentConfigGroup> hashSet;
		if (!this._activeConfigGroups.TryGetValue(boneOverride, out hashSet))
		{
			return;
		}
		if (hashSet.Remove(configGroup))
		{
			for (int i = 0; i < configGroup.DisableDefaultTypes.Length; i++)
			{
				EDefaultMeshTypes edefaultMeshTypes = configGroup.DisableDefaultTypes[i];
				bool stillDisabled = false;
				// A type stays masked while any other group still recorded under the same bone key
				// disables it. Example: groups A and B both disable one type at -1; removing A
				// leaves it masked, and removing B restores its defaults.
				foreach (MeshAttachmentConfigGroup meshAttachmentConfigGroup in hashSet)
				{
					for (int j = 0; j < meshAttachmentConfigGroup.DisableDefaultTypes.Length; j++)
					{
						if (edefaultMeshTypes == meshAttachmentConfigGroup.DisableDefaultTypes[j])
						{
							stillDisabled = true;
							break;
						}
					}
					if (stillDisabled)
					{
						break;
					}
				}
				if (!stillDisabled && edefaultMeshTypes != EDefaultMeshTypes.AlwaysShow)
				{
					this._activeMasks.Remove(edefaultMeshTypes);
					List<SkinnedMeshAttachmentConfiguration> typeDefaults;
					if (this._defaults.TryGetValue(edefaultMeshTypes, out typeDefaults))
					{
						for (int k = 0; k < typeDefaults.Count; k++)
						{
							// Reattached defaults also receive any colors and mask from an item
							// linked through AddAsDefaultWithItemLink.
							if (this._activeConfigs[-1].Add(typeDefaults[k]))
							{
								this.Baker.AddAttachment(typeDefaults[k], 0, -1);
								this.TryDoDefaultCustomisation(typeDefaults[k]);
							}
						}
					}
					if (this.DefaultConfig != null && this.DefaultConfig.GetRuntimeData().TryGetValue(edefaultMeshTypes, out typeDefaults))
					{
						for (int l = 0; l < typeDefaults.Count; l++)
						{
							if (this._activeConfigs[-1].Add(typeDefaults[l]))
							{
								this.Baker.AddAttachment(typeDefaults[l], 0, -1);
								this.TryDoDefaultCustomisation(typeDefaults[l]);
							}
						}
					}
				}
			}
			for (int m = 0; m < configGroup.Configs.Length; m++)
			{
				if (configGroup.Configs[m] == null)
				{
					Debug.LogError(string.Format("ConfigGroup:{0} has null config @ index:{1}", configGroup.name, m));
				}
				else
				{
					HashSet<SkinnedMeshAttachmentConfiguration> configSet;
					// Uses the same compatibility test as attaching, so configs skipped on add are
					// not removed here.
					if (this._activeConfigs.TryGetValue(boneOverride, out configSet) && configGroup.Configs[m].IsCompatible(this.Character) && configSet.Remove(configGroup.Configs[m]))
					{
						this.Baker.RemoveAttachment(configGroup.Configs[m], boneOverride);
					}
				}
			}
			List<MeshAttachmentDefaults.BoneBasedDefault> boneDefaults;
			HashSet<SkinnedMeshAttachmentConfiguration> boneConfigSet;
			// Bone defaults return only when nothing else is attached under this bone key after
			// the group's configs are gone.
			if (this.DefaultConfig != null && this.DefaultConfig.GetRuntimeBoneDefaults().TryGetValue(boneOverride, out boneDefaults) && this._activeConfigs.TryGetValue(boneOverride, out boneConfigSet) && boneConfigSet.Count == 0)
			{
				for (int n = 0; n < boneDefaults.Count; n++)
				{
					if (!this._activeConfigs.TryGetValue(boneDefaults[n].AttachBoneIndex, out boneConfigSet))
					{
						boneConfigSet = new HashSet<SkinnedMeshAttachmentConfiguration>();
						this._activeConfigs.Add(boneDefaults[n].AttachBoneIndex, boneConfigSet);
					}
					if (boneConfigSet.Add(boneDefaults[n].Config))
					{
						this.Baker.AddAttachment(boneDefaults[n].Config, 0, boneDefaults[n].AttachBoneIndex);
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies colors and mask from the item linked to a default config; configs without a link are
	/// left unchanged, and a missing item is only logged.
	/// </summary>
	private void TryDoDefaultCustomisation(SkinnedMeshAttachmentConfiguration config)
	{
		int itemId;
		if (!this._defaultItemLinks.TryGetValue(config, out itemId))
		{
			return;
		}
		ItemObject item = Singleton<GlobalItemManager>.Instance.GetItem(itemId, false);
		if (item == null)
		{
			Debug.LogWarningFormat("Couldn't find item when adding default at index {0}", new object[]
			{
				itemId
			});
			return;
		}
		ItemComponentCustomColors customColors = item.GetComponent<ItemComponentCustomColors>(false);
		if (customColors != null)
		{
			this.Baker.SetColors(customColors.Color1, customColors.Color2, customColors.Color3, config, -1);
		}
		ItemComponentMaskStorage maskStorage = item.GetComponent<ItemComponentMaskStorage>(false);
		if (maskStorage != null && maskStorage.Mask != null)
		{
			this.Baker.SetMask(config, config.GetMaskIndex(maskStorage.Mask));
		}
	}

	/// <summary>
	/// Passes each attached config's bone key to the baker so overridden attachments are colored
	/// too; an error is logged when nothing is attached at all.
	/// </summary>
	public void SetColorsForAllAttachments(Color color1, Color color2, Color color3)
	{
		bool anySet = false;
		foreach (KeyValuePair<int, HashSet<SkinnedMeshAttachmentConfiguration>> keyValuePair in this._activeConfigs)
		{
			foreach (SkinnedMeshAttachmentConfiguration config in keyValuePair.Value)
			{
				this.Baker.SetColors(color1, color2, color3, config, keyValuePair.Key);
				anySet = true;
			}
		}
		if (!anySet)
		{
			Debug.LogError("Didn't set any colors!", this);
		}
	}

	/// <summary>
	/// Each config maps the shared mask to its own index through GetMaskIndex.
	/// </summary>
	public void SetMaskForAllAttachments(MeshAttachmentMask mask)
	{
		foreach (HashSet<SkinnedMeshAttachmentConfiguration> hashSet in this._activeConfigs.Values)
		{
			foreach (SkinnedMeshAttachmentConfiguration skinnedMeshAttachmentConfiguration in hashSet)
			{
				this.Baker.SetMask(skinnedMeshAttachmentConfiguration, skinnedMeshAttachmentConfiguration.GetMaskIndex(mask));
			}
		}
	}

	public void SetMeshAttachmentConfigGroupColors(MeshAttachmentConfigGroup group, Color a, Color b, Color c, int boneOverride = -1)
	{
		if (group == null)
		{
			return;
		}
		for (int i = 0; i < group.Configs.Length; i++)
		{
			// Only configs that declare default custom colors receive the new ones; the others
			// keep theirs.
			if (group.Configs[i].DefaultCustomColors != null && group.Configs[i].DefaultCustomColors.Length > 0)
			{
				this.Baker.SetColors(a, b, c, group.Configs[i], boneOverride);
			}
		}
	}

	public void SetMeshAttachmentConfigGroupMask(MeshAttachmentConfigGroup group, MeshAttachmentMask mask, int boneOverride = -1)
	{
		if (group == null)
		{
			return;
		}
		for (int i = 0; i < group.Configs.Length; i++)
		{
			int maskIndex = group.Configs[i].GetMaskIndex(mask);
			this.Baker.SetMask(group.Configs[i], maskIndex);
		}
	}

	/// <summary>
	/// Removes only runtime defaults of this type, leaving DefaultConfig ones attached; their item
	/// links are dropped and the list is emptied.
	/// </summary>
	public void ClearAllAttachmentsOfType(EDefaultMeshTypes type)
	{
		List<SkinnedMeshAttachmentConfiguration> typeDefaults;
		if (!this._defaults.TryGetValue(type, out typeDefaults))
		{
			return;
		}
		for (int i = 0; i < typeDefaults.Count; i++)
		{
			SkinnedMeshAttachmentConfiguration skinnedMeshAttachmentConfiguration = typeDefaults[i];
			this.Baker.RemoveAttachment(skinnedMeshAttachmentConfiguration, -1);
			this._activeConfigs[-1].Remove(skinnedMeshAttachmentConfiguration);
			this._defaultItemLinks.Remove(skinnedMeshAttachmentConfiguration);
		}
		typeDefaults.Clear();
	}

	/// <summary>
	/// Detaches everything the current defaults attached, using the old DefaultConfig, before
	/// swapping it in; assigning first would leave the old asset's attachments on the baker
	/// untracked. Runtime default lists are emptied too, then the new defaults are attached.
	/// </summary>
	public void SetDefaults(MeshAttachmentDefaults defaults)
	{
		foreach (KeyValuePair<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>> keyValuePair in this._defaults)
		{
			List<SkinnedMeshAttachmentConfiguration> value = keyValuePair.Value;
			for (int i = 0; i < value.Count; i++)
			{
				if (this._activeConfigs[-1].Remove(value[i]))
				{
					this.Baker.RemoveAttachment(value[i], -1);
				}
			}
		}
		if (this.DefaultConfig != null)
		{
			foreach (List<SkinnedMeshAttachmentConfiguration> typeDefaults in this.DefaultConfig.GetRuntimeData().Values)
			{
				for (int j = 0; j < typeDefaults.Count; j++)
				{
					if (this._activeConfigs[-1].Remove(typeDefaults[j]))
					{
						this.Baker.RemoveAttachment(typeDefaults[j], -1);
					}
				}
			}
			foreach (List<MeshAttachmentDefaults.BoneBasedDefault> boneDefaults in this.DefaultConfig.GetRuntimeBoneDefaults().Values)
			{
				for (int k = 0; k < boneDefaults.Count; k++)
				{
					HashSet<SkinnedMeshAttachmentConfiguration> hashSet;
					if (this._activeConfigs.TryGetValue(boneDefaults[k].AttachBoneIndex, out hashSet) && hashSet.Remove(boneDefaults[k].Config))
					{
						this.Baker.RemoveAttachment(boneDefaults[k].Config, boneDefaults[k].AttachBoneIndex);
					}
				}
			}
		}
		this.ClearDefaults();
		this.DefaultConfig = defaults;
		this.InitDefaults();
	}

	/// <summary>
	/// The config is appended even if already listed, and reaches the baker only when its type is
	/// unmasked and it is not yet attached at -1; for a masked type, RemoveMeshConfigGroup attaches
	/// it once the type is unmasked.
	/// </summary>
	public void AddAsDefault(EDefaultMeshTypes type, SkinnedMeshAttachmentConfiguration attachmentConfig)
	{
		List<SkinnedMeshAttachmentConfiguration> typeDefaults;
		if (!this._defaults.TryGetValue(type, out typeDefaults))
		{
			typeDefaults = new List<SkinnedMeshAttachmentConfiguration>();
			this._defaults.Add(type, typeDefaults);
		}
		typeDefaults.Add(attachmentConfig);
		if (!this._activeMasks.Contains(type) && this._activeConfigs[-1].Add(attachmentConfig))
		{
			this.Baker.AddAttachment(attachmentConfig, 0, -1);
		}
	}

	/// <summary>
	/// Dictionary.Add throws if the config already has a link, after the default itself has been
	/// added.
	/// </summary>
	public void AddAsDefaultWithItemLink(EDefaultMeshTypes type, SkinnedMeshAttachmentConfiguration attachmentConfig, int linkedItemId)
	{
		this.AddAsDefault(type, attachmentConfig);
		this._defaultItemLinks.Add(attachmentConfig, linkedItemId);
	}

	/// <summary>
	/// Detaches only when the config was listed, its type is unmasked and it is attached at -1; the
	/// item link is dropped in every case.
	/// </summary>
	public void RemoveAsDefault(EDefaultMeshTypes type, SkinnedMeshAttachmentConfiguration attachmentConfig)
	{
		List<SkinnedMeshAttachmentConfiguration> typeDefaults;
		if (this._defaults.TryGetValue(type, out typeDefaults) && typeDefaults.Remove(attachmentConfig) && !this._activeMasks.Contains(type) && this._activeConfigs[-1].Remove(attachmentConfig))
		{
			this.Baker.RemoveAttachment(attachmentConfig, -1);
		}
		this._defaultItemLinks.Remove(attachmentConfig);
	}

	/// <summary>
	/// Logs only the runtime default lists, one line per type and config name.
	/// </summary>
	[ContextMenu("Dump Default List")]
	public void DumpDefaults()
	{
		string str = "Defaults";
		foreach (KeyValuePair<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>> keyValuePair in this._defaults)
		{
			List<SkinnedMeshAttachmentConfiguration> value = keyValuePair.Value;
			for (int i = 0; i < value.Count; i++)
			{
				str += string.Format("\n{0} {1}", keyValuePair.Key, value[i].name);
			}
		}
		Debug.Log(str);
	}

	[ContextMenu("enable renderers")]
	public void EnableRenderers()
	{
		this.Baker.EnableRenderers();
	}

	[ContextMenu("disable renderers")]
	public void DisableRenderers()
	{
		this.Baker.DisableRenderers();
	}

	/// <summary>
	/// Every enum value gets an empty default list up front, and bone key -1 gets empty sets, so
	/// lookups and the [-1] indexer used throughout find those keys.
	/// </summary>
	public MeshAttachmentManager()
	{
		EDefaultMeshTypesComparer comparer = new EDefaultMeshTypesComparer();
		this._defaults = new Dictionary<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>>(comparer);
		foreach (object value in Enum.GetValues(typeof(EDefaultMeshTypes)))
		{
			EDefaultMeshTypes key = (EDefaultMeshTypes)value;
			this._defaults.Add(key, new List<SkinnedMeshAttachmentConfiguration>());
		}
		this._activeMasks = new HashSet<EDefaultMeshTypes>(comparer);
		this._activeConfigGroups = new Dictionary<int, HashSet<MeshAttachmentConfigGroup>>();
		this._activeConfigs = new Dictionary<int, HashSet<SkinnedMeshAttachmentConfiguration>>();
		this._activeConfigs.Add(-1, new HashSet<SkinnedMeshAttachmentConfiguration>());
		this._activeConfigGroups.Add(-1, new HashSet<MeshAttachmentConfigGroup>());
	}

	/// <summary>
	/// Runtime defaults per type, filled by AddAsDefault and kept separate from DefaultConfig.
	/// </summary>
	private Dictionary<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>> _defaults;

	public Character Character;

	public MeshAttachmentDefaults DefaultConfig;

	private MeshAttachmentBaker __baker;

	/// <summary>
	/// Default types currently suppressed by an added group; their defaults stay detached.
	/// </summary>
	private HashSet<EDefaultMeshTypes> _activeMasks;

	/// <summary>
	/// Attached configs per bone key, -1 meaning no override; membership decides whether the baker
	/// is called.
	/// </summary>
	private Dictionary<int, HashSet<SkinnedMeshAttachmentConfiguration>> _activeConfigs;

	/// <summary>
	/// Added groups per bone key.
	/// </summary>
	private Dictionary<int, HashSet<MeshAttachmentConfigGroup>> _activeConfigGroups;

	/// <summary>
	/// Default configs linked to an item id whose colors and mask are applied when the default is
	/// reattached.
	/// </summary>
	private Dictionary<SkinnedMeshAttachmentConfiguration, int> _defaultItemLinks = new Dictionary<SkinnedMeshAttachmentConfiguration, int>();
}
