/*
 * Holds the shared UI styling for items as an editor-created asset: rarity and context colours,
 * slot builders, default icon poses and lighting, rarity-driven icon effects and slot decorator
 * sprites. GetRarityColor and GetDefaultSlotBackground are plain lookups over these fields.
 * GetEffectsForItem fills a caller-supplied buffer in three stages: effects from the item's own
 * provider components, then base effects, then the list for the item's rarity. DefaultIconData
 * cannot be stored by Unity directly, so the serialization callbacks convert it to and from JSON
 * rows. On a headless build, OnPostProxyResolution destroys some sprites and empties the slot
 * sprite mappings.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(menuName="Assets/UI/Base UI Builder")]
public class HurtUIBuilder : HurtDataBaseScriptableObject, ISerializationCallbackReceiver, IPostProxyResolutionCallback
{
	[SerializeField]
	[Header("Rarity Colors")]
	public Color GlobalCommonColor;
	
	[SerializeField]
	public Color GlobalUncommonColor;
	
	[SerializeField]
	public Color GlobalRareColor;
	
	[SerializeField]
	public Color GlobalLegendaryColor;
	
	[SerializeField]
	public Color GlobalUniqueColor;
	
	[SerializeField]
	public Gradient DurabilityGradient;
	
	[SerializeField]
	[Header("Context Colors")]
	public Color DefaultColor;
	
	[SerializeField]
	public Color HoverColor;
	
	[SerializeField]
	public Color SelectedColor;
	
	[SerializeField]
	[Header("Item Slots")]
	public ItemSlotBuilder ItemSlot;
	
	[SerializeField]
	public ItemSlotBuilder HotbarSlot;
	
	[SerializeField]
	public ItemSlotBuilder DisplaySlot;
	
	[SerializeField]
	public ItemSlotBuilder ProxySlot;	
	
	[SerializeField]
	public ItemSlotBuilder CollectionSlot;	
	
	[SerializeField]
	public ItemSlotBuilder NestedItemSlot;
	
	[SerializeField]
	public Color DisplaySlotColor;
	
	
	[SerializeField]
	[Header("Icon Rendering")]
	public List<ItemPose> DefaultIconPoses;
	
	[SerializeField]
	public ItemPoseLightingSnapshot DefaultIconLightingData;
	
	/// <summary>
	/// Runtime-only list that Unity never writes itself. OnAfterDeserialize rebuilds it from
	/// DefaultIconDataJSON and OnBeforeSerialize writes it back, which keeps each entry's concrete
	/// derived type.
	/// </summary>
	[NonSerialized]
 	[AllowDerived]
	public List<ItemDisplayData> DefaultIconData = new List<ItemDisplayData>();
 
 	/// <summary>
 	/// Backing store for DefaultIconData. Each row keeps the assembly-qualified type name, the JSON
 	/// text and the object references collected during serialization.
 	/// </summary>
 	[HideInInspector]
	public List<DerivedComponentJsonDataRow> DefaultIconDataJSON = new List<DerivedComponentJsonDataRow>();
	
	[SerializeField]
	[Header("Rarity Item Effects")]
	public List<IconEffectCollection> BaseEffects;
	
	[SerializeField]
	public List<IconEffectCollection> CommonEffects;
	
	[SerializeField]
	public List<IconEffectCollection> UncommonEffects;
	
	[SerializeField]
	public List<IconEffectCollection> RareEffects;	

	[SerializeField]
	public List<IconEffectCollection> LegendaryEffects;

	[SerializeField]
	public List<IconEffectCollection> UniqueEffects;
	
	[SerializeField]
	public Sprite BlueprintSprite;
	
	[SerializeField]
	public Sprite BrokenItemSprite;
	
	[SerializeField]
	public Sprite AmberProtectionSprite;
	
	[SerializeField]
	public Sprite AmberWarningSprite;
	
	[SerializeField]
	public Sprite ItemModifierDragSprite;
	
	[SerializeField]
	public Sprite AmberProtectDragSprite;
	
	[SerializeField]
	public Sprite VanityItemSprite;
	
	[SerializeField]
	[Header("Sprite Decorators")]
	public List<SlotSpriteMapping> SlotRestrictionSprites = new List<SlotSpriteMapping>();
	
	[SerializeField]
	public Color BadColor;
	
	[SerializeField]
	public GameObject SlotPingObject;
	
    /// <summary>
    /// Does nothing unless HeadlessBuild is true. After clearing, the mapping list is empty, so
    /// GetDefaultSlotBackground returns null for every slot type.
    /// </summary>
    public void OnPostProxyResolution()
    {
		if( Singleton<GameManager>.Instance.HeadlessBuild == false)
		{
			return;
		}
		
		BlueprintSprite.TryDestroyImmediate();
		BrokenItemSprite.TryDestroyImmediate();
		
		for( int i = 0; i < SlotRestrictionSprites.Count; i++)
		{
			SlotRestrictionSprites[i].Sprite.TryDestroyImmediate();
		}
		
		SlotRestrictionSprites.Clear();
    }
	
	[Serializable]
	public struct SlotSpriteMapping
	{
		public ESlotType Type;
		public Sprite Sprite;
	}
	
	/// <summary>
	/// Any rarity without its own case, including Common, falls through to GlobalCommonColor.
	/// </summary>
	public Color GetRarityColor(ERarity rarity)
	{
		switch (rarity)
		{
			case ERarity.Uncommon:
				return GlobalUncommonColor;
			case ERarity.Rare:
				return GlobalRareColor;
			case ERarity.Legendary:
				return GlobalLegendaryColor;
			case ERarity.Unique:
				return GlobalUniqueColor;
		}

		return GlobalCommonColor;
    }
	
	/// <summary>
	/// Linear scan in list order. With duplicate types the first entry wins, and null is returned
	/// when nothing matches.
	/// </summary>
	public Sprite GetDefaultSlotBackground(ESlotType type)
	{
        for ( int i =0; i < SlotRestrictionSprites.Count;i++)
        {
            SlotSpriteMapping mapping = SlotRestrictionSprites[i];
            if (mapping.Type == type)
            {
	            return mapping.Sprite;
            }
        }
		
		return null;
	}
	
	/// <summary>
	/// Static, so one buffer is shared by every instance and reused across calls to avoid
	/// allocating. It is cleared at the start of each GetEffectsForItem call.
	/// </summary>
	private static List<IItemComponentIconEffectProvider> _iconEffectComponentBuffer = new List<IItemComponentIconEffectProvider>();
	
	/// <summary>
	/// Appends to the buffer and never clears it, so the caller controls what is already there.
	/// Order is component effects, then BaseEffects, then the rarity list. An item with no rarity
	/// provider gets only component effects.
	/// </summary>
	public void GetEffectsForItem(IItemComponentObject obj, List<IIconEffect> buffer)
	{
		if( obj == null)
		{
			return;
		}
		
		_iconEffectComponentBuffer.Clear();
		// Iterates the list returned by the lookup, which is filled into the shared buffer.
		var components = obj.GetComponentsByInterface<IItemComponentIconEffectProvider>(_iconEffectComponentBuffer);
		
		for( int i = 0; i < components.Count; i++)
		{
			components[i].GetEffects(buffer);
		}
		
		// rarity driven effects
		EIconQuality quality = EIconQuality.Ultra;

		IItemComponentRarityProvider rarityProvider = obj.GetComponentByInterface<IItemComponentRarityProvider>();

		// Returning here also skips BaseEffects, not only the rarity-specific list.
		if (rarityProvider == null)
		{
			return;
		}

		if (BaseEffects != null)
		{
			foreach (IconEffectCollection effectCollection in BaseEffects)
			{
				if (effectCollection == null)
				{
					continue;
				}

				IconEffectBase effectBase = effectCollection.GetIconEffect(quality);

				if (effectBase != null)
				{
					buffer.Add(effectBase);
				}
			}
		}

		// Example: Rare selects RareEffects. A rarity value with no case leaves effectList null,
		// so no rarity effects are added.
		ERarity rarity = rarityProvider.GetRarity();

		List<IconEffectCollection> effectList = null;
		
		switch (rarity)
		{
			case ERarity.Common:
				effectList = CommonEffects;
				break;
			case ERarity.Uncommon:
				effectList = UncommonEffects;
				break;
			case ERarity.Rare:
				effectList = RareEffects;
				break;
			case ERarity.Legendary:
				effectList = LegendaryEffects;
				break;
			case ERarity.Unique:
				effectList = UniqueEffects;
				break;				
		}
		
		if( effectList != null)
		{
			for( int i =0; i < effectList.Count; i++)
			{
				// Null collections are skipped, and so are collections that return no effect for
				// this quality.
				if (effectList[i] == null)
				{
					continue;
				}

				IconEffectBase effectBase = effectList[i].GetIconEffect(quality);
				
				if (effectBase != null)
				{
					buffer.Add(effectBase);
				}
			}
		}
	}
	
    /// <summary>
    /// Rebuilds the JSON rows from scratch and skips null entries. For example, [A, null, B]
    /// becomes two rows and comes back as a two-entry list.
    /// </summary>
    public void OnBeforeSerialize()
    {
	    DefaultIconDataJSON.Clear();

	    for (int i = 0; i < DefaultIconData.Count; i++)
	    {
		    ItemDisplayData data = DefaultIconData[i];

		    if (data == null)
		    {
			    continue;
		    }

		    // Uses the runtime type rather than ItemDisplayData, so fields of derived types are
		    // written and the right type is recreated.
		    Type forType = data.GetType();

		    DerivedComponentJsonDataRow processed = new DerivedComponentJsonDataRow()
		    {
			    AssemblyQualifiedName = forType.AssemblyQualifiedName
		    };

		    // Unity object references found while serializing go into the row's SerializedObjects
		    // so Deserialize can restore them.
		    processed.JsonText = JSONSerializer.Serialize(
			    forType,
			    data,
			    false,
			    processed.SerializedObjects
		    );


		    DefaultIconDataJSON.Add(processed);
	    }
    }

    public void OnAfterDeserialize()
    {
	    // Cleared first so repeated deserialization does not append duplicates.
	    DefaultIconData.Clear();
	    for (int i = 0; i < DefaultIconDataJSON.Count; i++)
	    {
		    DerivedComponentJsonDataRow serialized = DefaultIconDataJSON[i];
		    // The type is looked up from the stored assembly-qualified name, and the result is
		    // cast back to ItemDisplayData.
		    DefaultIconData.Add(
			    (ItemDisplayData) JSONSerializer.Deserialize(
				    Type.GetType(
					    serialized.AssemblyQualifiedName
				    ),
				    serialized.JsonText,
				    serialized.SerializedObjects
			    )
		    );
	    }
    }
}
