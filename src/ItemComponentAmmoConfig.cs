/*
 * Holds static ammo settings for a weapon: the ammo type, the default maximum and whether to hide
 * the ammo UI. It also makes sure the item has an ItemComponentAmmoStorage. Clone assigns the same
 * AmmoType, whereas CopyTo passes it through TryClone. None of the stream methods carry any data.
 */
using uLink;

[AOTRequireComponent(Type = typeof(ItemComponentAmmoStorage))]
[ParadoxNotion.Design.Name("Weapons/Ammo Configuration")]
public class ItemComponentAmmoConfig : ItemComponentBase
{
	public ItemGeneratorStaticAsset AmmoType;
	public int DefaultMaxAmmo = 1;
	public bool HideAmmoUI;

	public ItemComponentAmmoConfig()
	{

	}

	public override ItemComponentBase Clone()
	{
		ItemComponentAmmoConfig target = new ItemComponentAmmoConfig();
		target.AmmoType = this.AmmoType;
		target.DefaultMaxAmmo = this.DefaultMaxAmmo;
		target.HideAmmoUI = this.HideAmmoUI;
		
		return target;
	}

	public void CopyTo(ItemComponentAmmoConfig target)
	{
		ItemComponentAmmoConfig copyTarget = target as ItemComponentAmmoConfig;
		if(copyTarget == null){
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentAmmoConfig");
			return;
		}
		copyTarget.AmmoType = this.AmmoType.TryClone();
		copyTarget.DefaultMaxAmmo = this.DefaultMaxAmmo;
		copyTarget.HideAmmoUI = this.HideAmmoUI;
	}

	/// <summary>
	/// Adds a freshly reset storage only when the item has none, so repeat calls keep just one per
	/// item.
	/// </summary>
	public override void ConstructRequiredComponents(ItemObject item)
	{
		ItemComponentAmmoStorage storage = item.GetComponent<ItemComponentAmmoStorage>(false);
		if(storage != null)
		{
			return;
		}
		
		ItemComponentAmmoStorage ammoStorage = new ItemComponentAmmoStorage();
		ammoStorage.Reset();
        item.AddUniqueComponent(ammoStorage);
	}

	public override void Reset()
	{
		AmmoType = null;
        DefaultMaxAmmo = 0;
		HideAmmoUI = false;
	}

	public override void WriteFrequent(BitStream stream)
	{
	}
	
	public override void ReadFrequent(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{

	}

	public override void ReadFull(BitStream stream)
	{

	}
}
