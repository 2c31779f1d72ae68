/*
 * Per-slot rules for a storage. OnEnable indexes the Slots array by number and by key, collects
 * equip slots and builds two-way visual override maps. The GetSlot and override methods only read
 * those maps. Slots without an explicit config get shared default configs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/StorageConfig")]
public class StorageConfig : HurtDataBaseScriptableObject
{
	public int SlotCountLimit = 0;
	//If the default should be to create a spatial storage template
	public bool DefaultIsSpatial = true;
	public StorageSlotConfig[] Slots = new StorageSlotConfig[ 0 ];

	[System.NonSerialized]
	public List<int> EquipSlots = new List<int>();

	private readonly StorageSlotConfig _defaultConfig = new StorageSlotConfig();

	private readonly StorageSlotConfig _defaultSpatialConfig = new StorageSlotConfig{ Spatial = true };

	private readonly StorageSlotConfig _defaultRestricted = new StorageSlotConfig {CanPut = false, CanTake = false};

	private readonly Dictionary<int, StorageSlotConfig> _lookup = new Dictionary<int, StorageSlotConfig>();
	private readonly Dictionary<KeyObject, StorageSlotConfig> _keyLookup = new Dictionary<KeyObject, StorageSlotConfig>();

	private readonly Dictionary<int, int> _visualOverrideLookup = new Dictionary<int, int>();
	private readonly Dictionary<int, int> _reverseVisualOverrideLookup = new Dictionary<int, int>();

	public override void OnEnable()
	{
		base.OnEnable();
		for( int i = 0; i < Slots.Length; i++ )
		{
			StorageSlotConfig config = Slots[i];
			// Configs still at SlotNumber -1 are skipped entirely, so they cannot be found by
			// number or by key.
			if( config.SlotNumber == -1 )
			{
				continue;
			}

			// A later config with the same number or key replaces an earlier one.
			_lookup[config.SlotNumber] = config;
			if( config.SlotKey != null )
			{
				_keyLookup[config.SlotKey] = config;
			}
			if( config.EquipGearInSlot )
			{
				EquipSlots.Add( config.SlotNumber );
			}
			if( config.IsVisualOverride )
			{
				_visualOverrideLookup[config.SlotNumber] = config.OverrideSlot;
				_reverseVisualOverrideLookup[config.OverrideSlot] = config.SlotNumber;
			}
		}
	}

	/// <summary>
	/// Gets the storage slot options.
	/// </summary>
	/// <returns>The slot config.</returns>
	public StorageSlotConfig GetSlot( int slotNumber )
	{
		StorageSlotConfig result;
		if( _lookup.TryGetValue( slotNumber, out result ) )
		{
			return result;
		}

		// the slot doesnt have an explicit config, but if we are above the limit make a restricted slot regardless
		if( SlotCountLimit > 0 && slotNumber >= SlotCountLimit )
		{
			_defaultRestricted.SlotNumber = slotNumber;
			return _defaultRestricted;
		}

		// One default instance serves every unconfigured slot and its SlotNumber is rewritten on
		// each call, so a held reference shows the latest slot asked for.
		StorageSlotConfig config = DefaultIsSpatial ? _defaultSpatialConfig : _defaultConfig;
		config.SlotNumber = slotNumber;
		return config;
	}

	public StorageSlotConfig GetSlot( KeyObject slotKey )
	{
		StorageSlotConfig result;
		if( _keyLookup.TryGetValue( slotKey, out result ) )
		{
			return result;
		}

		return null;
	}

	public int GetTargetOverride( int sourceSlot )
	{
		// Returns -1 when the slot overrides nothing; GetOverriddenBy uses the same convention for
		// the reverse map.
		if( !_visualOverrideLookup.ContainsKey( sourceSlot ) )
		{
			return -1;
		}

		return _visualOverrideLookup[sourceSlot];
	}

	public int GetOverriddenBy( int sourceSlot )
	{
		if( !_reverseVisualOverrideLookup.ContainsKey( sourceSlot ) )
		{
			return -1;
		}

		return _reverseVisualOverrideLookup[sourceSlot];
	}
}
