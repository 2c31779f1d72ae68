using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[SDKScript]
[Serializable]
public class StorageSlotConfig
{
	public string Name;
	public int SlotNumber = -1;
	/// <summary>
	/// The old field names stay mapped so existing assets keep their values.
	/// </summary>
	[FormerlySerializedAs( "WriteOnly" )]
	public bool CanPut = true;
	[FormerlySerializedAs( "TakeOnly" )]
	public bool CanTake = true;
	// at what stacksize will this item be limited to being
	public int StackRestriction = 0;
	// is this an override slot?
	public bool IsVisualOverride = false;
	public int OverrideSlot = -1;
	// Should we automatically try to equip the item into the corresponding slot?
	public bool EquipGearInSlot = false;
	// the bone that this should be attached to
	public int BoneIndexOverride = -1;
	public List<ESlotType> SlotRestrictions = new List<ESlotType>();
	public RarityMask RarityRestriction = new RarityMask();

	public bool DropSlot = true;

	public KeyObject SlotKey;
	public bool AllowAnyRequirements = false;
	public bool Spatial = false;
	public List<EHitboxItem> HitboxBindings = new List<EHitboxItem>(); 

	/// <summary>
	/// Applies rarity and equip rules.
	/// </summary>
	/// <returns><c>true</c>, if capability was checked, <c>false</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	public bool CheckCompatability( IItemComponentObject item )
	{
		if( item == null )
		{
			return true;
		}

		ItemComponentDataProvider data = item.GetDataProvider();
		if( item.IsBlueprint() )
		{
			// Blueprints read the provider from their own components, not from GetDataProvider.
			data = ((IComponentizedObject<ItemComponentBase>)item).GetComponent<ItemComponentDataProvider>( false );
		}

		if( data == null )
		{
			return true;
		}

		if( !RarityRestriction.SatisfiedBy( item.GetRarity() ) )
		{
			return false;
		}

		for( int i = 0; i < SlotRestrictions.Count; i++ )
		{
			ESlotType slotType = SlotRestrictions[i];
			if( !data.OptionalSlotTypes.Contains( slotType ) && data.RequiredSlotType != slotType )
			{
				return false;
			}
		}

		if( !AllowAnyRequirements )
		{
			if( data.RequiredSlotType != ESlotType.None && !SlotRestrictions.Contains( data.RequiredSlotType ) )
			{
				return false;
			}
		}


		return true;
	}

	public int GetStackRestriction()
	{
		if( StackRestriction == 0 )
		{
			// 0 means unlimited.
			return int.MaxValue;
		}

		return StackRestriction;
	}
}
