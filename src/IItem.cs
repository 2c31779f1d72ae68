/*
 * Item definition that serialises over the network filtered by EItemStateType and supplies id,
 * stack size, names, icon, rarity, slot checks and resource transitions. Init and Teardown pairs
 * handle equip and gear sessions, and SpawnWorldItem places the item in the world.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IItem : INetSerialiable<EItemStateType>
{
	int GetItemId();

	int GetMaxStackSize();

	List<EntityStatResourceTransition> GetResourceTransitions();

	void InitEquip(EquipSession session);

	void TeardownEquip(EquipSession session);

	void InitGear(GearSession session);

	void TeardownGear(GearSession session);

	GameObject SpawnWorldItem(Vector3 position, Vector3 velocity, Quaternion rotation);

	string GetNameKey();

	Sprite GetIcon();

	bool IsSlotType(ESlotType type);

	ERarity GetItemRarity();

	string GetDescriptiveCategoryTag();

	string GetDescriptionTag();

	string GetClassTag();

	bool GetWillDropOnDeath();

	byte GetParityByte();
}
