using System.Collections.Generic;
using UnityEngine;

// Token: 0x020004BD RID: 1213
public interface IItem : INetSerialiable<EItemStateType>
{
	// Token: 0x06001E32 RID: 7730
	int GetItemId();

	// Token: 0x06001E33 RID: 7731
	int GetMaxStackSize();

	// Token: 0x06001E34 RID: 7732
	List<EntityStatResourceTransition> GetResourceTransitions();

	// Token: 0x06001E35 RID: 7733
	void InitEquip(EquipSession session);

	// Token: 0x06001E36 RID: 7734
	void TeardownEquip(EquipSession session);

	// Token: 0x06001E37 RID: 7735
	void InitGear(GearSession session);

	// Token: 0x06001E38 RID: 7736
	void TeardownGear(GearSession session);

	// Token: 0x06001E39 RID: 7737
	GameObject SpawnWorldItem(Vector3 position, Vector3 velocity, Quaternion rotation);

	// Token: 0x06001E3A RID: 7738
	string GetNameKey();

	// Token: 0x06001E3B RID: 7739
	Sprite GetIcon();

	// Token: 0x06001E3C RID: 7740
	bool IsSlotType(ESlotType type);

	// Token: 0x06001E3D RID: 7741
	ERarity GetItemRarity();

	// Token: 0x06001E3E RID: 7742
	string GetDescriptiveCategoryTag();

	// Token: 0x06001E3F RID: 7743
	string GetDescriptionTag();

	// Token: 0x06001E40 RID: 7744
	string GetClassTag();

	// Token: 0x06001E41 RID: 7745
	bool GetWillDropOnDeath();

	// Token: 0x06001E42 RID: 7746
	byte GetParityByte();
}
